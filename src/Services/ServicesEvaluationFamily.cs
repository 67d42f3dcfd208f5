/*
 * CRUD for evaluation families in EvaluationFamily, each with a sort order. The sort_order column
 * is read back under the quoted alias "order", because order is an SQL keyword, and GetAll sorts
 * by sort_order and then by title. Delete detaches the family's evaluations before removing the
 * family.
 */
using System.Collections.Generic;
using Entities;

namespace Services
{
    /// <summary>
    /// Families of evaluations (table EvaluationFamily).
    /// </summary>
    public static class ServicesEvaluationFamily
    {
        const string Select = "select id, ext_id as external_id, title, description, sort_order as \"order\" from EvaluationFamily ";

        public static List<EntityEvaluationFamily> GetAll()
        {
            return Db.Query<EntityEvaluationFamily>(Select + "order by sort_order, title");
        }

        public static EntityEvaluationFamily Get(int id)
        {
            return Db.First<EntityEvaluationFamily>(Select + "where id = @id", new { id });
        }

        public static EntityEvaluationFamily Get(string extId)
        {
            return Db.First<EntityEvaluationFamily>(Select + "where ext_id = @extId", new { extId });
        }

        public static EntityEvaluationFamily Create(EntityEvaluationFamily family)
        {
            // family.Order is written to sort_order; Create then reads the row back through Get.
            int id = Db.Scalar<int>("insert into EvaluationFamily (ext_id, title, description, sort_order) values (@ExternalId, @Title, @Description, @Order) returning id",
                new { family.ExternalId, family.Title, family.Description, family.Order });
            return Get(id);
        }

        public static int Update(EntityEvaluationFamily family)
        {
            return Db.Execute("update EvaluationFamily set ext_id = @ExternalId, title = @Title, description = @Description, sort_order = @Order where id = @Id",
                new { family.ExternalId, family.Title, family.Description, family.Order, family.Id });
        }

        /// <summary>
        /// Deletes the family; its evaluations are kept without a family.
        /// </summary>
        public static bool Delete(int id)
        {
            // Clearing family_id first leaves no Evaluation pointing at the deleted id.
            Db.Execute("update Evaluation set family_id = null where family_id = @id", new { id });
            // True only when the family existed; the update of the evaluations runs either way.
            return Db.Execute("delete from EvaluationFamily where id = @id", new { id }) > 0;
        }
    }
}
