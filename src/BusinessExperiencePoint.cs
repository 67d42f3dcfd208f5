/*
 * Handles experience-point definitions: lookups, deletion and translation calls pass to
 * ServicesExperiencePoint, while member totals come from ServicesProject's per-member lists. Save
 * creates a definition or reloads an existing one and copies trimmed editor values onto it. It
 * maps action and object names through BusinessConstants, stores the result, then writes label and
 * description translations and a trace-log entry. Exist checks external ids for duplicates by
 * comparing the found record's id with the one being edited.
 */
using Entities;
using log4net;
using Models.Areas.BackOffice.EditorFor;
using Services;
using System;
using System.Collections.Generic;
using System.Web;

namespace Business
{
    public static class BusinessExperiencePoint
    {
        private static readonly ILog _log = log4net.LogManager.GetLogger(typeof(BusinessBadge));
        /// <summary>
        /// Returns true only when a different definition already holds the external id; finding
        /// none, or the same id, gives false, so an edit may keep its own external id.
        /// </summary>
        public static bool Exist(int experiencePointsId, string externalId)
        {
            var a = GetByExtId(externalId);
            if (a != null && a.ExperiencePointId != experiencePointsId) return true;

            return false;
        }
        public static bool Delete(int id)
        {
            // Read before deletion so that the label is still available for the trace log.
            var o = Get(id);
            var result = ServicesExperiencePoint.Delete(id);
            if (result)
                new TraceLogManager("deleted", "experiencepoint", id, new { o.Label });
            return result;
        }

        public static List<EntityExperiencePoint> GetAllByProjectMember(int projectMemberId)
        {
            var result = new List<EntityExperiencePoint>();
            var pMember = ServicesPMember.Get(projectMemberId);
            if (pMember != null)
            {
                // An unknown project member yields an empty list, not null; without a current
                // consumer the consumer id falls back to 1.
                result = ServicesProject.GetMemberExperiencePointList(pMember.ProjectId, pMember.MemberId, Services.Common.Consumer == null ? 1 : Services.Common.Consumer.ConsumerId);
            }
            return result;
        }
        public static List<EntityExperiencePoint> GetAll(string lng)
        {
            return ServicesProject.GetExperiencePointList(lng);
        }
        public static int GetTotalPoints(int memberId)
        {
            var result = new List<EntityExperiencePoint>();
            var points = 0;
            // Any failure, including a missing current consumer, returns 0 rather than a partial
            // sum; entries of 10 and 5 points give 15.
            try
            {
                result = ServicesProject.GetMemberExperiencePointList(Services.Common.CurrentProjectId, memberId, Services.Common.Consumer.ConsumerId);
                result.ForEach(x => points += x.Points);
            }
            catch (Exception)
            {
                return 0;
            }

            return points;
        }
        public static EntityExperiencePoint Get(int experiencePointsId)
        {
            return ServicesExperiencePoint.Get(experiencePointsId);
        }

        public static EntityExperiencePoint GetByExtId(string extId)
        {
            // The external id is trimmed before the lookup, so " abc " is looked up as "abc"; null
            // is passed on as null.
            return ServicesExperiencePoint.GetByExtId(extId?.Trim());
        }
        public static int AddTranslation(String lng, String translation, int experiencePointId)
        {
            return ServicesExperiencePoint.AddTranslation(lng, translation, experiencePointId);
        }

        public static int AddDescriptionTranslation(String lng, String translation, int experiencePointId)
        {
            return ServicesExperiencePoint.AddDescrTranslation(lng, translation, experiencePointId);
        }

        public static string GetTranslatedLabel(int competencyId, string lng)
        {
            // The service takes the language first, so the two arguments are passed in the
            // opposite order from this method's parameters.
            return ServicesExperiencePoint.GetTranslatedLabel(lng, competencyId);
        }

        public static string GetTranslatedDescription(int competencyId, string lng)
        {
            return ServicesExperiencePoint.GetTranslatedDescr(lng, competencyId);
        }
        public static EntityExperiencePoint Save(EditorForExperiencePoints editor, HttpRequestBase request)
        {
            if (editor != null)
            {
                // A missing entity or id 0 means a new definition, created from the trimmed
                // action, label and object values before the other fields are copied on.
                bool createExperiencePoints = editor.ExperiencePoints == null || editor.ExperiencePoints.ExperiencePointId == 0;
                if (createExperiencePoints)
                {
                    editor.ExperiencePoints = ServicesExperiencePoint.Create(editor.AssociateAction?.Value?.Trim(), editor.Label?.Value?.Trim(), editor.AssociateObject?.Value?.Trim());
                }
                else
                {
                    // An existing definition is reloaded from the store so that only the fields
                    // set below change.
                    editor.ExperiencePoints = Get(editor.ExperiencePoints.ExperiencePointId);
                }

                editor.ExperiencePoints.Label = editor.Label?.Value?.Trim();
                // A missing description is stored as an empty string rather than null.
                editor.ExperiencePoints.Description = editor.Description?.Value?.Trim() ?? String.Empty;
                // A known action name maps to its stored verb; any other value is kept as typed
                // and trimmed, or becomes empty.
                if (BusinessConstants.AssociateActions.ContainsKey(editor.AssociateAction?.Value?.Trim()))
                {
                    editor.ExperiencePoints.Verb = BusinessConstants.AssociateActions[editor.AssociateAction?.Value?.Trim()];
                }
                else
                {
                    editor.ExperiencePoints.Verb = !string.IsNullOrEmpty(editor.AssociateAction?.Value?.Trim()) ? editor.AssociateAction?.Value?.Trim() : string.Empty;
                }
                // Object names follow the same rule: mapped when known, otherwise kept trimmed or
                // emptied.
                if (BusinessConstants.AssociateObjects.ContainsKey(editor.AssociateObject?.Value?.Trim()))
                {
                    editor.ExperiencePoints.ObjectType = BusinessConstants.AssociateObjects[editor.AssociateObject?.Value?.Trim()];
                }
                else
                {
                    editor.ExperiencePoints.ObjectType = !string.IsNullOrEmpty(editor.AssociateObject?.Value?.Trim()) ? editor.AssociateObject?.Value?.Trim() : string.Empty;
                }
                int tagId;
                // Missing or non-numeric tag and points values become 0.
                int.TryParse(editor.TagId?.Value, out tagId);
                editor.ExperiencePoints.TagId = tagId;
                editor.ExperiencePoints.ConsumerId = BusinessCommon.Consumer.ConsumerId;


                int points;
                int.TryParse(editor.Points?.Value, out points);
                editor.ExperiencePoints.Points = points;
                // A blank external id keeps the stored one instead of clearing it.
                if (!string.IsNullOrWhiteSpace(editor.ExternalId?.Value?.Trim()))
                {
                    editor.ExperiencePoints.ExtId = editor.ExternalId?.Value?.Trim();
                }

                ServicesExperiencePoint.Update(editor.ExperiencePoints);

                // save all the translations
                BusinessTranslations.Save(request, (lng, value) => ServicesExperiencePoint.AddTranslation(lng, value, editor.ExperiencePoints.ExperiencePointId),
                                                    (lng, value) => ServicesExperiencePoint.AddDescrTranslation(lng, value, editor.ExperiencePoints.ExperiencePointId));

                // A single entry records either creation or update, chosen by the flag computed
                // before the entity was replaced.
                new TraceLogManager(createExperiencePoints ? "created" : "updated", "experiencepoint", editor.ExperiencePoints.ExperiencePointId, new { editor.ExperiencePoints.Label });
            }
            return editor.ExperiencePoints;
        }

    }
}
