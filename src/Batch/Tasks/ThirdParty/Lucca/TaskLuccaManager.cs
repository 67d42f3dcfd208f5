/*
 * Grants the ProjectAdmin role on the portal project to each Lucca user who holds the role named
 * "Manager". The portal project is the first project of portal kind with a non-blank domain. The
 * task asks the Lucca API for that role and its users, then maps each user to a portal member,
 * creating one when it is missing. A missing portal project or a missing role is logged as an
 * error and ends the run early.
 */
using Entities;
using kernel;
using kernel.Enums;
using Models.Areas.Shared;
using SeedworkInfrastructure.Lucca;
using SeedworkInfrastructure.Lucca.Object;
using System;
using System.Linq;

namespace Business.Batch.Tasks.ThirdParty.Lucca
{
	public static class TaskLuccaManager
	{
		public static BatchLog Execute(BatchLog log)
		{
			log.AddSubRepositoryLog("luccaUsers");

            //Retrieve the project configured as portal
            EntityProject PortalProject = BusinessProject.GetAll()
                .Where(x => !String.IsNullOrWhiteSpace(x.Domain) && x.Kind == ProjectKind.Portal)
                .FirstOrDefault();

            if (PortalProject == null)
            {
                log.Append("portal project not found", LogLevel.Error);
                return log;
            }

            LuccaApi luccaApi = new LuccaApi(CfgVar.LuccaUrl, CfgVar.LuccaApiKey);

            Role role = luccaApi.GetRoleByName("Manager");
            

            if(role != null)
            {
                foreach (LuccaUser collaborator in luccaApi.GetUsersByRoleId(role.Id))
                {
                    // An existing member is looked up first. Only when none matches is the user's
                    // full record fetched by id and handed on to be matched or created.
                    EntityPMember pMember = BusinessLucca.GetProjectMember(collaborator, PortalProject);

                    if (pMember == null)
                    {
                        pMember = BusinessLucca.GetOrCreateProjectMember(luccaApi.GetUserById(collaborator.Id), PortalProject);
                    }

                    // A user that could neither be matched nor created is skipped without any log
                    // entry.
                    if (pMember != null)
                    {
                        BusinessProjectMember.SetRoles(pMember.PMemberId, ProjectMemberRole.ProjectAdmin);
                        log.Append($"Manager role added to pmid {pMember.PMemberId}", LogLevel.Debug);
                    }
                }
            }
            else
            {
                log.Append("Cannot find manager role", LogLevel.Error);
            }

            return log;
        }

	}
}
