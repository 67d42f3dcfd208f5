/*
 * Helpers for Oracle HCM learning resources: formatting durations and text, and building launch,
 * registration, evaluation, unsubscribe and team-request URLs. The URLs are made by substituting
 * the HCM_COURSE_ID property and parts of the training external id into configured templates.
 * GetLaunchUrl chooses between the self-service registration link, a request link and the
 * evaluation link, depending on whether training data exists and on its status.
 */
using System;
using System.Text.RegularExpressions;
using Entities;
using kernel;
using Services;

namespace Business.ThirdPartyServices.Oracle
{
    public static class Oracle
    {
        public static string GetResourceDuration(EntityIdea resource)
        {
            // The duration comes from HCM_COURSE_EXPECTED_EFFORT, or from SYS_Duration when that
            // is empty, and is read as decimal hours.
            var resourceDuration = resource.GetExtPropKey("HCM_COURSE_EXPECTED_EFFORT");
            if (string.IsNullOrEmpty(resourceDuration))
            {
                resourceDuration = resource.GetExtPropKey("SYS_Duration");
            }

            if (!string.IsNullOrEmpty(resourceDuration))
            {
                // Nous attendons des paramètres sous cette forme : 0.50 -> on coupe à la seconde puis on calcule en prenant en compte des heures,minutes, secondes
                var culture = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
                // A comma decimal is accepted by swapping it for a dot. Unparsable text gives 0
                // hours, all parts are then zero, and the result is an empty string. Example:
                // "1,75" becomes 1.75 h, 6300 s and "01h:45m".
                double.TryParse(resourceDuration.Replace(",", "."), System.Globalization.NumberStyles.AllowDecimalPoint, culture,
                    out double durationInHour);

                // The hours are converted to seconds and rounded to the nearest whole second.
                int.TryParse(Math.Round(durationInHour * 3600).ToString(), out int durationInSecond);
                TimeSpan timeSpan = new TimeSpan();

                timeSpan = TimeSpan.FromSeconds(durationInSecond);
                resourceDuration = string.Empty;
                // Days are folded into the hour count, so 30 hours shows as "30h". D2 only pads to
                // two digits, so 100 hours shows as "100h".
                var tmpDays = timeSpan.Hours + (timeSpan.Days * 24);
                if (tmpDays > 0)
                {
                    resourceDuration += string.Format("{0:D2}h", tmpDays);
                }

                if (timeSpan.Minutes > 0)
                {
                    // A colon is added only after an earlier part, so "0.5" gives "30m" with no
                    // leading separator.
                    resourceDuration += (!string.IsNullOrEmpty(resourceDuration) ? ":" : "") + string.Format("{0:D2}m", timeSpan.Minutes);
                }

                if (timeSpan.Seconds > 0)
                {
                    resourceDuration += (!string.IsNullOrEmpty(resourceDuration) ? ":" : "") + string.Format("{0:D2}s", timeSpan.Seconds);
                }
            }

            return resourceDuration;
        }

        /// <summary>
        /// Format a text to replace spaces into html tag
        /// </summary>
        /// <param name="resourceContent"></param>
        public static string FormatContent(string resourceContent)
        {
            // The longer runs are replaced first: ten or more whitespace characters become a
            // double break, then any remaining run of four to nine becomes a single break. A null
            // input throws.
            resourceContent = Regex.Replace(resourceContent, @"\s{10,}", "<br/><br/>");
            resourceContent = Regex.Replace(resourceContent, @"\s{4,}", "<br/>");

            return resourceContent;
        }

        /// <summary>
        /// Get the registration url of a formation (session resource) based on the given domain
        /// </summary>
        /// <returns></returns>
        public static string GetRegistrationUrlToSessionResource(string domain, int resourceId)
            => domain + "objType=WLF_LEARN_LEARNING_ITEM&action=NONE&objKey=learningItemId%3D" + BusinessResource.GetExtProp("HCM_COURSE_ID", resourceId);

