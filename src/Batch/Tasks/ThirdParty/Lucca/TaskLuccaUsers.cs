/*
 * Imports every user returned by the Lucca API as a member of the portal project, then links each
 * one to the organization of its Lucca department and to its Lucca manager. Organizations are
 * looked up under the LUCCA_ keys that TaskLuccaOrganization writes, so a user whose department
 * has no match is left unassigned. Each user is handled in its own try block, so a failure is
 * logged and the loop moves on to the next user.
 */
using Business;
using SeedworkInfrastructure.Lucca.Object;
using System;
using System.Linq;
using Entities;
using kernel.Enums;
using SeedworkInfrastructure.Lucca;
using kernel;
using Models.Areas.BackOffice.EditorFor;
using Models.Areas.Shared;

namespace Business.Batch.Tasks.ThirdParty.Lucca
{
	public static class TaskLuccaUsers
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

            foreach (LuccaUser collaborator in luccaApi.GetUsers())
            {
                try
                {
                    SaveLuccaUser(collaborator, PortalProject, luccaApi, log);
                }
                catch (Exception ex)
                {
                    log.Catch(ex, "Erro whilte creating lucca user");
                }
            }

            return log;
        }

        private static void SaveLuccaUser(LuccaUser collaborator, EntityProject project, LuccaApi luccaApi, BatchLog log)
        {
            // Matches the collaborator to an existing member or creates one. A null result means
            // neither worked, and the user is only logged as an error.
            EntityPMember projectMember = BusinessLucca.GetOrCreateProjectMember(collaborator, project);

            if (projectMember != null)
            {
                log.Append($"projectMember {projectMember.Email} saved", LogLevel.Info);

                //Affect the user to his organization
                if (collaborator.Department != null)
                {
                    // Department id 12 is looked up as LUCCA_12, the key written by
                    // TaskLuccaOrganization. A found organization receives the member with the
                    // Contractor organization role.
                    EntityOrganization org = BusinessOrganization.GetByExtId($"LUCCA_{collaborator.Department.Id}", project.ProjectId);
                    
                    if(org != null)
                    {
                        //Affect the user on the organization he belongs
                        BusinessProjectMemberOrganisation
                            .AddOrganization(org.OrganizationId, OrganizationMemberRole.Contractor, projectMember.PMemberId);

                        log.Append($"projectMember {projectMember.Email} added to organization LUCCA_{collaborator.Department.Id}", LogLevel.Info);
                    }
                }
                
                //Affect the manged user in the supervisor list
                if (collaborator.Manager != null)
                {
                    // Managers are found through the external property SYS_LuccaUser_Id, which
                    // holds the Lucca user id as text. For example, manager id 42 is matched on
                    // the value "42", and FirstOrDefault yields 0 when no member carries it.
                    int supervisorPMemberId = BusinessProjectMember.GetProjectMemberIdByExtProp(project.ProjectId, "SYS_LuccaUser_Id", collaborator.Manager.Id.ToString())
                                .FirstOrDefault();

                    //if user has not been found, maybe the manager has not been registered yet, add it
                    if (supervisorPMemberId == 0)
                    {
                        // Fetching the manager's full record by id creates the manager before
                        // their own turn in the loop comes. The id stays 0 when that also fails,
                        // and the log line below is written either way.
                        supervisorPMemberId = BusinessLucca.GetOrCreateProjectMember(luccaApi.GetUserById(collaborator.Manager.Id), project)?.PMemberId ??  0;
                        log.Append($"projectMember {projectMember.Email} added to manager pmid {supervisorPMemberId}", LogLevel.Info);

                    }

                    // The managed link is only added when a supervisor id was found or created. It
                    // is recorded with the fixed value LuccaTaskUser as the third argument.
                    if (supervisorPMemberId != 0)
                    {
                        BusinessProjectMember.AddManaged(supervisorPMemberId, projectMember.PMemberId, "LuccaTaskUser");
                        log.Append($"projectMember {projectMember.Email} updated to manager pmid {supervisorPMemberId}", LogLevel.Info);
                    }

                }

            }
            else
            {
                log.Append($"Cannot create user {collaborator.Login}@nomail.com", LogLevel.Error);
            }

        }


	}
}
