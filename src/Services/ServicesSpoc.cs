/*
 * Reads and writes spocs in the Spoc table joined to Idea, where a spoc's id is its idea's id,
 * together with its sections, beans and sessions. Update and SaveIllustration only change an
 * existing Spoc row, so CreateFromIdea runs first; it also creates the designer list and fills it.
 * AddSession stores a session as a Message row and then calls AttachToEvent, which links it to the
 * idea in IdeaEvent and records it in SpocSession; the session lookups and the dashboard find
 * sessions through those links. Progress is read from SpocBeanStatus and returned as DataSets.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using DataProviders.Tracking;
using Entities;

namespace Services
{
    /// <summary>
    /// Spocs (learning paths): an idea with a Spoc row (designer list, goals, illustration), its sections and beans,
    /// its sessions (promotions, in SpocSession) and the progress of project members (SpocBeanStatus).
    /// </summary>
    public static class ServicesSpoc
    {
        /// <summary>
        /// spoc_id and idea_id are both s.idea_id. A missing designer list reads as 0, which Update
        /// turns back into null. The illustration falls back to the idea's own when the spoc has
        /// none.
        /// </summary>
        const string Select =
            "select s.idea_id as spoc_id, s.idea_id, i.project_id, i.parent_idea_id, i.author_id, i.title, coalesce(s.designer_list_id, 0) as designer_list_id, " +
            "s.info_goal, s.info_student, coalesce(s.illustration, i.illustration) as illustration from Spoc s join Idea i on i.idea_id = s.idea_id";

        /// <summary>
        /// event_id and message_id both carry the message id, so events are Message rows read under
        /// another name.
        /// </summary>
        const string EventSelect =
            "select m.message_id as event_id, m.message_id, m.project_id, m.parent_id, m.title, m.status, m.start_date, m.end_date, m.capacity from Message m";

        public static EntitySpoc Get(int ideaId)
        {
            var spoc = Db.First<EntitySpoc>(Select + " where s.idea_id = @ideaId", new { ideaId });
            if (spoc != null)
                spoc.Sections = GetSections(ideaId);
            return spoc;
        }

        /// <summary>Makes a spoc of the idea, with a designer list holding its author.</summary>
        public static void CreateFromIdea(int resourceId)
        {
            // The conflict clause makes a repeated call keep the existing Spoc row.
            Db.Execute("insert into Spoc (idea_id) values (@resourceId) on conflict (idea_id) do nothing", new { resourceId });
            // Returns early when a designer list is already set, so a second call creates no
            // second list.
            if (Db.Scalar<int?>("select designer_list_id from Spoc where idea_id = @resourceId", new { resourceId }).HasValue)
                return;
            // The list takes the idea's project and author and a title built from the idea id:
            // idea 42 gives "Designers 42".
            var listId = Db.Scalar<int>("insert into List (project_id, author_id, title, is_system) select project_id, author_id, 'Designers ' || idea_id, 1 " +
                "from Idea where idea_id = @resourceId returning list_id", new { resourceId });
            Db.Execute("update Spoc set designer_list_id = @listId where idea_id = @resourceId", new { listId, resourceId });
            // Adds the idea's author to the new list, skipping an idea without an author; the
            // conflict clause avoids a duplicate membership.
            Db.Execute("insert into PMList (list_id, pm_id) select @listId, author_id from Idea where idea_id = @resourceId and author_id is not null on conflict do nothing",
                new { listId, resourceId });
        }

        /// <summary>
        /// A DesignerListId of 0 is stored as null. Because Get fills Illustration from the idea
        /// when the spoc has none, saving an entity read by Get writes that fallback name into
        /// Spoc.
        /// </summary>
        public static void Update(EntitySpoc spoc) =>
            Db.Execute("update Spoc set info_goal = @InfoGoal, info_student = @InfoStudent, illustration = @Illustration, designer_list_id = nullif(@DesignerListId, 0) " +
                "where idea_id = @IdeaId", new { spoc.InfoGoal, spoc.InfoStudent, spoc.Illustration, spoc.DesignerListId, spoc.IdeaId });

        public static string SaveIllustration(string path, int ideaId, int projectId)
        {
            // Only the file name is stored: "uploads/tmp/pic.png" becomes "pic.png".
            var name = Path.GetFileName(path);
            // The exists clause updates only when the idea belongs to projectId; otherwise no row
            // changes, but the name is still returned.
            Db.Execute("update Spoc set illustration = @name where idea_id = @ideaId and exists (select 1 from Idea where idea_id = @ideaId and project_id = @projectId)",
                new { name, ideaId, projectId });
            return name;
        }

        /// <summary>
        /// Builds prefix + project id + "/" + file name; for example "/media/", 7 and "pic.png"
        /// give "/media/7/pic.png". A null spoc or a blank illustration gives an empty string.
        /// </summary>
        public static string GetIllustration(string prefix, EntitySpoc learningPath) =>
            learningPath == null || string.IsNullOrWhiteSpace(learningPath.Illustration) ? string.Empty : prefix + learningPath.ProjectId + "/" + learningPath.Illustration;

        /// <summary>Creates a session (promotion) of the spoc, linked to its idea, and returns its id.</summary>
        public static int AddSession(DateTime startDate, DateTime endDate, string status, int capacity, EntitySpoc spoc, bool isFree)
        {
            // A session is a Message of type 'E' that takes its project, author and title from the
            // spoc.
            var sessionId = Db.Scalar<int>("insert into Message (project_id, author_id, title, status, start_date, end_date, capacity, type) " +
                "values (@ProjectId, @AuthorId, @Title, @status, @startDate, @endDate, @capacity, 'E') returning message_id",
                new { spoc.ProjectId, spoc.AuthorId, spoc.Title, status, startDate, endDate, capacity });
            AttachToEvent(sessionId, spoc.IdeaId, isFree);
            return sessionId;
        }

        /// <summary>
        /// A session belongs to one spoc: attaching it again moves its SpocSession row to this spoc
        /// and sets is_free. Its earlier IdeaEvent link stays.
        /// </summary>
        public static void AttachToEvent(int sessionId, int resourceId, bool freeSession = false)
        {
            Db.Execute("insert into IdeaEvent (idea_id, event_id) values (@resourceId, @sessionId) on conflict do nothing", new { sessionId, resourceId });
            Db.Execute("insert into SpocSession (session_id, spoc_id, is_free) values (@sessionId, @resourceId, @freeSession) " +
                "on conflict (session_id) do update set spoc_id = excluded.spoc_id, is_free = excluded.is_free", new { sessionId, resourceId, freeSession });
        }

        /// <summary>
        /// Returns the lowest-numbered free session of the spoc, or 0 when it has none.
        /// </summary>
        public static int GetDefaultSessionFree(int spocId) =>
            Db.Scalar<int>("select coalesce((select session_id from SpocSession where spoc_id = @spocId and is_free order by session_id limit 1), 0)", new { spocId });

        /// <summary>
        /// position orders the sections, and section_id breaks ties.
        /// </summary>
        public static List<EntitySpocSection> GetSections(int resourceId) =>
            Db.Query<EntitySpocSection>(ServicesSpocSection.Select + " where s.spoc_id = @resourceId order by s.position, s.section_id", new { resourceId });

        /// <summary>Sections of the spocs that have a session of the given type.</summary>
        public static List<LearningPathSections> GetSections(string promotionType) =>
            Db.Query<LearningPathSections>("select s.spoc_id as learning_path_id, i.title as learning_path_title, s.section_id, s.title, s.position from SpocSection s " +
                "join Idea i on i.idea_id = s.spoc_id where exists (select 1 from SpocSession ss join Message m on m.message_id = ss.session_id " +
                "where ss.spoc_id = s.spoc_id and m.event_type = @promotionType) order by s.spoc_id, s.position", new { promotionType });

        /// <summary>Spocs of the project of the resource that use it in one of their beans.</summary>
        public static List<EntitySpoc> GetBlendisable(int resourceId) =>
            Db.Query<EntitySpoc>(Select + " where exists (select 1 from SpocSection sc join SpocBean b on b.section_id = sc.section_id " +
                "where sc.spoc_id = s.idea_id and b.idea_id = @resourceId) order by i.title", new { resourceId });

        /// <summary>
        /// Child messages of the promotion that are linked, through IdeaEvent, to the bean's idea,
        /// earliest start first.
        /// </summary>
        public static List<EntityMessage> GetSessionsFromBean(int promotionId, int beanId) =>
            Db.Query<EntityMessage>("select " + ServicesMessage.Columns + " from Message m where m.parent_id = @promotionId and exists (select 1 from IdeaEvent x " +
                "join SpocBean b on b.idea_id = x.idea_id where x.event_id = m.message_id and b.bean_id = @beanId) order by m.start_date", new { promotionId, beanId });

        /// <summary>
        /// Like the bean lookup, but it matches any bean of the section and keeps only events of
        /// the given project.
        /// </summary>
        public static List<EntityEvent> GetSessionsBySectionId(int projectId, int sectionId, int promotionId) =>
            Db.Query<EntityEvent>(EventSelect + " where m.project_id = @projectId and m.parent_id = @promotionId and exists (select 1 from IdeaEvent x " +
                "join SpocBean b on b.idea_id = x.idea_id where x.event_id = m.message_id and b.section_id = @sectionId) order by m.start_date",
                new { projectId, sectionId, promotionId });

        /// <summary>
        /// Ideas of synchronous beans in the spoc, each listed once; beans without an idea are left
        /// out.
        /// </summary>
        public static List<int> GetPresentialResourcesId(int spocId) =>
            Db.Query<int>("select distinct b.idea_id from SpocBean b join SpocSection s on s.section_id = b.section_id where s.spoc_id = @spocId " +
                "and b.is_synchronous and b.idea_id is not null", new { spocId });

        /// <summary>
        /// True when the member is in the instructor list of any session of the learning path.
        /// </summary>
        public static bool IsInstructor(int learningPathId, int projectMemberId) =>
            Db.Scalar<bool>("select exists (select 1 from SpocSession s join PMList l on l.list_id = s.instructor_list_id where s.spoc_id = @learningPathId " +
                "and l.pm_id = @projectMemberId)", new { learningPathId, projectMemberId });

        /// <summary>Score (0-100) of the member's last scored assignment on a resource of the learning path; 0 when none.</summary>
        public static int LearningPathScoreFromLastValidatedScorm(int hubLearningPathId, int projectMemberId) =>
            Db.Scalar<int>("select coalesce((select round(a.score)::int from IdeaAsgn a join SpocBean b on b.idea_id = a.idea_id join SpocSection s on s.section_id = b.section_id " +
                "where s.spoc_id = @hubLearningPathId and a.pm_id = @projectMemberId and a.score is not null order by a.score_date desc nulls last limit 1), 0)",
                new { hubLearningPathId, projectMemberId });

        /// <summary>Status of each bean of the spoc for the member in the session (table "result": section_id, bean_id, status, score); -1 means any section or bean.</summary>
        public static DataSet GetPMStats(int spocId, int projectMemberId, int sessionId, int sectionId, int beanId) =>
            DataSetQuery.Fill("select s.section_id, b.bean_id, st.status, st.score, st.mdate from SpocSection s join SpocBean b on b.section_id = s.section_id " +
                "join SpocBeanStatus st on st.bean_id = b.bean_id and st.pm_id = @projectMemberId and st.session_id = @sessionId " +
                "where s.spoc_id = @spocId and (@sectionId = -1 or s.section_id = @sectionId) and (@beanId = -1 or b.bean_id = @beanId) order by s.position, b.position",
                new { spocId, projectMemberId, sessionId, sectionId, beanId });

        /// <summary>Progress of the session's registered members: beans completed out of the spoc's beans, optionally within an organisation.</summary>
        public static DataSet GetInstructorDashboard(int sessionId, int? organizationId) =>
            DataSetQuery.Fill("select pm.pm_id, m.fname, m.lname, m.email, r.status as registration_status, " +
                "(select count(*) from SpocBeanStatus st where st.pm_id = pm.pm_id and st.session_id = @sessionId and lower(st.status) = 'completed')::int as completed_beans, " +
                "(select count(*) from SpocBean b join SpocSection s on s.section_id = b.section_id join SpocSession ss on ss.spoc_id = s.spoc_id " +
                "where ss.session_id = @sessionId)::int as total_beans from EventRegistration r join ProjectMember pm on pm.pm_id = r.pm_id " +
                "join Member m on m.member_id = pm.member_id where r.message_id = @sessionId and (@organizationId::int is null or exists (select 1 from PMemberOrganisation po " +
                "where po.pm_id = pm.pm_id and po.org_id in (select org_id from dbo.GetOrgChildren(@organizationId)))) order by m.lname, m.fname",
                new { sessionId, organizationId });
    }
}
