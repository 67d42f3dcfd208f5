/*
 * Reads and writes categories, which are rows of Tag with type 1, and each read also brings the
 * label's translation for a language from ObjectLng. Create inserts a row and reads it back
 * through Get. Drop first checks that the category may be deleted, then removes the rows that
 * refer to it, and only then removes the Tag row itself.
 */
using Entities;

namespace Services
{
    /// <summary>
    /// Categories (themes): rows of Tag with type 1, labels translated in ObjectLng.
    /// </summary>
    public static class ServicesCategory
    {
        const string Select =
            "select t.tag_id, t.tag_id as category_id, t.project_id, t.parent_tag_id as parent_category_id, t.label, t.type, t.ext_id, " +
            "t.undeletable <> 0 as undeletable, coalesce(nullif(tt.value, ''), t.label) as translated_label, t.illustration, t.color as db_color, " +
            "t.display_on_home_page <> 0 as display_on_home_page, t.description, t.sort_cat, t.video, t.video_type, t.community_enabled, t.community_id, t.resource_id from Tag t " +
            "left join ObjectLng tt on tt.kind = 'Tag' and tt.field = 'label' and tt.object_id = t.tag_id and tt.lng = @lng ";

        /// <summary>
        /// Does not filter on type = 1, so any Tag row with this id is returned.
        /// </summary>
        public static EntityCategory Get(int tagId, string lng = "")
        {
            // A null language becomes an empty string, so the join only matches translations
            // stored with an empty lng.
            return Db.First<EntityCategory>(Select + "where t.tag_id = @tagId", new { tagId, lng = lng ?? string.Empty });
        }

        public static EntityCategory GetByExtId(int projectId, string externalId)
        {
            // Passes an empty lng only because Select needs the parameter; GetByExtId does not
            // look for a translation.
            return Db.First<EntityCategory>(Select + "where t.project_id = @projectId and t.type = 1 and t.ext_id = @externalId",
                new { projectId, externalId, lng = string.Empty });
        }

        public static EntityCategory Create(int projectId, string title)
        {
            // Only project, label and type are set; everything else comes back from Get as stored,
            // with translated_label equal to the title.
            int tagId = Db.Scalar<int>("insert into Tag (project_id, label, type) values (@projectId, @title, 1) returning tag_id", new { projectId, title });
            return Get(tagId);
        }

        /// <summary>
        /// Deletes a deletable category, its links to resources and the resources' extended property
        /// (extPropKey) that points to it.
        /// </summary>
        public static bool Drop(int categoryId, string extPropKey)
        {
            // Counts only rows with undeletable = 0, so an unknown id and an undeletable category
            // both return false before anything is deleted.
            if (Db.Scalar<int>("select count(*)::int from Tag where tag_id = @categoryId and undeletable = 0", new { categoryId }) == 0)
            {
                return false;
            }
            Db.Execute("delete from IdeaCategory where tag_id = @categoryId", new { categoryId });
            // Extended property values are text, so the id is matched as its string form; for
            // example, 42 matches "42".
            Db.Execute("delete from IdeaExtProp where ep_key = @extPropKey and ep_value = @value", new { extPropKey, value = categoryId.ToString() });
            Db.Execute("delete from ObjectLng where kind = 'Tag' and object_id = @categoryId", new { categoryId });
            // Child categories are detached and become top-level rather than being deleted.
            Db.Execute("update Tag set parent_tag_id = null where parent_tag_id = @categoryId", new { categoryId });
            // Returns true only when this final delete removed the Tag row.
            return Db.Execute("delete from Tag where tag_id = @categoryId", new { categoryId }) > 0;
        }
    }
}
