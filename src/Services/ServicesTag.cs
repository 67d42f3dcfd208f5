/*
 * Data access for a project's tags: lookups by id, external id, label, community or parent,
 * creation, updates of plain tags and of themes, deletion together with their links, translations
 * through LngStore, and an illustration and colour inherited along the parent chain. Select
 * derives is_system from the type and maps parent_tag_id to ParentCategoryId. It also fills
 * TranslatedLabel with the raw label, which GetByExtId replaces when a culture is given.
 * GetIllustration and GetColor call Get once per ancestor they climb.
 */
using System.Collections.Generic;
using System.IO;
using Entities;

namespace Services
{
    /// <summary>
    /// Data access of tags: keywords (type 0), categories or themes (type 1) and system tags or modalities (type 2 and up, SystemTagType).
    /// </summary>
    public static class ServicesTag
    {
        /// <summary>
        /// undeletable and display_on_home_page are compared with 0 to read them as booleans, and
        /// any type of 2 or more counts as system.
        /// </summary>
        const string Select =
            "select t.tag_id, t.project_id, t.parent_tag_id as parent_category_id, t.label, t.label as translated_label, t.type, t.ext_id, " +
            "t.undeletable <> 0 as undeletable, t.type >= 2 as is_system, t.illustration, t.color as db_color, " +
            "t.display_on_home_page <> 0 as display_on_home_page, t.community_id, t.description from Tag t";

        public static EntityTag Get(int tagId) => Db.First<EntityTag>(Select + " where t.tag_id = @tagId", new { tagId });

        public static EntityTag GetByExtId(int projectId, string extId, string culture = "")
        {
            // When several tags share an ext_id in the project, the lowest tag_id is returned.
            var tag = Db.First<EntityTag>(Select + " where t.project_id = @projectId and t.ext_id = @extId order by t.tag_id", new { projectId, extId });
            if (tag != null && !string.IsNullOrEmpty(culture))
                tag.TranslatedLabel = GetTranslatedLabel(tag.TagId, culture) ?? tag.Label;
            return tag;
        }

        public static EntityTag GetByLabel(string label, int projectId) =>
            Db.First<EntityTag>(Select + " where t.project_id = @projectId and lower(t.label) = lower(@label) order by t.tag_id", new { projectId, label });

        public static EntityTag GetTagByCommunityId(int projectId, int communityId) =>
            Db.First<EntityTag>(Select + " where t.project_id = @projectId and t.community_id = @communityId", new { projectId, communityId });

        public static List<EntityTag> GetChildrens(int themeId) =>
            Db.Query<EntityTag>(Select + " where t.parent_tag_id = @themeId order by t.label", new { themeId });

        /// <summary>
        /// Only types 0 and 2 can be created here; UpdateTheme is the method that writes type 1.
        /// </summary>
        public static int? Create(string label, bool isSystem, int projectId) =>
            Db.Scalar<int?>("insert into Tag (project_id, label, type) values (@projectId, @label, @type) returning tag_id",
                new { projectId, label, type = isSystem ? 2 : 0 });

        /// <summary>Updates the tag; a tag without project (0) stays in its own.</summary>
        public static void Save(EntityTag tag) =>
            Db.Execute("update Tag set label = @Label, ext_id = @ExtId, parent_tag_id = @parent, undeletable = @undeletable, type = @type, description = @Description, " +
                "project_id = coalesce(nullif(@ProjectId, 0), project_id) " +
                "where tag_id = @TagId",
                new
                {
                    tag.Label,
                    tag.ExtId,
                    parent = tag.ParentCategoryId > 0 ? tag.ParentCategoryId : (int?)null,
                    undeletable = tag.Undeletable ? 1 : 0,
                    type = (int)tag.Type,
                    tag.ProjectId,
                    tag.Description,
                    tag.TagId
                });

