-- Objects of the evaluations area.

-- The statistics dashboard (BusinessStatistics): the Panorama* procedures and GetTopThemes, as set-returning functions.
-- Connections are the 'LOG IN' lines of ConsumerLog, views the rows of IdeaView, training the assignments (IdeaAsgn,
-- status 'C' done, 'I' in process). Every count is limited to the enabled members of the project that the filters keep:
-- organisations and lists (comma-separated ids), and for the back office roles the members the role's holder manages
-- (Manager) or who belong to the organisations (with their sub-organisations) the holder supervises (Supervisor, role 2)
-- or is in charge of (OrganizationInChargeOf, role 1).
create or replace function dbo.panorama_members(projectid int, role text, roleprojectmemberid int, organizationids text, listids text)
returns table (pm_id int, member_id int) language sql stable as $$
    select pm.pm_id, pm.member_id from ProjectMember pm
    where pm.project_id = projectid and pm.disabled = 0
      and (coalesce(trim(organizationids), '') = '' or exists (select 1 from PMemberOrganisation po where po.pm_id = pm.pm_id
           and po.org_id = any (regexp_split_to_array(trim(organizationids), '\s*,\s*')::int[])))
      and (coalesce(trim(listids), '') = '' or exists (select 1 from PMList pl where pl.pm_id = pm.pm_id
           and pl.list_id = any (regexp_split_to_array(trim(listids), '\s*,\s*')::int[])))
      and (coalesce(panorama_members.role, '') not in ('Manager', 'OrganizationInChargeOf', 'Supervisor')
           or (panorama_members.role = 'Manager' and exists (select 1 from PMemberManager m where m.manager_id = roleprojectmemberid and m.pm_id = pm.pm_id))
           or (panorama_members.role <> 'Manager' and exists (
               with recursive orgs(org_id) as (
                   select po.org_id from PMemberOrganisation po where po.pm_id = roleprojectmemberid
                      and po.role = case panorama_members.role when 'Supervisor' then 2 else 1 end
                   union select o.org_id from Organisation o join orgs on o.parent_org = orgs.org_id)
               select 1 from PMemberOrganisation mo where mo.pm_id = pm.pm_id and mo.org_id in (select orgs.org_id from orgs))))
$$;

-- Resources of the project in the language (or without one when allowed), published only when asked, for the filters.
create or replace function dbo.panorama_ideas(projectid int, language text, uselanguagefilternullallowed boolean, published int,
    organizationids text, listids text)
returns table (idea_id int) language sql stable as $$
    select i.idea_id from Idea i
    where i.project_id = projectid
      and (coalesce(panorama_ideas.language, '') = '' or lower(left(i.language, 2)) = lower(left(panorama_ideas.language, 2))
           or (coalesce(i.language, '') = '' and coalesce(uselanguagefilternullallowed, true)))
      and (coalesce(panorama_ideas.published, 0) = 0 or i.published <> 0)
      and (coalesce(trim(organizationids), '') = '' or exists (select 1 from IdeaOrganisation io where io.idea_id = i.idea_id
           and io.org_id = any (regexp_split_to_array(trim(organizationids), '\s*,\s*')::int[])))
      and (coalesce(trim(listids), '') = '' or exists (select 1 from IdeaList il where il.idea_id = i.idea_id
           and il.list_id = any (regexp_split_to_array(trim(listids), '\s*,\s*')::int[])))
$$;

create or replace function dbo.PanoramaCountConnexionsToDay(projectid int, role text default null, roleprojectmemberid int default 0,
    organizationids text default null, listids text default null)
returns int language sql stable as $$
    select count(*)::int from ConsumerLog l
    where l.action = 'LOG IN' and l.cdate >= current_date
      and l.member_id in (select m.member_id from dbo.panorama_members(projectid, role, roleprojectmemberid, organizationids, listids) m)
$$;

-- Month number and connections (or connected members) of the last twelve months, oldest first.
create or replace function dbo.PanoramaGetConnexionsPerMonth(projectid int, uniqueuser boolean default false, role text default null,
    roleprojectmemberid int default 0, organizationids text default null, listids text default null)
returns table (month int, count int) language sql stable as $$
    select extract(month from s.m)::int,
        (select case when uniqueuser then count(distinct l.member_id) else count(*) end from ConsumerLog l
         where l.action = 'LOG IN' and l.cdate >= s.m and l.cdate < s.m + interval '1 month'
           and l.member_id in (select p.member_id from dbo.panorama_members(projectid, role, roleprojectmemberid, organizationids, listids) p))::int
    from generate_series(date_trunc('month', now()) - interval '11 months', date_trunc('month', now()), interval '1 month') s(m)
    order by s.m
$$;

