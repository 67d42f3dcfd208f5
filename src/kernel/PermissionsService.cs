using System.Collections.Generic;
using System.Linq;
using Entities;
using Services;

namespace kernel
{
    /// <summary>
    /// Reads the permissions (object, action) granted to project members (PMPermission).
    /// </summary>
    public static class PermissionsService
    {
        public static List<EntityProjectMemberPermission> GetAllPermissionsByProjectMemberId(int projectMemberId, int projectId)
        {
            return Db.Query<EntityProjectMemberPermission>("select object as object_permission, action as action_permission, allowed as value from PMPermission "
                + "where pm_id = @projectMemberId and project_id = @projectId order by object, action", new { projectMemberId, projectId });
        }

        /// <summary>Whether the member is granted any action on one of the objects of a comma-separated list.</summary>
        public static bool HasPermissionInListObjects(int projectMemberId, string objects)
        {
            var list = (objects ?? string.Empty).Split(',').Select(x => x.Trim()).Where(x => x.Length > 0).ToArray();
            return Db.Scalar<bool>("select exists (select 1 from PMPermission where pm_id = @projectMemberId and allowed <> 0 and object = any(@list))",
                new { projectMemberId, list });
        }
    }
}
