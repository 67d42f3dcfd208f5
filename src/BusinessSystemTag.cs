using Entities;
using kernel;
using kernel.Enums;
using Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Business
{
    /// <summary>
    /// Static helpers for system tags: guarded deletion and filtering by type.
    /// </summary>
    public static class BusinessSystemTag
    {
        #region Functions

        /// <summary>
        /// Delete a Tag if allowed
        /// </summary>
        /// <param name="projectId">Project Id of the tag</param>
        /// <param name="systemTagId">System Tag Id to be delete</param>
        /// <returns>True if managed to delete False if not</returns>
        public static bool Delete(int projectId, int systemTagId)
        {
            try
            {
                // Non-positive ids return false without touching storage.
                if (systemTagId > 0)
                {
                    Tag tag = new Tag(systemTagId);

                    // Only tags of the given project that are not marked undeletable are dropped.
                    if (tag.ProjectId == projectId && !tag.Undeletable)
                    {
                        tag.Drop();
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                BusinessElmah.Log(ex);
            }
            return false;
        }

        /// <summary>
        /// Get tag list
        /// </summary>
        /// <param name="projectId">Project Id</param>
        /// <param name="type">Tag Type</param>
        /// <param name="lng">Language</param>
        /// <returns>List of Matching Tags</returns>
        public static List<EntitySysTag> GetAll(int projectId, List<SystemTagType> type, string lng)
        {
            // A null type list throws; an empty one returns no tags.
            return ServicesProject.GetSystemTags(projectId, lng).Where(x => type.Contains(x.Type)).ToList();
        }

        #endregion
    }
}
