/*
 * Builds a training report for the plain members of one organization in the current project.
 * LoadReportOrganization turns each member's assigned trainings with a non-blank, non-refused
 * status into report rows. It then keeps only modules found among SCORM resources that have an
 * idea id, ordered by module id.
 */
using Entities;
using kernel.Enums;
using Models.Areas.Presentation;
using Services;
using Socle.DistributedService;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Business
{
    public class BusinessOrganizationReport
    {
        public static IEnumerable<VMOrganizatonReport> LoadReportOrganization(int organizationId)
        {
            var listPMember = BusinessProjectMemberOrganisation.GetMemberFromRole(organizationId, BusinessCommon.CurrentProjectId, OrganizationMemberRole.Member);
            var resourceTrainingService = new ResourceTrainingService();
            var result = new List<VMOrganizatonReport>();
            var organization = BusinessOrganization.Get(organizationId);
            var allResourceScorm = BusinessScorm.GetAllResourceScorm().Where(x => x.IdeaId.HasValue).Select(x => x.IdeaId.Value);
            foreach (var pmember in listPMember)
            {
                result.AddRange(GetFinishedTrainingOfProjectMember(pmember.PMemberId, resourceTrainingService).Select(x => new VMOrganizatonReport
                { 
                    ProjectMemberId = pmember.PMemberId,
                    EndDate = x.TargetDate.ToString(),
                    FullName = pmember.FullName,
                    Module = x.Title,
                    ModuleId = x.IdeaId,
                    OrganizationId = organizationId,
                    OrganizationName = organization.Label,
                    Score = x.Score,
                    StartDate = x.StatusDate.ToString(),
                    Status = BusinessScorm.GetStatusText(x.Status, false),
                    TimeSpent = ServicesScorm.FormatTimeSpent(x.Elapsedtime.ToString())
                }));
            }

            // The filter and the ordering are deferred, so they run when the caller enumerates the
            // result.
            return result.Where(x => allResourceScorm.Contains(x.ModuleId)).OrderBy(x=>x.ModuleId);
        }

        /// <summary>
        /// Keeps assignments whose status is neither REFUSED nor blank, then reloads each one as a
        /// full assignment record by its id. An assignment without an id throws at Id.Value.
        /// </summary>
        private static List<EntityIdeaAsgn> GetFinishedTrainingOfProjectMember(int projectMemberId, ResourceTrainingService service)
        {
            return new List<EntityIdeaAsgn>(BusinessAssignedResource.GetAssignedResourceTraining(service, projectMemberId, null).Where(x=>x.Status != "REFUSED").ToList().Where(x => !string.IsNullOrWhiteSpace(x.Status)).Select(dto => ServicesPMember.GetIdeaAsgn(projectMemberId, dto.Id.Value)));
        }
    }
}
