/*
 * Reads spoc sessions and manages the instructor list each session points to through
 * instructor_list_id. A session's title, dates and status come from the Message row that shares
 * its id. AddInstructor creates the list on first use, so the other instructor methods find
 * members only once a list exists.
 */
using System.Collections.Generic;
using Entities;

namespace Services
{
    /// <summary>
    /// Sessions (promotions) of spocs and their instructors, kept in the session's instructor list (PMList).
    /// </summary>
    public static class ServicesSpocSession
    {
        /// <summary>
        /// The inner join on Message drops a session that has no matching message row. A missing
        /// instructor list reads as 0.
        /// </summary>
        public static EntitySpocSession Get(int sessionId) =>
            Db.First<EntitySpocSession>("select s.session_id, s.spoc_id, coalesce(s.instructor_list_id, 0) as instructor_list_id, s.is_free, m.title, m.start_date, " +
                "m.end_date, m.status from SpocSession s join Message m on m.message_id = s.session_id where s.session_id = @sessionId", new { sessionId });

        /// <summary>
        /// A nonzero instructorListId is used directly. With 0, the list id is looked up from the
        /// session, so (0, 7) reads session 7's instructor_list_id.
        /// </summary>
        public static List<EntityPMember> GetInstructor(int instructorListId, int sessionId) =>
            Db.Query<EntityPMember>(ServicesPMember.PMSelect + " join PMList l on l.pm_id = pm.pm_id where l.list_id = coalesce(nullif(@instructorListId, 0), " +
                "(select instructor_list_id from SpocSession where session_id = @sessionId)) order by m.lname, m.fname", new { instructorListId, sessionId });

        public static bool IsInstructor(int instructorListId, int projectMemberId) =>
            Db.Scalar<bool>("select exists (select 1 from PMList where list_id = @instructorListId and pm_id = @projectMemberId)", new { instructorListId, projectMemberId });

        /// <summary>Adds the project member to the session's instructor list, creating the list when the session has none.</summary>
        public static void AddInstructor(int projectMemberId, int sessionId)
        {
            var listId = Db.Scalar<int?>("select instructor_list_id from SpocSession where session_id = @sessionId", new { sessionId });
            // A session without a list gets a new system list titled 'Instructors ' followed by
            // its id, in the project of its Message row.
            if (!listId.HasValue)
            {
                listId = Db.Scalar<int>("insert into List (project_id, title, is_system) select project_id, 'Instructors ' || message_id, 1 from Message " +
                    "where message_id = @sessionId returning list_id", new { sessionId });
                // The upsert links the new list whether or not a SpocSession row already exists
                // for the session.
                Db.Execute("insert into SpocSession (session_id, instructor_list_id) values (@sessionId, @listId) " +
                    "on conflict (session_id) do update set instructor_list_id = excluded.instructor_list_id", new { sessionId, listId });
            }
            // A conflicting row is skipped instead of raising an error.
            Db.Execute("insert into PMList (list_id, pm_id) values (@listId, @projectMemberId) on conflict do nothing", new { listId, projectMemberId });
        }

        /// <summary>
        /// True only when a row was deleted. A session with no list matches nothing and returns
        /// false.
        /// </summary>
        public static bool DeleteInstructor(int projectMemberId, int sessionId) =>
            Db.Execute("delete from PMList where pm_id = @projectMemberId and list_id = (select instructor_list_id from SpocSession where session_id = @sessionId)",
                new { projectMemberId, sessionId }) > 0;
    }
}
