-- Objects of the sessions area.

-- 1 when the member is an instructor of the session (any section) or of its parent promotion, else 0.
create or replace function dbo.CheckMemberIsInstructor(sessionid int, projectmemberid int) returns int language sql as
$$ select case when exists (select 1 from EventInstructor i where i.pm_id = projectmemberid
       and (i.event_id = sessionid or i.event_id = (select m.parent_id from Message m where m.message_id = sessionid))) then 1 else 0 end $$;

-- The sessions linked to the resource that the member teaches.
create or replace function dbo.SessionsByInstrcutorAndResource(instructorid int, resourceid int) returns table(message_id int) language sql as
$$ select distinct m.message_id from Message m join IdeaEvent x on x.event_id = m.message_id
   join EventInstructor i on i.event_id = m.message_id
   where x.idea_id = resourceid and i.pm_id = instructorid order by m.message_id $$;

-- An event is visible to a member (as ServicesPMember's messages are) when it has no destination list, when the member
-- is in one of its lists, or when the member is its author or one of its instructors.
create or replace function dbo.SessionVisibleTo(messageid int, projectmemberid int) returns boolean language sql stable as
$$ select projectmemberid is null or exists (select 1 from Message m where m.message_id = messageid and (m.author_id = projectmemberid
       or not exists (select 1 from MessageList d where d.message_id = m.message_id)
       or exists (select 1 from MessageList d join PMList l on l.list_id = d.list_id where d.message_id = m.message_id and l.pm_id = projectmemberid)
       or exists (select 1 from EventInstructor i where i.event_id = m.message_id and i.pm_id = projectmemberid))) $$;

-- Back-office list of the sessions (events whose resource is not a learning path) of the project between the dates.
-- InstructorId keeps only the sessions the member teaches; CheckInstructorId only flags them (CurrentMemberIsInstructor).
-- (Rows are of a composite type: its startdate/enddate columns share their names with the parameters.)
drop function if exists dbo.BackofficeGetSessions;
drop type if exists dbo.BackofficeSessionRow;
create type dbo.BackofficeSessionRow as (message_id int, cdate timestamp, startdate timestamp, enddate timestamp, ext_id varchar, idea_id int, title varchar,
    event_capacity int, author_id int, event_type varchar, "AuthorName" text, "NumberRegistration" int, "NumberAllRegistration" int,
    "HideFromPlanning" text, "SessionColor" text, "SessionLocation" varchar, place_id int, "CurrentMemberIsInstructor" int,
    "PromotionId" int, "PromotionResourceId" int, "PromotionTitle" varchar, "Instructors" text, "SessionFormat" text, "SessionToolUsed" text);
create function dbo.BackofficeGetSessions(projectid int, startdate timestamp, enddate timestamp,
    projectmemberid int default null, instructorid int default null, checkinstructorid int default null)
returns setof dbo.BackofficeSessionRow language sql stable as
$$ select m.message_id, m.cdate, coalesce(m.start_date, m.cdate), coalesce(m.end_date, m.start_date, m.cdate), m.ext_id,
       coalesce(x.idea_id, 0), i.title, coalesce(m.capacity, 0), coalesce(m.author_id, 0), m.event_type,
       trim(coalesce(am.fname, '') || ' ' || coalesce(am.lname, '')),
       (select count(*)::int from EventRegistration r where r.message_id = m.message_id and r.status = 'ACCEPTED'),
       (select count(*)::int from EventRegistration r where r.message_id = m.message_id),
       (select e.ep_value from MessageExtProp e where e.message_id = m.message_id and e.ep_key = 'SYS_HideFromPlanning'),
       (select e.ep_value from MessageExtProp e where e.message_id = m.message_id and e.ep_key = 'SYS_Color'),
       m.location,
       (select min(mp.place_id) from MessagePlace mp where mp.message_id = m.message_id),
       dbo.CheckMemberIsInstructor(m.message_id, coalesce(instructorid, checkinstructorid, 0)),
       p.message_id, px.idea_id, p.title,
       (select string_agg(trim(coalesce(im.fname, '') || ' ' || coalesce(im.lname, '')), ', ') from EventInstructor ei
           join ProjectMember ipm on ipm.pm_id = ei.pm_id join Member im on im.member_id = ipm.member_id where ei.event_id = m.message_id),
       (select e.ep_value from MessageExtProp e where e.message_id = m.message_id and e.ep_key = 'SYS_Format'),
       (select e.ep_value from MessageExtProp e where e.message_id = m.message_id and e.ep_key = 'SYS_ToolUsed')
   from Message m
   left join IdeaEvent x on x.event_id = m.message_id left join Idea i on i.idea_id = x.idea_id
   left join ProjectMember apm on apm.pm_id = m.author_id left join Member am on am.member_id = apm.member_id
   left join Message p on p.message_id = m.parent_id left join IdeaEvent px on px.event_id = p.message_id
   where m.project_id = projectid and m.type = 'E'
     and not exists (select 1 from Spoc s where s.idea_id = x.idea_id and s.designer_list_id > 0)
     and coalesce(m.start_date, m.cdate) <= enddate and coalesce(m.end_date, m.start_date, m.cdate) >= startdate
     and dbo.SessionVisibleTo(m.message_id, projectmemberid)
     and (instructorid is null or dbo.CheckMemberIsInstructor(m.message_id, instructorid) = 1)
   order by 3, 1 $$;

-- Back-office list of the promotions (events whose resource is a learning path) of the project between the dates.
-- ExcludePromotionType leaves out the promotions of that SYS_PROMOTION_TYPE.
drop function if exists dbo.BackofficeGetPromotions;
drop type if exists dbo.BackofficePromotionRow;
create type dbo.BackofficePromotionRow as (message_id int, cdate timestamp, startdate timestamp, enddate timestamp, ext_id varchar, idea_id int, title varchar,
    event_capacity int, author_id int, event_type varchar, "AuthorName" text, "NumberRegistration" int, "NumberAllRegistration" int,
    "HideFromPlanning" text, "SessionColor" text, "CurrentMemberIsInstructor" int, "PromotionType" text);
create function dbo.BackofficeGetPromotions(projectid int, startdate timestamp, enddate timestamp,
    instructorid int default null, checkinstructorid int default null, excludepromotiontype varchar default null)
returns setof dbo.BackofficePromotionRow language sql stable as
$$ select m.message_id, m.cdate, coalesce(m.start_date, m.cdate), coalesce(m.end_date, m.start_date, m.cdate), m.ext_id,
       x.idea_id, i.title, coalesce(m.capacity, 0), coalesce(m.author_id, 0), m.event_type,
       trim(coalesce(am.fname, '') || ' ' || coalesce(am.lname, '')),
       (select count(*)::int from EventRegistration r where r.message_id = m.message_id and r.status = 'ACCEPTED'),
       (select count(*)::int from EventRegistration r where r.message_id = m.message_id),
       (select e.ep_value from MessageExtProp e where e.message_id = m.message_id and e.ep_key = 'SYS_HideFromPlanning'),
       (select e.ep_value from MessageExtProp e where e.message_id = m.message_id and e.ep_key = 'SYS_Color'),
       dbo.CheckMemberIsInstructor(m.message_id, coalesce(instructorid, checkinstructorid, 0)),
       pt.ep_value
   from Message m
   join IdeaEvent x on x.event_id = m.message_id join Idea i on i.idea_id = x.idea_id
   join Spoc s on s.idea_id = x.idea_id and s.designer_list_id > 0
   left join ProjectMember apm on apm.pm_id = m.author_id left join Member am on am.member_id = apm.member_id
   left join MessageExtProp pt on pt.message_id = m.message_id and pt.ep_key = 'SYS_PROMOTION_TYPE'
   where m.project_id = projectid and m.type = 'E'
     and coalesce(m.start_date, m.cdate) <= enddate and coalesce(m.end_date, m.start_date, m.cdate) >= startdate
     and (instructorid is null or dbo.CheckMemberIsInstructor(m.message_id, instructorid) = 1)
     and (excludepromotiontype is null or coalesce(pt.ep_value, '') <> excludepromotiontype)
   order by 3, 1 $$;

-- Assigned resources (BusinessAssignedResource).
-- Tables of the public schema that the given SQL names with dbo.
create or replace view dbo.IdeaTag as select idea_id, tag_id from public.IdeaTag;
create or replace view dbo.Tag as select tag_id, project_id, parent_tag_id, label, type from public.Tag;

-- Resources of the project a learner can't see: unpublished ones and those waiting in the waiting room.
create or replace function InvisibleResources(projectid int) returns table(idea_id int) language sql stable as
$$ select i.idea_id from Idea i where i.project_id = projectid and (i.published = 0 or exists (select 1 from IdeaList il
       join List l on l.list_id = il.list_id where il.idea_id = i.idea_id and l.ext_id = 'ETIPI_WaitingRoomResource')) $$;

-- The same, keeping the resources of the waiting room visible.
create or replace function InvisibleResourcesExceptWaitingRoom(projectid int) returns table(idea_id int) language sql stable as
$$ select i.idea_id from Idea i where i.project_id = projectid and i.published = 0 and not exists (select 1 from IdeaList il
       join List l on l.list_id = il.list_id where il.idea_id = i.idea_id and l.ext_id = 'ETIPI_WaitingRoomResource') $$;

-- Assignments of the resource that reach the member through an organisation (its destination list) holding the
-- member or one of the member's organisations below it, oldest first.
create or replace function dbo.pmGetAssignFromOrg(projectmemberid int, resourceid int)
returns table("CreationDate" timestamp, "AssignerId" int, "OrganisationId" int) language sql stable as
$$ select dr.cdate, dr.assigner_id, o.org_id from DestinationResource dr join Organisation o on o.listid = dr.list_id
   where dr.idea_id = resourceid and exists (select 1 from PMemberOrganisation po where po.pm_id = projectmemberid
       and po.org_id in (select c.org_id from dbo.GetOrgChildren(o.org_id) c))
   order by dr.cdate $$;

-- The members assigned to the resource (IdeaAsgn), and with withnotassigned those it reaches through a destination
-- without an assignment yet. Role/RoleProjectMemberId (Supervisor, Manager: the members the manager manages;
-- ContentManager: the members of the organisations the member is in charge of) narrow the list ($4: role, which
-- ProjectMember.role would hide).
create or replace function dbo.ResourceGetAssignedProjectMemberIds(projectid int, resourceid int, withnotassigned boolean,
    role varchar default null, roleprojectmemberid int default null)
returns table("FullName" text, pm_id int, "AssignDate" timestamp, "AssignStatus" varchar, "FullNameAssigner" text, "StatusDate" timestamp,
    "AssignerId" int, "Score" int, "ElapsedTime" int, "AssignerKind" int, "Entity" text, "TargetDate" timestamp)
language sql stable as
$$ with rows as (
       select a.pm_id, a.cdate, a.status, a.status_date, a.assigner_id, round(a.score)::int as score, a.elapsedtime, a.assigner_kind, a.target_date
       from IdeaAsgn a where a.idea_id = resourceid
       union all
       select distinct on (pl.pm_id) pl.pm_id, dr.cdate, null, null::timestamp, dr.assigner_id, null::int, null::int, 2, null::timestamp
       from DestinationResource dr join PMList pl on pl.list_id = dr.list_id
       where withnotassigned and dr.idea_id = resourceid and not exists (select 1 from IdeaAsgn a where a.idea_id = resourceid and a.pm_id = pl.pm_id))
   select trim(coalesce(m.fname, '') || ' ' || coalesce(m.lname, '')), r.pm_id, r.cdate, r.status,
       (select trim(coalesce(am.fname, '') || ' ' || coalesce(am.lname, '')) from ProjectMember apm join Member am on am.member_id = apm.member_id where apm.pm_id = r.assigner_id),
       r.status_date, r.assigner_id, r.score, r.elapsedtime, r.assigner_kind,
       (select string_agg(o.label, ', ' order by o.label) from PMemberOrganisation po join Organisation o on o.org_id = po.org_id where po.pm_id = r.pm_id),
       r.target_date
   from rows r join ProjectMember pm on pm.pm_id = r.pm_id join Member m on m.member_id = pm.member_id
   where pm.project_id = projectid
     and ($4 is null or roleprojectmemberid is null
       or ($4 in ('Supervisor', 'Manager') and exists (select 1 from PMemberManager mm where mm.manager_id = roleprojectmemberid and mm.pm_id = r.pm_id))
       or ($4 = 'ContentManager' and exists (select 1 from PMemberOrganisation po join PMemberOrganisation mine on mine.pm_id = roleprojectmemberid and mine.role <> 0
           where po.pm_id = r.pm_id and po.org_id in (select c.org_id from dbo.GetOrgChildren(mine.org_id) c))))
   order by 1, r.cdate $$;

-- Animation plans: the given SQL names the extra recipients of an action with dbo (an updatable view).
create or replace view dbo.EMP_ActionDestinationExtra as select action_id, pm_id from public.EMP_ActionDestinationExtra;
