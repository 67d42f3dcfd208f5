/*
 * Provides business-layer operations for linking project members to organisations: adding or
 * removing a member with a role, listing members by role, and listing a member's organisations.
 * Most methods pass their arguments straight through to ServicesOrganisation or ServicesPMember.
 * UpdateMemberManagers walks every enabled organisation of a project and reads its
 * ADMIN_ORGANISATION extended property as an id. It then registers that id as manager of each
 * enabled member whose role is 0.
 */
using System.Collections.Generic;
using System.Linq;

using Entities;
using Services;
using kernel.Enums;
using Newtonsoft.Json;
using kernel;

namespace Business
{
    public static class BusinessProjectMemberOrganisation
    {

        public static void UpdateMemberManagers(string source, int projectId)
        {
            // Both flags passed to GetAllOrganisations are false, so filtering by project and
            // disabled state happens in memory here.
            var organizations = ServicesOrganisation.GetAllOrganisations(false, false).Where(x => !x.IsDisabled && x.ProjectId == projectId);
            foreach (var org in organizations)
            {
                IEnumerable<EntityPMember> members = ServicesOrganisation.GetMemberFromRole(org.OrganizationId, 1, projectId, (OrganizationMemberRole)0, null).Where(x => !x.IsDisabled);
                int admin;
                // TryParse leaves admin at 0 when the property is missing or not numeric, for
                // example "abc" gives 0, so the check below skips such organisations.
                int.TryParse(ServicesOrganisation.GetExtProp("ADMIN_ORGANISATION", org.OrganizationId), out admin);
                if (admin != 0)
                {
                    foreach (var member in members)
                    {
                        ServicesPMemberManager.Create(admin, member.PMemberId);
                    }
                }
            }
        }       

        public static void UpdateProjectManagerMemberInOrganisation(int projectMemberId, int organisationId)
        {
            int admin;
            int.TryParse(ServicesOrganisation.GetExtProp("ADMIN_ORGANISATION", organisationId), out admin);
        }

        public static bool AssignProjectMemberForBatch(EntityPMember projectMember, int organisationId)
        {
            // The member is added with role value 0, the same role that UpdateMemberManagers
            // queries.
            ServicesPMember.AddOrganisation(organisationId, 0, projectMember.PMemberId);            
            UpdateProjectManagerMemberInOrganisation(projectMember.PMemberId, organisationId);
            // Returns true in every case; nothing from the service call is checked.
            return true;
        }

        public static List<EntityPMember> GetMemberFromRole(int organisationId, int projectId, OrganizationMemberRole? role=null, bool? returnDisabled = null)
        {
            // Passes the same constant 1 as UpdateMemberManagers; role and returnDisabled default
            // to null.
            return ServicesOrganisation.GetMemberFromRole(organisationId, 1, projectId, role, returnDisabled);
        }

        public static void RemoveOrganization(int organizationId, int projectMemberId)
        {
            ServicesPMember.RemoveOrganisation(organizationId, projectMemberId);
        }

        public static void AddOrganization(int organizationId, OrganizationMemberRole role, int projectMemberId)
        {
            ServicesPMember.AddOrganisation(organizationId, (int)role, projectMemberId);
        }

        
        public static List<EntityOrganization> GetOrganizations(int projectMemberId, string culture)
        {
            var mo = ServicesPMember.GetOrganisations(projectMemberId, culture);
            return mo;
        }
    }
    

}
