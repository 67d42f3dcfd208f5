/*
 * Tracks which project members were e-mailed for each evaluation attachment: one row per
 * (evaluation_in_resource_id, project_member_id) pair, with creation and update dates. Create
 * inserts a pair and skips one that conflicts, while Update stamps udate on an existing pair. The
 * queries list the pairs either by attachment or by member.
 */
using System.Collections.Generic;
using Entities;

namespace Services
{
    /// <summary>
    /// The evaluation e-mails sent to a project member for an attached evaluation (table EvaluationEmails).
    /// </summary>
    public static class ServicesEvaluationEmails
    {
        /// <summary>
        /// cdate and udate are renamed creation_date and update_date.
        /// </summary>
        const string Select = "select evaluation_in_resource_id, project_member_id, cdate as creation_date, udate as update_date from EvaluationEmails ";

        public static List<EntityEvaluationEmails> EvaluationGetEmailByEvaluationInResourceId(int evaluationInResourceId)
        {
            return Db.Query<EntityEvaluationEmails>(Select + "where evaluation_in_resource_id = @evaluationInResourceId order by project_member_id",
                new { evaluationInResourceId });
        }

        public static EntityEvaluationEmails EvaluationGetEmailByEvaluationInResourceIdAndProjectMemberId(int evaluationInResourceId, int projectMemberId)
        {
            return Db.First<EntityEvaluationEmails>(Select + "where evaluation_in_resource_id = @evaluationInResourceId and project_member_id = @projectMemberId",
                new { evaluationInResourceId, projectMemberId });
        }

        public static List<EntityEvaluationEmails> EvaluationGetEmailsByProjectMemberId(int projectMemberId)
        {
            return Db.Query<EntityEvaluationEmails>(Select + "where project_member_id = @projectMemberId order by evaluation_in_resource_id", new { projectMemberId });
        }

        public static int Create(EntityEvaluationEmails email)
        {
            // Returns 1 when a row was inserted and 0 when a conflicting row already existed, so
            // the result tells a first send from a repeat. Neither date is set by this insert.
            return Db.Execute("insert into EvaluationEmails (evaluation_in_resource_id, project_member_id) values (@EvaluationInResourceId, @ProjectMemberId) " +
                "on conflict do nothing", new { email.EvaluationInResourceId, email.ProjectMemberId });
        }

        /// <summary>
        /// Records that the e-mail was sent again (update date).
        /// </summary>
        public static int Update(EntityEvaluationEmails email)
        {
            // udate takes the database's now(). Returns 0 when the pair has no row, so Create has
            // to run first.
            return Db.Execute("update EvaluationEmails set udate = now() where evaluation_in_resource_id = @EvaluationInResourceId and project_member_id = @ProjectMemberId",
                new { email.EvaluationInResourceId, email.ProjectMemberId });
        }
    }
}
