/*
 * CRUD for evaluations in the Evaluation table, each optionally linked to a family through
 * family_id. Select renames ext_id to external_id. Create inserts the entity's fields and reads
 * the row back through Get, so the caller gets the new id.
 */
using System.Collections.Generic;
using Entities;

namespace Services
{
    /// <summary>
    /// Evaluations (questionnaires, table Evaluation).
    /// </summary>
    public static class ServicesEvaluation
    {
        const string Select = "select id, ext_id as external_id, title, description, family_id from Evaluation ";

        public static List<EntityEvaluation> GetAll()
        {
            // Returns every evaluation, with no project filter, ordered by title.
            return Db.Query<EntityEvaluation>(Select + "order by title");
        }

        public static EntityEvaluation Get(int id)
        {
            return Db.First<EntityEvaluation>(Select + "where id = @id", new { id });
        }

        public static EntityEvaluation Get(string extId)
        {
            return Db.First<EntityEvaluation>(Select + "where ext_id = @extId", new { extId });
        }

        public static EntityEvaluation Create(EntityEvaluation evaluation)
        {
            int id = Db.Scalar<int>("insert into Evaluation (ext_id, title, description, family_id) values (@ExternalId, @Title, @Description, @FamilyId) returning id",
                new { evaluation.ExternalId, evaluation.Title, evaluation.Description, evaluation.FamilyId });
            return Get(id);
        }

        public static int Update(EntityEvaluation evaluation)
        {
            return Db.Execute("update Evaluation set ext_id = @ExternalId, title = @Title, description = @Description, family_id = @FamilyId where id = @Id",
                new { evaluation.ExternalId, evaluation.Title, evaluation.Description, evaluation.FamilyId, evaluation.Id });
        }

        public static bool Delete(int id)
        {
            // Only the Evaluation row is deleted. Returns true when a row was removed.
            return Db.Execute("delete from Evaluation where id = @id", new { id }) > 0;
        }
    }
}
