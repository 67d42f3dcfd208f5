/*
 * Routes third-party training actions to the matching provider by reading the provider prefix from
 * an entity's external id. GetKind maps that prefix to a provider kind. Each URL method switches
 * on the kind to call the WBT, Syfadis, Oracle or LinkedIn Learning helper, and returns null for
 * providers that do not offer the action. The collaborator checks apply the same mapping to a
 * member's API consumer external id.
 */
using Business.ThirdPartyServices.Oracle;
using Entities;
using kernel;
using kernel.Enums;

namespace Business
{
    public static class BusinessThirdPartyServices
    {
        /// <summary>
        /// A null resource yields kind NONE through resource?.ExtId. Launch is the only action
        /// routed to all four providers.
        /// </summary>
        public static string GetLaunchUrl(EntityIdea resource, EntityPMember projectMember)
        {
            switch (GetKind(resource?.ExtId))
            {
                case kernel.Enums.ThirdPartyServices.NONE:
                    return null;
                case kernel.Enums.ThirdPartyServices.WBT:
                    return BusinessWBTManager.GetLaunchUrl(resource, projectMember);
                case kernel.Enums.ThirdPartyServices.SYFADIS:
                    return BusinessSyfadis.GetLaunchUrl(resource, projectMember);
                case kernel.Enums.ThirdPartyServices.ORACLE:
                    return Oracle.GetLaunchUrl(resource);
                case kernel.Enums.ThirdPartyServices.LINKEDIN_LEARNING:
                    return LinkedinLearning.GetLaunchUrl(resource);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Only Oracle produces a session registration link. The session's own external id picks
        /// the provider, but the link is built from the session's resource.
        /// </summary>
        public static string GetSessionRegistrationUrl(EntityEvent session, EntityPMember projectMember)
        {
            switch (GetKind(session?.ExtId))
            {
                case kernel.Enums.ThirdPartyServices.NONE:
                    return null;
                case kernel.Enums.ThirdPartyServices.WBT:
                    return null;
                case kernel.Enums.ThirdPartyServices.SYFADIS:
                    return null;
                case kernel.Enums.ThirdPartyServices.ORACLE:
                    return Oracle.GetRegisterToSessionUrl(session.Resource);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Same as the session variant, but keyed on the resource's own external id.
        /// </summary>
        public static string GetSessionRegistrationUrlByResource(EntityIdea resource)
        {
            switch (GetKind(resource?.ExtId))
            {
                case kernel.Enums.ThirdPartyServices.NONE:
                    return null;
                case kernel.Enums.ThirdPartyServices.WBT:
                    return null;
                case kernel.Enums.ThirdPartyServices.SYFADIS:
                    return null;
                case kernel.Enums.ThirdPartyServices.ORACLE:
                    return Oracle.GetRegisterToSessionUrl(resource);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Only Oracle resources get an unsubscribe link; every other kind returns null.
        /// </summary>
        public static string GetSessionUnsubscribeUrlByResource(EntityIdea resource)
        {
            switch (GetKind(resource?.ExtId))
            {
                case kernel.Enums.ThirdPartyServices.NONE:
                    return null;
                case kernel.Enums.ThirdPartyServices.WBT:
                    return null;
                case kernel.Enums.ThirdPartyServices.SYFADIS:
                    return null;
                case kernel.Enums.ThirdPartyServices.ORACLE:
                    return Oracle.GetUnsubscribeUrlToSessionResource(resource);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Only Oracle resources get an evaluation link; every other kind returns null.
        /// </summary>
        public static string GetEvaluationUrlByResource(EntityIdea resource)
        {
            switch (GetKind(resource?.ExtId))
            {
                case kernel.Enums.ThirdPartyServices.NONE:
                    return null;
                case kernel.Enums.ThirdPartyServices.WBT:
                    return null;
                case kernel.Enums.ThirdPartyServices.SYFADIS:
                    return null;
                case kernel.Enums.ThirdPartyServices.ORACLE:
                    return Oracle.GetEvaluateTrainingUrl(resource);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Team registration is offered by Syfadis and Oracle; WBT and unknown providers return
        /// null.
        /// </summary>
        public static string GetRegisterFormationUrlForMyTeam(EntityIdea resource)
        {
            switch (GetKind(resource?.ExtId))
            {
                case kernel.Enums.ThirdPartyServices.NONE:
                    return null;
                case kernel.Enums.ThirdPartyServices.WBT:
                    return null;
                case kernel.Enums.ThirdPartyServices.SYFADIS:
                    return BusinessSyfadis.GetRegisterFormationUrlForMyTeam(resource);
                case kernel.Enums.ThirdPartyServices.ORACLE:
                    return Oracle.GetRegisterFormationUrlForMyTeam(resource);
                default:
                    return null;
            }
        }

        public static kernel.Enums.ThirdPartyServices GetKind(string externalId)
        {
            // Matching ignores case because the id is upper-cased first, and an id without an
            // underscore never names a provider. Example: "hcm_1234" becomes "HCM_1234", whose
            // prefix HCM maps to ORACLE; "LL_42" maps to LINKEDIN_LEARNING.
            externalId = externalId?.ToUpper();
            if (string.IsNullOrWhiteSpace(externalId) || !externalId.Contains("_"))
            {
                return kernel.Enums.ThirdPartyServices.NONE;
            }

            externalId = externalId.Split('_')[0];

            // WBT is recognised only while the WBT feature is enabled; otherwise a WBT_ prefix
            // falls through to NONE.
            if (FeaturesManager.ThirdPartyServices.IsWBTEnabled && externalId == "WBT")
            {
                return kernel.Enums.ThirdPartyServices.WBT;
            }

            if (externalId == "SYFADIS")
            {
                return kernel.Enums.ThirdPartyServices.SYFADIS;
            }

            if (externalId == "HCM")
            {
                return kernel.Enums.ThirdPartyServices.ORACLE;
            }

            if (externalId == "LL")
            {
                return kernel.Enums.ThirdPartyServices.LINKEDIN_LEARNING;
            }

            return kernel.Enums.ThirdPartyServices.NONE;
        }

        public static bool IsOracleCollaborator(EntityMember member)
        {
            // The member's API consumer external id goes through the same prefix rules, so an HCM_
            // prefix marks an Oracle collaborator.
            var apiCosnumerId = member.ApiConsumerExtId;

            return GetKind(apiCosnumerId) == kernel.Enums.ThirdPartyServices.ORACLE;
        }

        /// <summary>
        /// Same prefix test as IsOracleCollaborator, checking for SYFADIS.
        /// </summary>
        public static bool IsSyfadisCollaborator(EntityMember member)
            => GetKind(member.ApiConsumerExtId) == kernel.Enums.ThirdPartyServices.SYFADIS;
    }
}
