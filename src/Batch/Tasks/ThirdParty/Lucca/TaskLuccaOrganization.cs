/*
 * Mirrors Lucca departments into organizations of the portal project. Departments are fetched from
 * the Lucca API, sorted by level and saved one at a time. Each organization is keyed by an
 * external id made of LUCCA_ plus the department id, and its parent is resolved through the same
 * key. The whole loop sits in one try block, so an exception is logged and the remaining
 * departments are not processed.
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
	public static class TaskLuccaOrganization
	{
		public static BatchLog Execute(BatchLog log)
		{
			log.AddSubRepositoryLog("luccaOrganizations");

            //Retrieve the project configured as portal
            EntityProject PortalProject = BusinessProject.GetAll()
                .Where(x => !String.IsNullOrWhiteSpace(x.Domain) && x.Kind == ProjectKind.Portal)
                .FirstOrDefault();

            if(PortalProject == null)
            {
                log.Append("portal project not found", LogLevel.Error);
                return log;
            }

            LuccaApi luccaApi = new LuccaApi(CfgVar.LuccaUrl, CfgVar.LuccaApiKey);

            try
            {
                // Sorting by Level saves departments level by level. As long as parents sit at
                // lower levels, each parent already exists under its LUCCA_ key when its children
                // are saved; otherwise the child gets parent 0.
                foreach(Department department in luccaApi.GetDepartments().OrderBy(x => x.Level))
                {
                    SaveLuccaOrganization(department, PortalProject, luccaApi, log);
                }
            }
            catch (Exception ex)
            {
                log.Catch(ex, "Build lucca organization");
            }

            return log;
        }

        private static void SaveLuccaOrganization(Department department, EntityProject project, LuccaApi luccaApi, BatchLog log)
        {
            // For example, department id 12 becomes LUCCA_12. TaskLuccaUsers builds the same key
            // to find a user's organization, so changing this format breaks that link.
            string externalId = $"LUCCA_{department.Id}";

            EntityOrganization org = BusinessOrganization.GetByExtId(externalId, project.ProjectId);

            // The parent is found through the external id built from the Lucca parent id; if
            // nothing matches, 0 is passed as the parent.
            int parentId = BusinessOrganization.GetByExtId($"LUCCA_{department.ParentId}", project.ProjectId)?.OrganizationId ?? 0;

            // The editor model carries the organization already stored under this external id, or
            // null when there is none. It also carries the department name as title and the parent
            // id as the dropdown's selected value string.
            org = BusinessOrganization.Save(new EditorForOrganization
            {
                Organization = BusinessOrganization.GetByExtId(externalId, project.ProjectId),
                Title = new VMTextBox(department.Name),
                ExternalId = new VMTextBox(externalId),
                Parents = new VMDropDownList(parentId.ToString())
            }, null, project.ProjectId, 1);

            // When Save returns null, no hierarchy is stored and nothing is logged for this
            // department.
            if (org != null)
            {
                // The Hierarchy is stored here as an external property of this organization.
                BusinessOrganization.SetExternalProperty(org.OrganizationId, "SYS_LuccaOrganization_Hierarchy", department.Hierarchy);
                log.Append($"Organization {externalId} create", LogLevel.Info);
            }

        }

        private static int GetByExtProp(string key, string value, int projectId)
        {
            string safeKey = key?.Replace("'", "''");
            string safeValue = value?.Replace("'", "''");
            int.TryParse(BusinessCommon.ExecuteScalar($@"SELECT TOP(1) o.ORG_ID FROM ORGANISATIONEXTPROP oex INNER JOIN ORGANISATION O ON oex.org_id=o.org_id  WHERE o.project_id={projectId} AND EP_KEY='{safeKey}' AND EP_VALUE='{safeValue}'")?.ToString(), out int result);
            return result;
        }
	}
}
