-- Objects of the resources area.

-- Categories (themes, Tag type 1) of the learn project whose external id is also a category's of the share project.
create or replace function dbo.GetMatchingCategory(learnprojectid int, shareprojectid int)
returns table (ext_id varchar) language sql as $$
    select distinct l.ext_id from Tag l join Tag s on s.ext_id = l.ext_id and s.project_id = shareprojectid and s.type = 1
    where l.project_id = learnprojectid and l.type = 1 and l.ext_id is not null
$$;

-- Keywords (Tag type 0) whose label is used in both projects.
create or replace function dbo.GetMatchingKeywords(learnprojectid int, shareprojectid int)
returns table (label varchar) language sql as $$
    select distinct l.label from Tag l join Tag s on lower(s.label) = lower(l.label) and s.project_id = shareprojectid and s.type = 0
    where l.project_id = learnprojectid and l.type = 0
$$;

-- The project's published resources carrying the tag or category of that external id, most viewed over the last month first.
create or replace function dbo.GetTopViewLastMonthByTagExternalId(projectid int, projectmemberid int, externalid varchar, rowcount int)
returns table (idea_id int, views int) language sql as $$
    select i.idea_id, (select count(*) from IdeaView v where v.idea_id = i.idea_id and v.cdate >= now() - interval '1 month')::int as views
    from Idea i
    where i.project_id = projectid and i.published <> 0
      and exists (select 1 from Tag t where t.ext_id = externalid and t.project_id = projectid
                  and (exists (select 1 from IdeaTag x where x.idea_id = i.idea_id and x.tag_id = t.tag_id)
                       or exists (select 1 from IdeaCategory c where c.idea_id = i.idea_id and c.tag_id = t.tag_id)))
    order by views desc, i.idea_id desc
    limit rowcount
$$;

-- Clears what members and editors left on a resource (votes, likes, marks, views, comments, tags, categories, destinations)
-- before it is filled again from the hub.
create or replace function dbo.EraseResourceData(resourceid int)
returns void language sql as $$
    delete from IdeaVote where idea_id = resourceid;
    delete from IdeaLike where idea_id = resourceid;
    delete from IdeaMark where idea_id = resourceid;
    delete from IdeaNotify where idea_id = resourceid;
    delete from IdeaView where idea_id = resourceid;
    delete from IdeaComment where idea_id = resourceid;
    delete from IdeaTag where idea_id = resourceid;
    delete from IdeaCategory where idea_id = resourceid;
    delete from IdeaList where idea_id = resourceid;
    update Idea set view_count = 0 where idea_id = resourceid;
$$;

-- The personal data of a member (RGPD export): one row per piece, with where it comes from.
create or replace function dbo.RGPDMember(memberid int)
returns table (source text, field text, value text) language sql as $$
    select 'Member', j.key, j.value from Member m, jsonb_each_text(to_jsonb(m) - 'password' - 'pwd') j where m.member_id = memberid
    union all
    select 'ProjectMember', p.title, pm.pm_id::text from ProjectMember pm join Project p on p.project_id = pm.project_id where pm.member_id = memberid
    union all
    select 'ProjectMemberExtProp', e.ep_key, e.ep_value from ProjectMember pm join ProjectMemberExtProp e on e.pm_id = pm.pm_id where pm.member_id = memberid
$$;

-- The project members' assignments to resources carrying one of the keywords (comma-separated labels, all when empty).
create or replace function dbo.GetDigitalAssignations(projectid int, projectmemberid int, taglist varchar, culture varchar,
    role varchar default null, roleprojectmemberid int default null)
returns table (idea_id int, project_member_id int, title varchar, status varchar) language sql as $$
    select a.idea_id, a.pm_id, i.title, a.status from IdeaAsgn a join Idea i on i.idea_id = a.idea_id
    where i.project_id = projectid and (projectmemberid = 0 or a.pm_id = projectmemberid)
      and (coalesce(taglist, '') = '' or exists (select 1 from IdeaTag x join Tag t on t.tag_id = x.tag_id
           where x.idea_id = i.idea_id and lower(t.label) = any (string_to_array(lower(taglist), ','))))
    order by i.title, a.pm_id
$$;

-- Studio media (modalities) as the back office edits them.
alter table Modality add column if not exists url varchar(1000);
alter table Modality add column if not exists thumbnail varchar(500);
alter table Modality add column if not exists position int not null default 0;
alter table Modality add column if not exists display_as_media boolean not null default false;

-- Extended property definitions as the back office edits them.
alter table ExtPropDef add column if not exists display_in_report boolean not null default false;
alter table ExtPropDef add column if not exists editable boolean not null default false;
alter table ExtPropDef add column if not exists mandatory boolean not null default false;
alter table ExtPropDef add column if not exists is_search_filter boolean not null default false;
alter table ExtPropDef add column if not exists is_search_filter_guest boolean not null default false;

-- Themes (Tag type 1) as the back office edits them.
alter table Tag add column if not exists description text;
alter table Tag add column if not exists sort_cat int not null default 0;
alter table Tag add column if not exists video varchar(1000);
alter table Tag add column if not exists video_type varchar(50);
alter table Tag add column if not exists community_enabled boolean not null default false;
alter table Tag add column if not exists resource_id int;