-- Day and connections (or connected members) of the last seven days, oldest first.
create or replace function dbo.PanoramaGetConnexionsPerDay(projectid int, uniqueuser boolean default false, role text default null,
    roleprojectmemberid int default 0, organizationids text default null, listids text default null)
returns table (day date, count int) language sql stable as $$
    select s.d::date,
        (select case when uniqueuser then count(distinct l.member_id) else count(*) end from ConsumerLog l
         where l.action = 'LOG IN' and l.cdate >= s.d and l.cdate < s.d + interval '1 day'
           and l.member_id in (select p.member_id from dbo.panorama_members(projectid, role, roleprojectmemberid, organizationids, listids) p))::int
    from generate_series(current_date - 6, current_date, interval '1 day') s(d)
    order by s.d
$$;

-- Members seen in the last fifteen minutes.
create or replace function dbo.PanoramaCountConnectedUser(projectid int, role text default null, roleprojectmemberid int default 0,
    organizationids text default null, listids text default null)
returns int language sql stable as $$
    select count(*)::int from dbo.panorama_members(projectid, role, roleprojectmemberid, organizationids, listids) p
    join Member m on m.member_id = p.member_id where m.lastconn > now() - interval '15 minutes'
$$;

create or replace function dbo.PanoramaActiveProjectMembers(projectid int, role text default null, roleprojectmemberid int default 0,
    organizationids text default null, listids text default null)
returns int language sql stable as $$
    select count(*)::int from dbo.panorama_members(projectid, role, roleprojectmemberid, organizationids, listids)
$$;

create or replace function dbo.PanoramaCountAvailableResources(projectid int, projectmemberid int default 0, language text default null,
    uselanguagefilternullallowed boolean default true, published int default 0, organizationids text default null, listids text default null)
returns int language sql stable as $$
    select count(*)::int from dbo.panorama_ideas(projectid, language, uselanguagefilternullallowed, published, organizationids, listids)
$$;

-- The modality of a resource: its first system tag (type 2 and above).
create or replace function dbo.panorama_modality(ideaid int)
returns table (label varchar, type int) language sql stable as $$
    select t.label, t.type from IdeaTag x join Tag t on t.tag_id = x.tag_id where x.idea_id = ideaid and t.type >= 2 order by t.tag_id limit 1
$$;

-- Views by the filtered members of the project's resources since the start of the unit (day, week, month, year).
create or replace function dbo.panorama_views(projectid int, unit text, language text, uselanguagefilternullallowed boolean, role text,
    roleprojectmemberid int, organizationids text, listids text)
returns table (idea_id int, pm_id int, cdate timestamp) language sql stable as $$
    select v.idea_id, v.pm_id, v.cdate from IdeaView v
    where v.idea_id in (select i.idea_id from dbo.panorama_ideas(projectid, language, uselanguagefilternullallowed, 0, null, null) i)
      and v.pm_id in (select p.pm_id from dbo.panorama_members(projectid, role, roleprojectmemberid, organizationids, listids) p)
      and (unit is null or v.cdate >= date_trunc(unit, now()))
$$;

create or replace function dbo.PanoramaTopThreeResources(projectid int, unit text default 'day', projectmemberid int default 0,
    language text default null, uselanguagefilternullallowed boolean default true, role text default null, roleprojectmemberid int default 0,
    organizationids text default null, listids text default null)
returns table (title varchar, "Modality" varchar, "launchCount" int) language sql stable as $$
    select i.title, (select m.label from dbo.panorama_modality(i.idea_id) m), count(*)::int
    from dbo.panorama_views(projectid, unit, language, uselanguagefilternullallowed, role, roleprojectmemberid, organizationids, listids) v
    join Idea i on i.idea_id = v.idea_id
    group by i.idea_id, i.title order by count(*) desc, i.idea_id limit 3
$$;

-- Assignments done and in process in the current unit and the one before, with the change in percent.
create or replace function dbo.PanoramaTrainingConsumption(projectid int, weekendenabled boolean default true, projectmemberid int default 0,
    language text default null, uselanguagefilternullallowed boolean default true, unit text default 'day', role text default null,
    roleprojectmemberid int default 0, organizationids text default null, listids text default null)
