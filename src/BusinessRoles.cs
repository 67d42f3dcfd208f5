using Entities;
using System.Linq;
using kernel.Enums;
using Services;

namespace Business
{
    /// <summary>
    /// Contains methods to know if someone has the correct rights on something
    /// </summary>
    public static class BusinessRoles
    {
        /// <summary>
        /// Returns true if the current projectMemberId has the rights to see a a project member
        /// </summary>
        /// <param name="targetProjectMemberId"></param>
        /// <returns></returns>
        public static bool HasRightOnProjectMember(int targetProjectMemberId)
        {
            // Roles are checked in this order and the first role held decides; a manager who is
            // also admin gets only the manager check.
            if (BusinessProjectMember.HasRole(BusinessCommon.CurrentPMember.PMemberId, ProjectMemberRole.Manager))
                return ServicesPMemberManager.IsPMemberManager(BusinessCommon.CurrentPMember.PMemberId, targetProjectMemberId);

            if (BusinessProjectMember.HasRole(BusinessCommon.CurrentPMember.PMemberId, ProjectMemberRole.Supervisor))
                return ServicesOrganisation.GetCollaboratorForOrganizationInChargeOf(BusinessCommon.CurrentPMember.PMemberId).Any(x => x == targetProjectMemberId);

            if (BusinessProjectMember.HasRole(BusinessCommon.CurrentPMember.PMemberId, ProjectMemberRole.Sponsor))
                return ServicesOrganisation.GetCollaboratorForSupervisor(BusinessCommon.CurrentPMember.PMemberId).Any(x => x == targetProjectMemberId);
            
            // Light admins and admins see every member.
            if (BusinessProjectMember.HasRole(BusinessCommon.CurrentPMember.PMemberId, ProjectMemberRole.LightAdmin))
                return true;

            if (BusinessProjectMember.HasRole(BusinessCommon.CurrentPMember.PMemberId, ProjectMemberRole.Admin))
                return true;

            // Members without any of these roles see no one.
            return false;
        }
    }
}
