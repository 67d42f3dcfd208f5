/*
 * Links resources (Idea rows) to thematics in ThematicResource and reads a thematic's published
 * resources. Those resources are linked directly or, in one query, tagged with a theme anywhere
 * below the thematic's own theme. Unlinking can also drop one theme from the resource's
 * IdeaCategory rows.
 */
using System.Collections.Generic;
using Entities;

namespace Services
{
    /// <summary>
    /// Resources shown on thematics (table ThematicResource), optionally under a theme of the thematic.
    /// </summary>
    public static class ServiceThematicResource
    {
        /// <summary>
        /// on conflict do nothing makes a repeated link return 0 instead of failing when the insert
        /// hits a unique constraint. A new link returns 1.
        /// </summary>
        public static int Save(EntityThematicResource thematicResource) =>
            Db.Execute("insert into ThematicResource (thematic_id, idea_id) values (@ThematicId, @ResourceId) on conflict do nothing",
                new { thematicResource.ThematicId, thematicResource.ResourceId });

        /// <summary>
        /// idea_id is aliased to resource_id so it maps onto ResourceId.
        /// </summary>
        public static List<EntityThematicResource> GetAllByResourceId(int resourceId) =>
            Db.Query<EntityThematicResource>("select thematic_id, idea_id as resource_id from ThematicResource where idea_id = @resourceId order by thematic_id",
                new { resourceId });

        /// <summary>Removes the resource from the thematic and, when a theme is given, from that theme of the resource.</summary>
        public static bool DeleteResourceFromThematic(int ideaId, int thematicId, int themeId)
        {
            // The return value reflects only this delete; the theme removal below does not affect
            // it.
            var deleted = Db.Execute("delete from ThematicResource where idea_id = @ideaId and thematic_id = @thematicId", new { ideaId, thematicId }) > 0;
            // themeId 0 or negative leaves the resource's categories untouched.
            if (themeId > 0)
                Db.Execute("delete from IdeaCategory where idea_id = @ideaId and tag_id = @themeId", new { ideaId, themeId });
            return deleted;
        }

        /// <summary>Published resources of the thematic and of the themes under the thematic's theme.</summary>
        public static List<EntityIdea> GetAllResourceByThematicSubThematic(int thematicId) =>
            Db.Query<EntityIdea>(ServicesProject.IdeaSelect + " where i.published <> 0 and (exists (select 1 from ThematicResource r where r.idea_id = i.idea_id " +
                "and r.thematic_id = @thematicId) or exists (select 1 from IdeaCategory c where c.idea_id = i.idea_id and c.tag_id in (with recursive tree as " +
                "(select t.tag_id from Tag t where t.parent_tag_id = (select theme_id from Thematic where thematic_id = @thematicId) " +
                "union select t.tag_id from Tag t join tree on t.parent_tag_id = tree.tag_id) select tag_id from tree))) order by i.title", new { thematicId });

        /// <summary>
        /// Only published, highlighted resources linked directly to the thematic are listed, newest
        /// cdate first. Themes are not consulted here.
        /// </summary>
        public static List<EntityIdea> GetAllResourceByThematicHighlighted(int thematicId) =>
            Db.Query<EntityIdea>(ServicesProject.IdeaSelect + " where i.published <> 0 and i.highlighted <> 0 and exists (select 1 from ThematicResource r " +
                "where r.idea_id = i.idea_id and r.thematic_id = @thematicId) order by i.cdate desc", new { thematicId });
    }
}
