/*
 * Lists a project's enabled members who belong to no organisation. It reuses the member select of
 * ServicesPMember.
 */
using System.Collections.Generic;
using Entities;

namespace Services
{
    /// <summary>
    /// Project members seen from their organisations.
    /// </summary>
    public static class ServiceProjectMemberOrganisation
    {
        /// <summary>
        /// disabled = 0 keeps only enabled members, and not exists drops anyone with a
        /// PMemberOrganisation row. Results are ordered by m.lname, then m.fname.
        /// </summary>
        public static List<EntityPMember> GetNotAssignedProjectMember(int projectId) =>
            Db.Query<EntityPMember>(ServicesPMember.PMSelect +
                " where pm.project_id = @projectId and pm.disabled = 0 and not exists (select 1 from PMemberOrganisation po where po.pm_id = pm.pm_id) order by m.lname, m.fname",
                new { projectId });
    }
}
