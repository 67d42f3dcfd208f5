/*
 * Brings Lucca users into a project as project members. UpdateProjectMember reads the Lucca id
 * stored on an existing member, fetches that user from the Lucca API and hands it to
 * GetOrCreateProjectMember. That method finds the member by the same id, saves names and addresses
 * from Lucca, and records the Lucca id and contract dates as extended properties. It then revokes
 * members outside their contract period and sends a creation email at most once. GetProjectMember
 * performs only the lookup, with no saving.
 */
using Entities;
using kernel;
using Models.Areas.BackOffice.EditorFor;
using Models.Areas.Shared;
using SeedworkInfrastructure.Lucca;
using SeedworkInfrastructure.Lucca.Object;
using Services;
using System;
using System.Linq;
using System.Net;

namespace Business
{
    public static class BusinessLucca
    {
        public static void UpdateProjectMember(int projectMemberId, EntityProject project)
        {
            // A missing or non-numeric SYS_LuccaUser_Id leaves luccaId at 0, and then nothing is
            // fetched or saved.
            int.TryParse(BusinessProjectMember.GetExtProp(projectMemberId, "SYS_LuccaUser_Id"), out int luccaId);

            if (luccaId != 0)
            {
                // The |= adds TLS 1.0, 1.1 and 1.2 to the process-wide allowed protocols while
                // keeping any already enabled, before the HTTPS call to Lucca.
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                var luccaApi = new LuccaApi(CfgVar.LuccaUrl, CfgVar.LuccaApiKey);
                var luccaUser = luccaApi.GetUserById(luccaId);

                GetOrCreateProjectMember(luccaUser, project);
            }
        }

        public static EntityPMember GetOrCreateProjectMember(LuccaUser collaborator, EntityProject project)
        {
            var externalId = $"LUCCA_{collaborator.Id}";
            // Only the first project member carrying this Lucca id is used. With no match,
            // FirstOrDefault yields 0 and that 0 is what Get receives.
            var pmId = BusinessProjectMember.GetProjectMemberIdByExtProp(project.ProjectId, "SYS_LuccaUser_Id", collaborator.Id.ToString()).FirstOrDefault();

            var projectMember = BusinessProjectMember.Get(pmId);

            // The editor model is filled from the Lucca user. ExternalId is "LUCCA_" plus the
            // Lucca id, Email is the Lucca login plus a fixed domain suffix, and the Lucca Mail
            // value goes into AdditionalEmail.
            var model = new EditorForProjectMember
            {
                ProjectMember = projectMember,
                ExternalId = new VMTextBox(externalId),
                FirstName = new VMTextBox(collaborator.FirstName?.Trim()),
                LastName = new VMTextBox(collaborator.LastName?.Trim()),
                Email = new VMTextBox(collaborator.Login?.Trim() + "@nomail.com"),
                AdditionalEmail = new VMTextBox(collaborator.Mail?.Trim()),
            };

            // Save receives whatever member was found above. A null result skips every follow-up
            // step below.
            projectMember = BusinessProjectMember.Save(model, null, null, project, false);

            if (projectMember is not null)
            {
                // Storing the Lucca id here is what lets later lookups by SYS_LuccaUser_Id find
                // this member. The contract dates are stored as their ToString text, which is an
                // empty string for a null end date.
                BusinessProjectMember.SetExtProp("SYS_LuccaUser_Id", collaborator.Id.ToString(), projectMember.PMemberId);
                BusinessProjectMember.SetExtProp("SYS_DateEndOfContract", collaborator.DtContractEnd.ToString(), projectMember.PMemberId);
                BusinessProjectMember.SetExtProp("SYS_DateStartOfContract", collaborator.DtContractStart.ToString(), projectMember.PMemberId);

                // Example: a contract that ended yesterday, or one that starts next month, gets
                // the member revoked. A null end date never triggers revocation by itself.
                if ((collaborator.DtContractEnd.HasValue && collaborator.DtContractEnd < DateTime.Now) || collaborator.DtContractStart > DateTime.Now)
                {
                    // Disable project member for leavers or if he has not started his contact yet
                    BusinessProjectMember.DisableOrEnable(revoke: true, projectMember.PMemberId);
                }

                //project mail default active for new guests
                int.TryParse(BusinessProjectMember.GetExtProp(projectMember.PMemberId, "SYS_CountSentActivation"), out int countActivationSent);
                // SYS_CountSentActivation acts as a once-only flag. The creation email goes out
                // only while the flag parses as 0 or is missing and the feature is enabled for the
                // project. The flag is then set to 1 so that repeated syncs do not resend.
                if (countActivationSent == 0 && FeaturesManager.IsEnabled("EmailSendOnCreationMemberAccountEnabled", project.ProjectId))
                {
                    BusinessEmail.SendEmailCreation(projectMember, projectMember.Culture, projectId: project.ProjectId);
                    BusinessProjectMember.SetExtProp("SYS_CountSentActivation", "1", projectMember.PMemberId);
                }
            }
            
            return projectMember;
        }

        /// <summary>
        /// Does the same SYS_LuccaUser_Id lookup as GetOrCreateProjectMember and returns the first
        /// match, with no save and no other side effects.
        /// </summary>
        public static EntityPMember GetProjectMember(LuccaUser collaborator, EntityProject project)
        {
            var externalId = $"LUCCA_{collaborator.Id}";

            //find member has external id ext collaborator.Id
            var pmIds = BusinessProjectMember.GetProjectMemberIdByExtProp(project.ProjectId, "SYS_LuccaUser_Id", collaborator.Id.ToString());
            var pmId = pmIds.FirstOrDefault();                                                              // get first member if any
            var projectMember = BusinessProjectMember.Get(pmId);                                            // project member or null

            return projectMember;
        }
    }
}