returns table ("TotalTrainingConsumption" int, "CountLastUnitDone" int, "CountLastUnitInProcess" int, "IncreaseDone" numeric, "IncreaseInProcess" numeric)
language sql stable as $$
    with a as (
        select x.status, x.status_date >= date_trunc(unit, now()) as this_unit,
            x.status_date >= date_trunc(unit, now()) - ('1 ' || unit)::interval and x.status_date < date_trunc(unit, now()) as last_unit
        from IdeaAsgn x
        where x.idea_id in (select i.idea_id from dbo.panorama_ideas(projectid, language, uselanguagefilternullallowed, 0, null, null) i)
          and x.pm_id in (select p.pm_id from dbo.panorama_members(projectid, role, roleprojectmemberid, organizationids, listids) p)
    ), c as (
        select count(*) filter (where status = 'C')::int as total,
            count(*) filter (where status = 'C' and this_unit)::int as done, count(*) filter (where status = 'I' and this_unit)::int as inprocess,
            count(*) filter (where status = 'C' and last_unit)::int as done_before, count(*) filter (where status = 'I' and last_unit)::int as inprocess_before
        from a
    )
    select total, done, inprocess,
        case when done_before = 0 then 0::numeric else round((done - done_before) * 100.0 / done_before, 2) end,
        case when inprocess_before = 0 then 0::numeric else round((inprocess - inprocess_before) * 100.0 / inprocess_before, 2) end
    from c
$$;

-- Month number and views of the last twelve months, oldest first.
create or replace function dbo.PanoramaMonthlyViewedResources(projectid int, projectmemberid int default 0, language text default null,
    uselanguagefilternullallowed boolean default true, role text default null, roleprojectmemberid int default 0,
    organizationids text default null, listids text default null)
returns table (month int, count int) language sql stable as $$
    select extract(month from s.m)::int,
        (select count(*) from dbo.panorama_views(projectid, null, language, uselanguagefilternullallowed, role, roleprojectmemberid, organizationids, listids) v
         where v.cdate >= s.m and v.cdate < s.m + interval '1 month')::int
    from generate_series(date_trunc('month', now()) - interval '11 months', date_trunc('month', now()), interval '1 month') s(m)
    order by s.m
$$;

-- Day and views of the last seven days, oldest first.
create or replace function dbo.PanoramaDailyViewedResources(projectid int, projectmemberid int default 0, language text default null,
    uselanguagefilternullallowed boolean default true, role text default null, roleprojectmemberid int default 0,
    organizationids text default null, listids text default null)
returns table (day date, count int) language sql stable as $$
    select s.d::date,
        (select count(*) from dbo.panorama_views(projectid, null, language, uselanguagefilternullallowed, role, roleprojectmemberid, organizationids, listids) v
         where v.cdate >= s.d and v.cdate < s.d + interval '1 day')::int
    from generate_series(current_date - 6, current_date, interval '1 day') s(d)
    order by s.d
$$;

-- The five themes (categories) whose resources were viewed most since the start of the unit.
create or replace function dbo.PanoramaTopFiveThemes(projectid int, projectmemberid int default 0, language text default null,
    uselanguagefilternullallowed boolean default true, unit text default 'day', role text default null, roleprojectmemberid int default 0,
    organizationids text default null, listids text default null)
returns table ("Label" varchar, "ViewCount" int) language sql stable as $$
    select t.label, count(*)::int
    from dbo.panorama_views(projectid, unit, language, uselanguagefilternullallowed, role, roleprojectmemberid, organizationids, listids) v
    join IdeaCategory c on c.idea_id = v.idea_id join Tag t on t.tag_id = c.tag_id
    group by t.tag_id, t.label order by count(*) desc, t.label limit 5
$$;

-- The five modalities whose resources were viewed most since the start of the unit.
create or replace function dbo.PanoramaTopFiveModalities(projectid int, projectmemberid int default 0, language text default null,
    uselanguagefilternullallowed boolean default true, unit text default 'day', role text default null, roleprojectmemberid int default 0,
    organizationids text default null, listids text default null)
returns table ("Label" varchar, "ViewCount" int, "Type" int) language sql stable as $$
    select m.label, count(*)::int, m.type
    from dbo.panorama_views(projectid, unit, language, uselanguagefilternullallowed, role, roleprojectmemberid, organizationids, listids) v
    cross join lateral dbo.panorama_modality(v.idea_id) m
    group by m.label, m.type order by count(*) desc, m.label limit 5
$$;

-- Themes of the project, most viewed first: only those the member viewed (onlyviewedbypmid 1), or all of them (0).
create or replace function dbo.GetTopThemes(projectid int, projectmemberid int default 0, onlyviewedbypmid int default 0)
returns table (tag_id int, view_count int) language sql stable as $$
    select t.tag_id, count(v.idea_id)::int from Tag t
    left join IdeaCategory c on c.tag_id = t.tag_id
    left join IdeaView v on v.idea_id = c.idea_id and (onlyviewedbypmid = 0 or v.pm_id = projectmemberid)
    where t.project_id = projectid and t.type = 1
    group by t.tag_id
    having onlyviewedbypmid = 0 or count(v.idea_id) > 0
    order by count(v.idea_id) desc, t.tag_id
$$;
