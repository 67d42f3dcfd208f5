/*
 * Reads, creates, updates and deletes rows of SimplePage for a project. Save and the Get overloads
 * return EntitySimplePage. Per-page key/value properties go through ExtPropStore under the Store
 * name, and Delete clears the SimplePageExtProp rows itself before removing the page.
 */
using System.Collections.Generic;
using Entities;

namespace Services
{
    /// <summary>
    /// Simple pages of a project (code, title, layout, visibility) with their extended properties.
    /// </summary>
    public static class ServiceSimplePage
    {
        /// <summary>
        /// Store name handed to every ExtPropStore call of this class.
        /// </summary>
        const string Store = "SimplePageExtProp:simple_page_id";

        /// <summary>
        /// simple_page_id is aliased to id so it maps onto EntitySimplePage.Id.
        /// </summary>
        const string Select = "select simple_page_id as id, project_id, code, title, description, layout, connected_mode, guest_mode from SimplePage";

        public static List<EntitySimplePage> GetAll(int projectId) =>
            Db.Query<EntitySimplePage>(Select + " where project_id = @projectId order by title", new { projectId });

        public static EntitySimplePage Get(int id) => Db.First<EntitySimplePage>(Select + " where simple_page_id = @id", new { id });

        /// <summary>
        /// Codes are looked up within one project, so two projects can share a code. Returns null
        /// when the code is absent.
        /// </summary>
        public static EntitySimplePage Get(string code, int projectId) =>
            Db.First<EntitySimplePage>(Select + " where project_id = @projectId and code = @code", new { code, projectId });

        /// <summary>Creates the page (no id) or updates it; returns it as stored.</summary>
        public static EntitySimplePage Save(EntitySimplePage simplePage)
        {
            var param = new
            {
                simplePage.Id,
                simplePage.ProjectId,
                simplePage.Code,
                simplePage.Title,
                simplePage.Description,
                simplePage.Layout,
                simplePage.ConnectedMode,
                simplePage.GuestMode
            };
            // A null or non-positive Id inserts; for example, Id = 0 creates a page under
            // ProjectId. A positive Id updates, and the update never changes project_id.
            var id = simplePage.Id.GetValueOrDefault() > 0
                ? Db.Scalar<int>("update SimplePage set code = @Code, title = @Title, description = @Description, layout = @Layout, connected_mode = @ConnectedMode, " +
                    "guest_mode = @GuestMode where simple_page_id = @Id returning simple_page_id", param)
                : Db.Scalar<int>("insert into SimplePage (project_id, code, title, description, layout, connected_mode, guest_mode) values (@ProjectId, @Code, @Title, " +
                    "@Description, @Layout, @ConnectedMode, @GuestMode) returning simple_page_id", param);
            // Re-reads the row so the caller gets the stored values.
            return Get(id);
        }

        public static bool Delete(int id)
        {
            // Properties go first so none are left keyed to a removed page.
            Db.Execute("delete from SimplePageExtProp where simple_page_id = @id", new { id });
            // True only when a page row was actually deleted.
            return Db.Execute("delete from SimplePage where simple_page_id = @id", new { id }) > 0;
        }

        public static string GetExtProp(int id, string key) => ExtPropStore.Get(Store, key, id);

        public static void SetExtProp(string key, string value, int id) => ExtPropStore.Set(Store, key, value, id);

        public static void DropExtProp(string key, int id) => ExtPropStore.Drop(Store, key, id);
    }
}
