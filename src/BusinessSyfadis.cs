/*
 * Builds the Syfadis launch link for a training resource by filling placeholders in configured URL
 * templates. Web-link resources get no URL, and a resource without training data gets the dynamic
 * search URL. Otherwise, trainee and session ids are taken from the training's external id to
 * build an SSO deep link or an evaluation link. Registration is the fallback for external members
 * on trainings marked free. Any exception is logged and yields null.
 */
using Entities;
using kernel;
using System;
using System.Linq;

namespace Business
{
    public static class BusinessSyfadis
    {
        public static string GetLaunchUrl(EntityIdea resource, EntityPMember projectMember)
        {
            // Web-link delivery modes have nothing to launch here, so they return null before any
            // id handling.
            if (resource.Modality.Type == kernel.Enums.SystemTagType.RESOURCE_SYS_DELIVERY_MODE_WEB_LINK)
            {
                return null;
            }
            string url;
            try
            {
                var trainingId = resource.Code;
                if (resource.ResourceTraining is null)
                {
                    url = CfgVar.SyfadisDynamicSearch;
                }
                else
                {
                    // Example: external id "Syfadis_123_456" gives trainee id 123. The session id
                    // comes from the Syfadis_SessionId property unless the external id has a
                    // second part, in which case 456 is used instead.
                    var traineeId = resource.ResourceTraining?.ExternalId?.Replace("Syfadis_", "").Split('_')[0];
                    var trainingSessionId = resource.GetExtPropKey("Syfadis_SessionId")?.Replace("Syfadis_", "");
                    var hasLearningItemExtId = resource.ResourceTraining?.ExternalId?.Replace("Syfadis_", "").Contains("_");

                    if (hasLearningItemExtId is not null && hasLearningItemExtId.Value)
                    {
                        trainingSessionId = resource.ResourceTraining?.ExternalId?.Replace("Syfadis_", "").Split('_')[1];
                    }

                    // All three ids are needed for the deep link. If any of them is blank, only
                    // the registration fallback below can still produce a URL.
                    if (!string.IsNullOrWhiteSpace(traineeId) && !string.IsNullOrWhiteSpace(trainingId) && !string.IsNullOrWhiteSpace(trainingSessionId))
                    {
                        var url2 = CfgVar.SyfadisDeepLinkSSO;
                        // Evaluation-mode resources use the non-SSO evaluation template instead;
                        // the same three replacements are applied to whichever template is picked.
                        if (resource.Modality?.ExtId == "evaluation")
                        {
                            url2 = CfgVar.SyfadisDeepLinkEvaluationNotSSO;
                        }

                        url2 = url2.Replace("[traineeId]", traineeId);
                        url2 = url2.Replace("[trainingId]", trainingId);
                        url2 = url2.Replace("[trainingSessionId]", trainingSessionId);

                        url = url2;
                    }
                    else
                    {
                        // The fallback needs a training code, a current member flagged external,
                        // and DALLADEX_FREE_ACCESS parsing as true; otherwise null is returned.
                        if (!string.IsNullOrWhiteSpace(trainingId) && BusinessMember.Get(BusinessCommon.CurrentMember.MemberId).IsExternal && bool.TryParse(resource.GetExtPropKey("DALLADEX_FREE_ACCESS"), out var isFree) && isFree)
                        {
                            url = CfgVar.SyfadisDeepLinkRegistration.Replace("[trainingId]", trainingId);
                        }
						else
						{
                            return null;
						}
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged instead of thrown, so callers get null for a failed link,
                // just as for a resource that has no link.
                BusinessElmah.Log(ex, "while generating click & learn link");
                return null;
            }

            return url;
        }

        /// <summary>
        /// Appends the resource code directly to the configured training view URL, with no
        /// separator added.
        /// </summary>
        public static string GetRegisterFormationUrlForMyTeam(EntityIdea resource)
            => CfgVar.SyfadisTrainingView + resource.Code;
    }
}
