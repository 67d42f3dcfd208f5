using System;
using System.Linq;
using Entities;
using kernel;

namespace Services
{
    /// <summary>
    /// Assignments of resources to project members (IdeaAsgn): status, score and elapsed time.
    /// </summary>
    public static class IdeaAsgn
    {
        const string Select = "select a.ideaasgn_id as idea_asgn_id, a.idea_id, a.pm_id as project_member_id, a.event_id, a.status, a.status_date, " +
            "a.score::int as score, a.score_date, a.elapsedtime, a.target_date, a.external_id, a.mandatory, i.title from IdeaAsgn a join Idea i on i.idea_id = a.idea_id ";

        public static EntityIdeaAsgn Get(int ideaAsgnId) => Db.First<EntityIdeaAsgn>(Select + "where a.ideaasgn_id = @ideaAsgnId", new { ideaAsgnId });

        /// <summary>The member's assignment to the resource for the session; session 0 takes any, preferring one without session.</summary>
        public static EntityIdeaAsgn Get(int projectMemberId, int ideaId, int eventId) =>
            Db.First<EntityIdeaAsgn>(Select + "where a.pm_id = @projectMemberId and a.idea_id = @ideaId and (@eventId = 0 or a.event_id = @eventId) " +
                "order by (a.event_id is null) desc, a.ideaasgn_id", new { projectMemberId, ideaId, eventId });

        /// <summary>
        /// The signed-in member's training record on the resource; with activeSession the latest one tied to a session not
        /// yet ended. Null without a signed-in member.
        /// </summary>
        public static EntityIdeaAsgn GetTraining(int ideaId, bool activeSession)
        {
            var pMember = ideaId > 0 ? Common.CurrentPMember : null;
            if (pMember == null)
                return null;
            if (!activeSession)
                return Get(pMember.PMemberId, ideaId, 0);
            return Db.First<EntityIdeaAsgn>(Select + "join Message m on m.message_id = a.event_id where a.pm_id = @projectMemberId and a.idea_id = @ideaId " +
                "and (m.end_date is null or m.end_date >= now()) order by a.ideaasgn_id desc", new { projectMemberId = pMember.PMemberId, ideaId });
        }

        public static void Save(EntityIdeaAsgn asgn) =>
            Db.Execute("update IdeaAsgn set event_id = @EventId, status = @Status, status_date = @StatusDate, score = @Score, score_date = @ScoreDate, " +
                "elapsedtime = @Elapsedtime, target_date = @TargetDate where ideaasgn_id = @IdeaAsgnId", asgn);

        /// <summary>Sets the status of the member's assignment to the resource, creating the assignment when there is none.</summary>
        public static void CreateOrUpdateStatus(int projectMemberId, int ideaId, string status)
        {
            var asgn = Get(projectMemberId, ideaId, 0);
            if (asgn == null)
                Db.Execute("insert into IdeaAsgn (idea_id, pm_id, status, status_date) values (@ideaId, @projectMemberId, @status, now())",
                    new { ideaId, projectMemberId, status });
            else if (asgn.Status != status)
                Db.Execute("update IdeaAsgn set status = @status, status_date = now() where ideaasgn_id = @id", new { status, id = asgn.IdeaAsgnId });
        }

        /// <summary>Average score and last score date of the member's scored assignments on the parts linked to the resource; null when none.</summary>
        public static ProjectMemberScore CalculateProjectMemberResourceScore(int projectMemberId, int resourceId)
        {
            var row = Db.Query<(double? average, DateTime? date)>("select avg(a.score)::float8, max(a.score_date) from IdeaAsgn a " +
                "where a.pm_id = @projectMemberId and a.score is not null and a.idea_id in (select l.linked_idea_id from IdeaLinkedIdea l where l.main_idea_id = @resourceId " +
                "union select l.section_idea_id from IdeaLinkedIdea l where l.main_idea_id = @resourceId)", new { projectMemberId, resourceId }).FirstOrDefault();
            if (row.average == null)
                return null;
            return new ProjectMemberScore { AverageScore = row.average.Value, DateScore = row.date ?? DateTime.Now };
        }
    }
}
