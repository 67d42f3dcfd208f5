/*
 * Stores thematics, each tied to a theme tag by theme_id and to a resource (an Idea) through an
 * IdeaExtProp whose value is the thematic id as text. Reads left join that property under the
 * given key, so a thematic without a resource comes back with resource_id 0. Save writes only the
 * thematic's own columns and leaves the resource link as it is. Delete removes the links, the
 * property rows and the thematic.
 */
using System.Collections.Generic;
using Entities;

namespace Services
{
    /// <summary>
    /// Thematics: the personalised page of a resource, linked to it by the resource's extended property named by extPropKey.
    /// </summary>
    public static class ServicesThematic
    {
        /// <summary>
        /// extPropKey is a parameter of the join, so every query built on Select has to pass it.
        /// </summary>
        const string Select =
            "select t.thematic_id, t.theme_id, coalesce(i.idea_id, 0) as resource_id, i.title as resource_title, t.template, t.color, t.community, t.community_name, " +
            "t.enable_news, t.path_video, t.publish, t.publish_start_date, t.publish_end_date from Thematic t " +
            "left join IdeaExtProp e on e.ep_key = @extPropKey and e.ep_value = t.thematic_id::text left join Idea i on i.idea_id = e.idea_id";

        /// <summary>
        /// When several resources carry the thematic's id, the row with the lowest idea_id is
        /// returned.
        /// </summary>
        public static EntityThematic Get(int thematicId, string extPropKey) =>
            Db.First<EntityThematic>(Select + " where t.thematic_id = @thematicId order by i.idea_id", new { thematicId, extPropKey });

        /// <summary>
        /// Always looks up the link under the key 'Thematic_Id'. When one tag has several
        /// thematics, the lowest thematic_id is returned.
        /// </summary>
        public static EntityThematic GetByTagId(int tagId) =>
            Db.First<EntityThematic>(Select + " where t.theme_id = @tagId order by t.thematic_id", new { tagId, extPropKey = "Thematic_Id" });

        /// <summary>
        /// The project comes from the linked resource, so thematics without a resource under this
        /// key are left out.
        /// </summary>
        public static List<EntityThematic> GetAllByProject(int projectId, string extPropKey) =>
            Db.Query<EntityThematic>(Select + " where i.project_id = @projectId order by i.title", new { projectId, extPropKey });

        /// <summary>Creates the thematic (ThematicId 0) or updates it; returns its id.</summary>
        public static int Save(EntityThematic thematic)
        {
            // One parameter object serves both the update and the insert.
            var param = new
            {
                thematic.ThematicId,
                thematic.ThemeId,
                thematic.Template,
                thematic.Color,
                thematic.Community,
                thematic.CommunityName,
                thematic.EnableNews,
                thematic.PathVideo,
                thematic.Publish,
                thematic.PublishStartDate,
                thematic.PublishEndDate
            };
            // An update that matches no row, for example id 12 after that thematic was deleted,
            // falls through to an insert and returns the new id.
            if (thematic.ThematicId > 0 && Db.Execute("update Thematic set theme_id = @ThemeId, template = @Template, color = @Color, community = @Community, " +
                "community_name = @CommunityName, enable_news = @EnableNews, path_video = @PathVideo, publish = @Publish, publish_start_date = @PublishStartDate, " +
                "publish_end_date = @PublishEndDate where thematic_id = @ThematicId", param) > 0)
                return thematic.ThematicId;
            return Db.Scalar<int>("insert into Thematic (theme_id, template, color, community, community_name, enable_news, path_video, publish, publish_start_date, " +
                "publish_end_date) values (@ThemeId, @Template, @Color, @Community, @CommunityName, @EnableNews, @PathVideo, @Publish, @PublishStartDate, @PublishEndDate) " +
                "returning thematic_id", param);
        }

        /// <summary>Deletes the thematic, its resource links and the resources' link property.</summary>
        public static bool Delete(int thematicId, string extPropKey)
        {
            // Resource links and property rows go first, then the thematic. Only the last delete
            // decides the result.
            Db.Execute("delete from ThematicResource where thematic_id = @thematicId", new { thematicId });
            Db.Execute("delete from IdeaExtProp where ep_key = @extPropKey and ep_value = @value", new { extPropKey, value = thematicId.ToString() });
            return Db.Execute("delete from Thematic where thematic_id = @thematicId", new { thematicId }) > 0;
        }
    }
}
