/*
 * Passes saving and reading of resource referents through to ServicesResourceReferents, and adds
 * one membership check built on the per-resource list.
 */
using System.Collections.Generic;
using System.Linq;
using Entities;
using Services;

namespace Business
{
    public static class BusinessResourceReferents
    {
        public static void SaveList(List<string> referents, int ideaId)
        {
            ServicesResourceReferents.SaveList(referents, ideaId);
        }

        public static IEnumerable<EntityResourceReferents> GetAll()
        {
            return ServicesResourceReferents.GetAll();
        }

        public static List<EntityResourceReferents> GetAllReferentsByResourceId(int resourceId)
        {
            return ServicesResourceReferents.GetAllByResourceId(resourceId);
        }

        /// <summary>
        /// True when any referent row of the resource carries this member id; a resource with no
        /// referents gives false.
        /// </summary>
        public static bool IsReferentResource(int resourceId, int projectMemberId)
        {
            return GetAllReferentsByResourceId(resourceId).Any(x => x.ProjectMemberId == projectMemberId);
        }

        /// <summary>
        /// The trash flag and the key and value filter are passed through unchanged.
        /// </summary>
        public static List<EntityResourceReferents> GetAllResourcesByReferentId(int projectMemberId, bool excludeTrash, string key, string value)
        {
            return ServicesResourceReferents.GetAllResourcesByReferentId(projectMemberId, excludeTrash, key,value);
        }

    }
}
