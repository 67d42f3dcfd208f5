using System.Collections.Generic;
using System.Linq;
using Entities;
using Services;

namespace Business
{
    /// <summary>
    /// Thin wrapper around ServiceThematicResource for the links between resources and thematics.
    /// </summary>
    public static class BusinessThematicResource
    {
        /// <summary>
        /// Lister les ressources liées à une thematique
        /// </summary>
        /// <param name="thematicId"></param>
        /// <returns></returns>
        public static IEnumerable<EntityIdea> GetAllByThematic(int thematicId)
        {
            // The service name indicates sub-thematic resources are also returned.
            return ServiceThematicResource.GetAllResourceByThematicSubThematic(thematicId);
        }

        /// <summary>
        /// Sauvegarde
        /// </summary>
        /// <param name="entityThematicResource"></param>
        /// <returns></returns>
        public static int Save(EntityThematicResource entityThematicResource)
        {
            return ServiceThematicResource.Save(entityThematicResource);
        }

        /// <summary>
        /// Lister les thematics liées à une resource
        /// </summary>
        /// <param name="resourceId"></param>
        /// <returns></returns>
        public static IEnumerable<EntityIdea> ResourceThematicUsedByResource(int resourceId)
        {
            // A resource can be linked to the same thematic more than once, so thematics are
            // de-duplicated with the comparer before their resources are loaded.
            return ServiceThematicResource.GetAllByResourceId(resourceId).Select(thematic => BusinessThematic.Get(thematic.ThematicId)).Distinct(new EntityThematicEqualityComparer()).Select(item => Services.ServicesIdea.Get(item.ResourceId));
        }

        public static EntityThematicResource GetByThematicAndResource(int resourceId, int thematicId)
        {
            // Returns null when the resource has no link to this thematic.
            return ServiceThematicResource.GetAllByResourceId(resourceId).FirstOrDefault(x => x.ThematicId == thematicId);
        }

        /// <summary>
        /// supprimer une resource d'une thematique
        /// </summary>
        /// <param name="ideaId"></param>
        /// <param name="thematicId"></param>
        /// <param name="themeId"></param>
        /// <returns></returns>
        public static bool DeleteResourceFromThematic(int ideaId, int thematicId, int themeId)
        {
            // The theme id is passed along so the service can target the link belonging to that
            // theme.
            return ServiceThematicResource.DeleteResourceFromThematic(ideaId, thematicId, themeId);
        }

        /// <summary>
        /// Lister les ressources liées à une thematique
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static IEnumerable<EntityIdea> GetAllByThematicHighlighted(int id)
        {
            return ServiceThematicResource.GetAllResourceByThematicHighlighted(id);
        }
    }
}
