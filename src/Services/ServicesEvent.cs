/*
 * Reads and writes events, which are Message rows of type 'E' linked to a resource through
 * IdeaEvent. Get builds an event from several queries and attaches a delegate that loads the
 * linked resource only when called; every resource lookup goes through GetLinkedIdea.
 * Registrations are written in two separate steps: ManageRegistration sets the status, and
 * UpdateRegistration sets the attendance and cancellation fields. The planning queries share
 * SessionColumns and SessionJoins, so the column expressions rely on the table aliases that the
 * joins declare, and the rows are read as DataRows through DataSetQuery.Fill.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Entities;
using kernel;

namespace Services
{
    /// <summary>
    /// Events (sessions): rows of Message linked to a resource through IdeaEvent, with their instructors (EventInstructor)
    /// and registrations (EventRegistration).
    /// </summary>
    public static class ServicesEvent
    {
        /// <summary>
        /// Dates fall back in a chain: start is start_date or cdate, and end is end_date, then
        /// start_date, then cdate. For example, an event with no dates created on 1 March starts
        /// and ends on 1 March. author_id is selected twice so that both AuthorId and AssignerId
        /// are filled. The left joins keep events whose author has no member row, leaving
        /// author_f_name null. The trailing space lets callers append a where clause.
        /// </summary>
        const string EventSelect =
            "select m.message_id, m.project_id, m.parent_id, m.author_id, m.author_id as assigner_id, m.title, m.content, m.ext_id, m.status, " +
            "m.event_type, m.event_type as type, coalesce(m.start_date, m.cdate) as start_date, coalesce(m.end_date, m.start_date, m.cdate) as end_date, " +
            "coalesce(m.capacity, 0) as capacity, m.location, (m.is_highlighted <> 0) as is_highlighted, m.highlighted_from, m.highlighted_to, " +
            "m.cdate as creation_date, am.fname as author_f_name from Message m " +
            "left join ProjectMember apm on apm.pm_id = m.author_id left join Member am on am.member_id = apm.member_id ";

        /// <summary>
        /// The aliases map columns onto EntityEventRegistration properties. The quoted
        /// "_CreationDate" alias keeps its exact case. The trailing space lets callers append
        /// "where ...".
        /// </summary>
        const string RegistrationSelect =
            "select r.registration_id as event_registration_id, r.message_id, r.pm_id as project_member_id, r.section_id, r.assigner_id, r.status, " +
            "r.is_absent, r.attendance_comment, r.attendance_sent, r.convention_sent, r.convocation_sent, r.request_cancellation_caller_id, " +
            "r.request_cancellation_comment, r.request_cancellation_status, r.validate_cancellation_comment, r.cdate as \"_CreationDate\" " +
            "from EventRegistration r ";

        /// <summary>
        /// The event with its author, destinations and extended properties; its Resource loads the linked resource.
        /// </summary>
        public static EntityEvent Get(int eventId)
        {
            // The id is matched on Message alone, with no filter on type.
            var entity = Db.First<EntityEvent>(EventSelect + "where m.message_id = @eventId", new { eventId });
            // When no row matches, Db.First yields null, and the follow-up queries are skipped.
            if (entity == null)
            {
                return null;
            }
            // The author lookup runs only for a positive id, so events without an author get a
            // null Author and no extra query.
            entity.Author = entity.AuthorId > 0 ? ServicesPMember.Get(entity.AuthorId) : null;
            // ServicesList.Columns must name columns of the alias l. Destinations come back sorted
            // by list title.
            entity.Destinations = Db.Query<EntityList>("select " + ServicesList.Columns + " from MessageList d join List l on l.list_id = d.list_id " +
                "where d.message_id = @eventId order by l.title", new { eventId });
            // Extended properties are read as key/value pairs ordered by key.
            entity.MessageExpPropList = Db.Query<EntityIdeaExtProp>("select ep_key as key, ep_value as value from MessageExtProp where message_id = @eventId order by ep_key",
                new { eventId });
            // No resource query runs here. Each call of the delegate runs GetLinkedResource with
            // stateless false, so ServicesIdea.Get receives true.
            entity.GetResource = id => GetLinkedResource(id, false);
            return entity;
        }

        /// <summary>
        /// Creates an event ('E' message) of the project linked to the resource; returns its id.
        /// </summary>
        public static int Create(int projectId, int authorId, string title, string content, bool allowComments, string destinationType, int destinationId, int resourceId)
        {
            // allow_comments is stored as 1 or 0. The 'returning' clause yields the new message_id
            // in the same round trip.
            int eventId = Db.Scalar<int>("insert into Message (project_id, author_id, title, content, allow_comments, destination_type, destination_id, type) " +
                "values (@projectId, @authorId, @title, @content, @allow, @destinationType, @destinationId, 'E') returning message_id",
                new { projectId, authorId, title, content, allow = allowComments ? 1 : 0, destinationType, destinationId });
            // A resourceId of 0 or less leaves the event without a resource link.
            if (resourceId > 0)
            {
                LinkToIdea(eventId, resourceId);
            }
            return eventId;
        }

        /// <summary>
        /// Links the event to the resource, replacing its previous link.
        /// </summary>
        public static void LinkToIdea(int eventId, int ideaId)
        {
            // The delete runs before the insert in one batch, so this method leaves the event with
            // exactly one IdeaEvent row, pointing to ideaId.
            Db.Execute("delete from IdeaEvent where event_id = @eventId; insert into IdeaEvent (event_id, idea_id) values (@eventId, @ideaId)", new { eventId, ideaId });
        }

        public static EventIdea GetLinkedIdea(int eventId)
        {
            // If several links exist, the lowest idea_id wins. When there is none, the result is
            // null.
            return Db.First<EventIdea>("select idea_id from IdeaEvent where event_id = @eventId order by idea_id limit 1", new { eventId });
        }

        /// <summary>
        /// Returns the same object as GetLinkedIdea.
        /// </summary>
        public static EventIdea GetLinkedIdeaId(int eventId)
        {
            return GetLinkedIdea(eventId);
        }

        /// <summary>
        /// The id of the linked resource, 0 when there is none.
        /// </summary>
        public static int GetLinkedIdeaIdInt(int eventId)
        {
            // A missing link turns into 0 through the null-conditional and the ?? operator.
            return GetLinkedIdea(eventId)?.IdeaId ?? 0;
        }

        /// <summary>
        /// The resource linked to the event (read without cache when stateless).
        /// </summary>
        public static EntityIdea GetLinkedResource(int eventId, bool stateless)
        {
            int ideaId = GetLinkedIdeaIdInt(eventId);
            // With an id of 0, ServicesIdea is never called and the result is null.
            return ideaId > 0 ? ServicesIdea.Get(ideaId, !stateless) : null;
        }

        /// <summary>
        /// Sets the type of the event (e.g. "CANCELED").
        /// </summary>
        public static void setType(string type, int messageId)
        {
            // Only event_type changes. The type column that marks the row as an event ('E') is
            // left as it is.
            Db.Execute("update Message set event_type = @type where message_id = @messageId", new { type, messageId });
        }

        public static List<EntityPMember> GetInstructors(int eventId)
        {
            // PMSelect must expose the aliases pm and m and end before a where clause. Members
            // come back sorted by last name, then first name.
            return Db.Query<EntityPMember>(ServicesPMember.PMSelect + " where pm.pm_id in (select i.pm_id from EventInstructor i where i.event_id = @eventId) " +
                "order by m.lname, m.fname", new { eventId });
        }

        /// <summary>
        /// The instructors of the events of the current project.
        /// </summary>
        public static IEnumerable<EntityPMember> GetAllInstructors()
        {
            // The project comes from Common.CurrentProjectId. The in-subquery lists a person who
            // teaches several events only once.
            return Db.Query<EntityPMember>(ServicesPMember.PMSelect + " where pm.pm_id in (select i.pm_id from EventInstructor i join Message e on e.message_id = i.event_id " +
                "where e.project_id = @projectId) order by m.lname, m.fname", new { projectId = Common.CurrentProjectId });
        }

        public static void SaveInstructor(int eventId, int projectMemberId, int sectionId = 0)
        {
            // Without a conflict target, any unique violation is skipped silently, so repeating
            // the same call is a no-op. The default sectionId is stored as 0, not null, which is
            // the value DeleteInstructor matches for instructors without a section.
            Db.Execute("insert into EventInstructor (event_id, pm_id, section_id) values (@eventId, @projectMemberId, @sectionId) on conflict do nothing",
                new { eventId, projectMemberId, sectionId });
        }

        /// <summary>
        /// Removes the instructors of the event for the section (0: those without section).
        /// </summary>
        public static void DeleteInstructor(int eventId, int sectionId)
        {
            // section_id is matched exactly, so passing 0 removes only the rows saved with section
            // 0.
            Db.Execute("delete from EventInstructor where event_id = @eventId and section_id = @sectionId", new { eventId, sectionId });
        }

        /// <summary>
        /// The places of the project's events.
        /// </summary>
        public static IEnumerable<EntityPlace> GetAllUsedPlaces(int projectId)
        {
            // distinct keeps a place shared by several events to one row, sorted by name.
            return Db.Query<EntityPlace>("select distinct p.place_id as id, p.project_id, p.name from Place p join MessagePlace mp on mp.place_id = p.place_id " +
                "join Message m on m.message_id = mp.message_id where m.project_id = @projectId order by p.name", new { projectId });
        }

        /// <summary>
        /// The registrations to the session linked to the resource, with the status when given.
        /// </summary>
        public static IEnumerable<EntityEventRegistration> GetEventRegistrationList(int sessionId, int resourceId, string status)
        {
            // A null or empty status skips the status filter, and a resourceId of 0 skips the
            // resource check. For example, status "ACCEPTED" with resource 12 returns only
            // accepted rows whose session is linked to resource 12, oldest first.
            return Db.Query<EntityEventRegistration>(RegistrationSelect + "where r.message_id = @sessionId and (coalesce(@status, '') = '' or r.status = @status) " +
                "and (@resourceId = 0 or exists (select 1 from IdeaEvent x where x.event_id = r.message_id and x.idea_id = @resourceId)) order by r.cdate",
                new { sessionId, resourceId, status });
        }

        /// <summary>
        /// The registrations of the given promotion type to the event or its child sessions.
        /// </summary>
        public static List<EntityEventRegistration> GetRegistrationsByPromotionType(int eventId, int resourceId, string promotionType, string status)
        {
            // Covers the event and its direct children, one level deep. The resource check passes
            // when either the registration's own session or the parent event is linked to the
            // resource. Rows are grouped by member, then ordered by creation.
            return Db.Query<EntityEventRegistration>(RegistrationSelect +
                "where r.message_id in (select e.message_id from Message e where e.message_id = @eventId or e.parent_id = @eventId) " +
                "and r.promotion_type = @promotionType and (coalesce(@status, '') = '' or r.status = @status) " +
                "and (@resourceId = 0 or exists (select 1 from IdeaEvent x where x.idea_id = @resourceId and x.event_id in (r.message_id, @eventId))) " +
                "order by r.pm_id, r.cdate", new { eventId, resourceId, promotionType, status });
        }

        /// <summary>
        /// The registered project members of the event, with the status when given.
        /// </summary>
        public static List<EntityPMember> GetRegistrationList(int eventId, string status)
        {
            // Because of the in-subquery, a member appears once even with several registration
            // rows. A null or empty status takes every status.
            return Db.Query<EntityPMember>(ServicesPMember.PMSelect + " where pm.pm_id in (select r.pm_id from EventRegistration r where r.message_id = @eventId " +
                "and (coalesce(@status, '') = '' or r.status = @status)) order by m.lname, m.fname", new { eventId, status });
        }

        /// <summary>
        /// The number of live registrations (neither canceled nor refused) to the session.
        /// </summary>
        public static int GetRegistrationCount(int sessionId)
        {
            // coalesce makes a null status count as live. For example, the statuses ACCEPTED,
            // null, CANCELED and REFUSED give a count of 2.
            return Db.Scalar<int>("select count(*)::int from EventRegistration where message_id = @sessionId and coalesce(status, '') not in ('CANCELED', 'REFUSED')",
                new { sessionId });
        }

        /// <summary>
        /// Creates or changes the member's registration to the event; true when a row was written.
        /// </summary>
        public static bool ManageRegistration(int projectMemberId, string status, int eventId, int assignerId)
        {
            // The update is tried first. Its affected-row count tells whether a registration
            // already exists.
            int updated = Db.Execute("update EventRegistration set status = @status, assigner_id = @assignerId, udate = now() " +
                "where message_id = @eventId and pm_id = @projectMemberId", new { status, assignerId, eventId, projectMemberId });
            // Zero rows updated means there is no registration yet, so one is inserted with the
            // same status and assigner. A later call then takes the update path.
            if (updated == 0)
            {
                updated = Db.Execute("insert into EventRegistration (message_id, pm_id, status, assigner_id) values (@eventId, @projectMemberId, @status, @assignerId)",
                    new { status, assignerId, eventId, projectMemberId });
            }
            // True when either the update or the insert wrote at least one row.
            return updated > 0;
        }

        /// <summary>
        /// Writes the attendance and cancellation-request fields of the registration; its status is managed by
        /// ManageRegistration (a caller may change the status in between, and this leaves it alone).
        /// </summary>
        public static void UpdateRegistration(EntityEventRegistration registration)
        {
            // A positive EventRegistrationId targets that one row. Otherwise the row is found by
            // event and member: for example, an id of 0 with MessageId 40 and ProjectMemberId 7
            // updates member 7's rows on event 40. A null IsAbsent is stored as false. Status and
            // assigner are not in the update.
            Db.Execute("update EventRegistration set is_absent = coalesce(@IsAbsent, false), " +
                "attendance_comment = @AttendanceComment, attendance_sent = @AttendanceSent, convention_sent = @ConventionSent, convocation_sent = @ConvocationSent, " +
                "request_cancellation_caller_id = @RequestCancellationCallerId, request_cancellation_comment = @RequestCancellationComment, " +
                "request_cancellation_status = @RequestCancellationStatus, validate_cancellation_comment = @ValidateCancellationComment, udate = now() " +
                "where (@EventRegistrationId > 0 and registration_id = @EventRegistrationId) or (@EventRegistrationId <= 0 and message_id = @MessageId and pm_id = @ProjectMemberId)",
                new
                {
                    registration.IsAbsent, registration.AttendanceComment,
                    registration.AttendanceSent, registration.ConventionSent, registration.ConvocationSent, registration.RequestCancellationCallerId,
                    registration.RequestCancellationComment, registration.RequestCancellationStatus, registration.ValidateCancellationComment,
                    registration.EventRegistrationId, registration.MessageId, registration.ProjectMemberId
                });
        }

        /// <summary>
        /// The events of the resource the member is registered to, with the status when given.
        /// </summary>
        public static List<EntityEvent> GetProjectMemberEventsInResource(int resourceId, int projectMemberId, string status)
        {
            // Ids come back ordered by the event's start_date. A null or empty status takes every
            // registration status.
            var ids = Db.Query<int>("select m.message_id from Message m join IdeaEvent x on x.event_id = m.message_id join EventRegistration r on r.message_id = m.message_id " +
                "where x.idea_id = @resourceId and r.pm_id = @projectMemberId and (coalesce(@status, '') = '' or r.status = @status) order by m.start_date",
                new { resourceId, projectMemberId, status });
            // Each id is reloaded through Get, which runs several queries per event. Ids whose Get
            // returns null are dropped from the list.
            return ids.Select(Get).Where(x => x != null).ToList();
        }

        /// <summary>
        /// The quoted aliases keep their case so that DataRow readers find columns such as
        /// "NumberRegistration". That count includes only ACCEPTED rows, while
        /// "NumberAllRegistration" counts every row. The expressions use the aliases m, x, i and am
        /// from SessionJoins. The trailing space lets callers append more columns before the joins.
        /// </summary>
        const string SessionColumns =
            "select m.message_id, m.cdate, coalesce(m.start_date, m.cdate) as startdate, coalesce(m.end_date, m.start_date, m.cdate) as enddate, m.ext_id, coalesce(x.idea_id, 0) as idea_id, " +
            "i.title, coalesce(m.capacity, 0) as event_capacity, coalesce(m.author_id, 0) as author_id, m.event_type, " +
            "trim(coalesce(am.fname, '') || ' ' || coalesce(am.lname, '')) as \"AuthorName\", " +
            "(select count(*)::int from EventRegistration r where r.message_id = m.message_id and r.status = 'ACCEPTED') as \"NumberRegistration\", " +
            "(select count(*)::int from EventRegistration r where r.message_id = m.message_id) as \"NumberAllRegistration\", " +
            "(select ep_value from MessageExtProp e where e.message_id = m.message_id and e.ep_key = 'SYS_HideFromPlanning') as \"HideFromPlanning\", " +
            "(select ep_value from MessageExtProp e where e.message_id = m.message_id and e.ep_key = 'SYS_Color') as \"SessionColor\" ";

        /// <summary>
        /// The left joins keep sessions without a resource or author. In that case idea_id is
        /// coalesced to 0 and the title and author name stay empty.
        /// </summary>
        const string SessionJoins =
            "from Message m left join IdeaEvent x on x.event_id = m.message_id left join Idea i on i.idea_id = x.idea_id " +
            "left join ProjectMember apm on apm.pm_id = m.author_id left join Member am on am.member_id = apm.member_id ";

        /// <summary>
        /// The sessions of the project between the dates that the member is registered to or teaches, one row each
        /// (the columns the planning reads).
        /// </summary>
        public static IEnumerable<DataRow> FilterSessionsByProjectMember(int projectId, int projectMemberId, DateTime startDate, DateTime endDate)
        {
            // A session is kept when it overlaps the range, that is, when it starts on or before
            // endDate and ends on or after startDate. For example, a session from 3 to 5 May is
            // kept for a range from 5 to 10 May. The member qualifies through a registration whose
            // status is anything but CANCELED (null included), or by teaching the session.
            // place_id is the smallest of the session's places, and the promotion columns come
            // from the parent message.
            var ds = DataSetQuery.Fill(SessionColumns + ", m.location as \"SessionLocation\", " +
                "(select min(mp.place_id) from MessagePlace mp where mp.message_id = m.message_id) as place_id, " +
                "p.message_id as \"PromotionId\", px.idea_id as \"PromotionResourceId\", p.title as \"PromotionTitle\", " +
                "(select string_agg(trim(coalesce(im.fname, '') || ' ' || coalesce(im.lname, '')), ', ') from EventInstructor ei " +
                "join ProjectMember ipm on ipm.pm_id = ei.pm_id join Member im on im.member_id = ipm.member_id where ei.event_id = m.message_id) as \"Instructors\", " +
                "(select ep_value from MessageExtProp e where e.message_id = m.message_id and e.ep_key = 'SYS_Format') as \"SessionFormat\", " +
                "(select ep_value from MessageExtProp e where e.message_id = m.message_id and e.ep_key = 'SYS_ToolUsed') as \"SessionToolUsed\" " +
                SessionJoins + "left join Message p on p.message_id = m.parent_id left join IdeaEvent px on px.event_id = p.message_id " +
                "where m.project_id = @projectId and m.type = 'E' and coalesce(m.start_date, m.cdate) <= @endDate and coalesce(m.end_date, m.start_date, m.cdate) >= @startDate " +
                "and (exists (select 1 from EventRegistration r where r.message_id = m.message_id and r.pm_id = @projectMemberId and coalesce(r.status, '') <> 'CANCELED') " +
                "or exists (select 1 from EventInstructor ei where ei.event_id = m.message_id and ei.pm_id = @projectMemberId)) order by startdate",
                new { projectId, projectMemberId, startDate, endDate });
            // Rows of the single "result" table that DataSetQuery builds.
            return ds.Tables[0].AsEnumerable();
        }

        /// <summary>
        /// The promotions (sessions holding child sessions) of the project between the dates that the member is registered
        /// to, directly or through a child session.
        /// </summary>
        public static DataTable FilterPromotionsByProjectMember(int projectId, int projectMemberId, DateTime startDate, DateTime endDate)
        {
            // A message counts as a promotion when at least one other message names it as parent.
            // The member qualifies through a registration that is not canceled, either on the
            // promotion itself or on one of its direct children. The same overlap test on the
            // dates applies.
            var ds = DataSetQuery.Fill(SessionColumns + ", m.event_type as \"PromotionType\" " + SessionJoins +
                "where m.project_id = @projectId and m.type = 'E' and exists (select 1 from Message c where c.parent_id = m.message_id) " +
                "and coalesce(m.start_date, m.cdate) <= @endDate and coalesce(m.end_date, m.start_date, m.cdate) >= @startDate " +
                "and exists (select 1 from EventRegistration r join Message s on s.message_id = r.message_id where r.pm_id = @projectMemberId " +
                "and (s.message_id = m.message_id or s.parent_id = m.message_id) and coalesce(r.status, '') <> 'CANCELED') order by startdate",
                new { projectId, projectMemberId, startDate, endDate });
            // Unlike FilterSessionsByProjectMember, this returns the whole DataTable rather than
            // its rows.
            return ds.Tables[0];
        }
    }
}
