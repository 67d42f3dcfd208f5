/*
 * A titled group of project-member permissions, with a flag that marks the whole group read-only.
 */
using System.Collections.Generic;
using Entities;

namespace Models.Areas.BackOffice
{
    public class VMPermissionsGroup
    {
        public string Title { get; set; }
        public bool ReadOnly { get; set; }
        public List<EntityProjectMemberPermission> Permissions { get; set; }
    }
}