        /// <summary>
        /// Get the launch url of a resource based on customer configurations
        /// </summary>
        /// <returns></returns>
        public static string GetLaunchUrl(EntityIdea resource)
        {
            // With no training or a cancelled one, the user is sent to register. That is the
            // self-service registration link when IXBETRO_EXTPROP_SELFSERVICE is true, and
            // otherwise the request template filled with the course id. An active training goes to
            // the evaluation link.
            if (resource.ResourceTraining is null || resource.ResourceTraining.Status == "CANCELED")
            {
                if (bool.TryParse(resource.GetExtPropKey("IXBETRO_EXTPROP_SELFSERVICE"), out var result) && result)
                {
                    return GetRegisterToSessionUrl(resource);
                }
                return CfgVar.ORACLE_REQUEST_RESOURCE_TRAINING.Replace("[learningitemid]", BusinessResource.GetExtProp("HCM_COURSE_ID", resource.IdeaId)) ?? "";
            }

            return GetEvaluateTrainingUrl(resource);
        }

        private static string _GetScormDeeplinkLaunch(EntityIdea resource)
        {
            // The training external id is split on "_". Its first part fills [assignmentrecordid]
            // and its second fills [activitylearningitemid], along with the course id for
            // [learningitemid].
            var learningItemActivityId = resource.ResourceTraining.ExternalId.Split('_')[0];
            var assignmentRecordId = resource.ResourceTraining.ExternalId.Split('_')[1];

            if (!string.IsNullOrWhiteSpace(learningItemActivityId) && !string.IsNullOrWhiteSpace(assignmentRecordId))
            {
                return CfgVar.ORACLE_LAUNCH_RESOURCE.Replace("[learningitemid]", BusinessResource.GetExtProp("HCM_COURSE_ID", resource.IdeaId)).Replace("[assignmentrecordid]", learningItemActivityId).Replace("[activitylearningitemid]", assignmentRecordId) ?? "";
            }

            return string.Empty;
        }

        public static string GetEvaluateTrainingUrl(EntityIdea resource)
        {
            // Only an external id with at least two "_"-separated parts qualifies, and its first
            // part is the assignment record id; for example "9001_77" gives 9001. Otherwise the
            // result is an empty string, and a null template gives null.
            if (resource.ResourceTraining.ExternalId.Split('_').Length > 1)
            {
                var learningItemId = BusinessResource.GetExtProp("HCM_COURSE_ID", resource.IdeaId);
                var assignmentRecordId = resource.ResourceTraining.ExternalId.Split('_')[0];

                if (!string.IsNullOrWhiteSpace(assignmentRecordId))
                {
                    return CfgVar.ORACLE_EVALUATE_TRAINING?.Replace("[learningItemId]", learningItemId)?.Replace("[assignmentRecordId]", assignmentRecordId);
                }
            }

            return string.Empty;
        }

        public static string GetRegisterToSessionUrl(EntityIdea resource)
        {
            // A null resource leaves the course id empty, so the template is filled with an empty
            // string. A null template yields null.
            var learningItemId = string.Empty;

            if(resource is not null)
            {
                learningItemId = BusinessResource.GetExtProp("HCM_COURSE_ID", resource.IdeaId);
             }

            return CfgVar.ORACLE_REGISTER_SESSION?.Replace("[learningItemId]", learningItemId);
        }

        public static string GetUnsubscribeUrlToSessionResource(EntityIdea resource)
        {
            // Uses the active session's training, not ResourceTraining. With no active session the
            // comparison is false and an empty string is returned.
            if (resource.ActiveSessionResourceTraining?.ExternalId.Split('_').Length > 1)
            {
                var learningItemId = BusinessResource.GetExtProp("HCM_COURSE_ID", resource.IdeaId);
                var assignmentRecordId = resource.ActiveSessionResourceTraining.ExternalId.Split('_')[0];

                if (!string.IsNullOrWhiteSpace(assignmentRecordId))
                {
                    return CfgVar.ORACLE_UNSUBSCRIBE_SESSION?.Replace("[learningItemId]", learningItemId)?.Replace("[assignmentrecordid]", assignmentRecordId);
                }
            }

            return string.Empty;
        }

        public static string GetRegisterFormationUrlForMyTeam(EntityIdea resource)
        {
            // The team request link is offered when there is no training or the training is not
            // marked mandatory (Mandatory is null or false). Mandatory trainings get an empty
            // string.
            if ((resource.ResourceTraining is null || (!resource.ResourceTraining.Mandatory.HasValue || !resource.ResourceTraining.Mandatory.Value)))
            {
                return CfgVar.ORACLE_RESOURCE_ASK_TEAM_FORMATION.Replace("[learningItemId]", BusinessResource.GetExtProp("HCM_COURSE_ID", resource.IdeaId));
            }
            return string.Empty;
        }
    }
}
