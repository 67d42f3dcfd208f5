/*
 * Keeps the families that group a project's extended property definitions, each with an order and
 * a translatable title and description. Lists are sorted by sort_order, with ties broken by title.
 * Create inserts the row and reads it back through Get, so the caller receives it as Select maps
 * it. Delete removes the family's translations before the row itself.
 */
using System.Collections.Generic;
using Entities;

namespace Services
{
    /// <summary>
    /// Families grouping the extended property definitions of a project (ExtPropDefFamily).
    /// </summary>
    public static class ServicesExtPropDefFamily
    {
        /// <summary>
        /// sort_order is aliased to a quoted "Order" because order is a reserved word in SQL; the
        /// quotes keep the alias and its case so it maps onto the Order property.
        /// </summary>
        const string Select = "select f.family_id as id, f.project_id, f.ext_id, f.title, f.description, f.sort_order as \"Order\" from ExtPropDefFamily f ";

        public static List<EntityExtPropDefFamily> GetAll(int projectId) =>
            Db.Query<EntityExtPropDefFamily>(Select + "where f.project_id = @projectId order by f.sort_order, f.title", new { projectId });

        public static EntityExtPropDefFamily Get(int id) => Db.First<EntityExtPropDefFamily>(Select + "where f.family_id = @id", new { id });

        public static EntityExtPropDefFamily Get(int projectId, string extId) =>
            Db.First<EntityExtPropDefFamily>(Select + "where f.project_id = @projectId and f.ext_id = @extId", new { projectId, extId });

        public static EntityExtPropDefFamily Create(string extId, string title, string description, int order, int projectId) =>
            Get(Db.Scalar<int>("insert into ExtPropDefFamily (ext_id, title, description, sort_order, project_id) values (@extId, @title, @description, @order, @projectId) " +
                "returning family_id", new { extId, title, description, order, projectId }));

        /// <summary>
        /// Returns the number of affected rows, 0 when no family has that id. project_id is not
        /// written, so a family cannot be moved to another project here.
        /// </summary>
        public static int Update(EntityExtPropDefFamily family) =>
            Db.Execute("update ExtPropDefFamily set ext_id = @ExtId, title = @Title, description = @Description, sort_order = @Order where family_id = @Id", family);

        public static bool Delete(int id)
        {
            Db.Execute("delete from ObjectLng where kind = 'ExtPropDefFamily' and object_id = @id", new { id });
            return Db.Execute("delete from ExtPropDefFamily where family_id = @id", new { id }) > 0;
        }

        public static int AddTitleTranslation(string lng, string value, int id) => LngStore.Set("ExtPropDefFamily", "title", lng, value, id);

        public static int AddDescriptionTranslation(string lng, string value, int id) => LngStore.Set("ExtPropDefFamily", "descr", lng, value, id);

        public static string GetTranslatedTitle(string lng, int id) => LngStore.Get("ExtPropDefFamily", "title", lng, id);

        public static string GetTranslatedDescription(string lng, int id) => LngStore.Get("ExtPropDefFamily", "descr", lng, id);
    }
}