        /// <summary>
        /// Forces type 1 and stores a ParentCategoryId of 0 or less as null. DisplayOnHomePage and
        /// CommunityEnabled count only when exactly true, so a null value stores 0 or false.
        /// </summary>
        public static void UpdateTheme(EntityTag theme) =>
            Db.Execute("update Tag set label = @Label, ext_id = @ExtId, parent_tag_id = @parent, type = 1, illustration = @Illustration, color = @DBColor, " +
                "display_on_home_page = @home, description = @Description, sort_cat = @SortCat, video = @Video, video_type = @VideoType, " +
                "community_enabled = @CommunityEnabled, community_id = @CommunityId, resource_id = @ResourceId where tag_id = @TagId",
                new
                {
                    theme.Label,
                    theme.ExtId,
                    parent = theme.ParentCategoryId > 0 ? theme.ParentCategoryId : (int?)null,
                    theme.Illustration,
                    theme.DBColor,
                    home = theme.DisplayOnHomePage == true ? 1 : 0,
                    theme.Description,
                    theme.SortCat,
                    theme.Video,
                    theme.VideoType,
                    CommunityEnabled = theme.CommunityEnabled == true,
                    theme.CommunityId,
                    theme.ResourceId,
                    theme.TagId
                });

        /// <summary>Deletes the tag and its links to ideas; undeletable tags stay.</summary>
        public static bool Drop(int tagId)
        {
            // A missing tag and an undeletable one both count 0, and the method returns false
            // without changing anything.
            if (Db.Scalar<int>("select count(*)::int from Tag where tag_id = @tagId and undeletable = 0", new { tagId }) == 0)
                return false;
            // Links in IdeaTag, IdeaCategory and MessageTag are removed before the tag, so none of
            // them keeps pointing at it.
            Db.Execute("delete from IdeaTag where tag_id = @tagId; delete from IdeaCategory where tag_id = @tagId; delete from MessageTag where tag_id = @tagId", new { tagId });
            // Rows of kind 'Tag' in ObjectLng for this tag go as well.
            Db.Execute("delete from ObjectLng where kind = 'Tag' and object_id = @tagId", new { tagId });
            // Children are detached rather than deleted, so they end up without a parent.
            Db.Execute("update Tag set parent_tag_id = null where parent_tag_id = @tagId", new { tagId });
            return Db.Execute("delete from Tag where tag_id = @tagId", new { tagId }) > 0;
        }

        /// <summary>
        /// The field name passed to LngStore, 'label' or 'descr', keeps the two kinds of
        /// translation apart.
        /// </summary>
        public static int AddTranslation(string lng, string translation, int tagId) => LngStore.Set("Tag", "label", lng, translation, tagId);

        public static int AddDescrTranslation(string lng, string translation, int tagId) => LngStore.Set("Tag", "descr", lng, translation, tagId);

        public static string GetTranslatedLabel(int tagId, string lng) => LngStore.Get("Tag", "label", lng, tagId);

        public static string GetTranslatedDescr(int tagId, string lng) => LngStore.Get("Tag", "descr", lng, tagId);

        public static string SaveIllustration(string path, int tagId, int projectId)
        {
            // Only the file name is stored: 'img/a/logo.png' stores 'logo.png'. The update also
            // requires the tag to belong to projectId, but the name is returned either way.
            var name = Path.GetFileName(path);
            Db.Execute("update Tag set illustration = @name where tag_id = @tagId and project_id = @projectId", new { name, tagId, projectId });
            return name;
        }

        /// <summary>The tag's illustration under prefix/projectId/, or the nearest parent's; empty when none.</summary>
        public static string GetIllustration(string prefix, int projectId, EntityTag tag)
        {
            // Climbs the parents until one has a non-blank illustration. A tag without one, under
            // a theme holding 'x.png', gives prefix + projectId + '/x.png'. The climb stops at a
            // ParentCategoryId of 0 or less, or when Get returns null.
            for (var current = tag; current != null; current = current.ParentCategoryId > 0 ? Get(current.ParentCategoryId) : null)
            {
                if (!string.IsNullOrWhiteSpace(current.Illustration))
                    return prefix + projectId + "/" + current.Illustration;
            }
            return string.Empty;
        }

        /// <summary>The theme's own colour, or the nearest parent's; empty when none.</summary>
        public static string GetColor(EntityTag cat)
        {
            // Same climb as GetIllustration, returning the first non-blank DBColor.
            for (var current = cat; current != null; current = current.ParentCategoryId > 0 ? Get(current.ParentCategoryId) : null)
            {
                if (!string.IsNullOrWhiteSpace(current.DBColor))
                    return current.DBColor;
            }
            return string.Empty;
        }
    }
}
