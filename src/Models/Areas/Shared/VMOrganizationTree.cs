/*
 * An organization tree for one project, with a change handler, an extra class, a select text and
 * the chosen organizations.
 */
using System.Collections.Generic;
using Entities;

namespace Models.Areas.Shared
{
    public class VMOrganizationTree
    {
        /// <summary>
        /// The organizations the tree is built from.
        /// </summary>
        public List<EntityOrganization> Organizations { get; set; }
        public int ProjectId { get; set; }
        public string OnChange { get; set; }
        public string AdditionalClass { get; set; }
        public string SelectText { get; set; }
        /// <summary>Ids of the chosen organizations, comma separated.</summary>
        public string SelectedOrganizations { get; set; }
    }
}
