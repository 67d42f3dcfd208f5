/*
 * Stores evaluations attached either to an idea (idea_id) or to a session (message_id), optionally
 * for one project member and with a delay in days. Create returns the new id rather than an
 * entity, and Update rewrites every column. EvaluationEmails keys its rows by these ids, paired
 * with a project member.
 */
using System.Collections.Generic;
using Entities;

namespace Services
{
    /// <summary>
    /// Evaluations attached to a resource or a session (table EvaluationInResource); a null DelayDay means immediate.
    /// </summary>
    public static class ServicesEvaluationInResource
    {
        const string Select = "select id, evaluation_id, idea_id, message_id, project_member_id, delay_day from EvaluationInResource ";

        public static EntityEvaluationInResource Get(int id)
        {
            return Db.First<EntityEvaluationInResource>(Select + "where id = @id", new { id });
        }

        public static List<EntityEvaluationInResource> GetAll()
        {
            // Returns every attachment across all ideas and sessions, in id order.
            return Db.Query<EntityEvaluationInResource>(Select + "order by id");
        }

        public static List<EntityEvaluationInResource> GetByIdeaId(int ideaId)
        {
            return Db.Query<EntityEvaluationInResource>(Select + "where idea_id = @ideaId order by id", new { ideaId });
        }

        public static List<EntityEvaluationInResource> GetByISessionId(int sessionId)
        {
            // Session ids are stored in message_id, so the session id is matched against that
            // column.
            return Db.Query<EntityEvaluationInResource>(Select + "where message_id = @sessionId order by id", new { sessionId });
        }

        public static int Create(EntityEvaluationInResource item)
        {
            // Returns the new id. Nullable fields such as DelayDay are stored as given.
            return Db.Scalar<int>("insert into EvaluationInResource (evaluation_id, idea_id, message_id, project_member_id, delay_day) " +
                "values (@EvaluationId, @IdeaId, @MessageId, @ProjectMemberId, @DelayDay) returning id",
                new { item.EvaluationId, item.IdeaId, item.MessageId, item.ProjectMemberId, item.DelayDay });
        }

        public static int Update(EntityEvaluationInResource item)
        {
            // Every column is overwritten, so clearing IdeaId or MessageId on the entity clears it
            // in the row. Returns 0 for an unknown id.
            return Db.Execute("update EvaluationInResource set evaluation_id = @EvaluationId, idea_id = @IdeaId, message_id = @MessageId, " +
                "project_member_id = @ProjectMemberId, delay_day = @DelayDay where id = @Id",
                new { item.EvaluationId, item.IdeaId, item.MessageId, item.ProjectMemberId, item.DelayDay, item.Id });
        }
    }
}
