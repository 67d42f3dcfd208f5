/*
 * Handles creating, reading, updating, translating and deleting competencies. New records are
 * created through a `Competencies` object. Lookups, updates and translations go through
 * `ServicesCompetencies`, and creations, updates and deletions are recorded with
 * `TraceLogManager`. The editor-based `Save` is the main write path: it creates a bare record
 * through the simple `Save` or reloads the existing one, copies the editor fields onto it,
 * persists them with `Update`, then stores the per-language label and description translations
 * found in the request. Both `Save` overloads treat a project id of 0 as the current project.
 */
using Entities;
using kernel;
using Models.Areas.BackOffice.EditorFor;
using System;
using System.Collections.Generic;
using System.Web;
using Services;

namespace Business
{
    public static class BusinessCompetencies
    {
        /// <summary>
        /// Returns null when the label is null, empty or whitespace, or when `Create` yields no
        /// positive id; otherwise returns the stored record.
        /// </summary>
        public static Competencies Save(int projectId, string label, string description, int authorId)
        {
            if (projectId == 0) projectId = BusinessCommon.CurrentProjectId;

            if (!string.IsNullOrWhiteSpace(label))
            {
                // Label and description are trimmed before storage; a null description is stored
                // as an empty string.
                var competenciesId = new Competencies().Create(projectId, label.Trim(), description?.Trim() ?? string.Empty);
                if (competenciesId > 0)
                {
                    // The record is reloaded by its new id, so the caller gets what was stored
                    // rather than the raw input.
                    return new Competencies(competenciesId);
                }
            }
            return null;

        }
        /// <summary>
        /// Deletion happens only for a positive id whose `PMCompetenciesById` lookup returns an
        /// empty "Result" table; in every other case nothing is deleted and false is returned.
        /// </summary>
        public static bool Delete(int competenciesId)
        {
            if (competenciesId > 0 && PMCompetencies.PMCompetenciesById(competenciesId).Tables["Result"].Rows.Count == 0)
            {
                // The record is read before deletion because the trace entry needs its label,
                // which is gone once the delete runs.
                var comp = Get(competenciesId);
                ServicesCompetencies.Delete(competenciesId);
                new TraceLogManager("deleted", "competency", competenciesId, new { title = comp.Label });
                return true;
            }
            return false;
        }
        public static List<EntityCompetency> GetAll(int projectId, string lng = "")
        {
            // A blank language falls back to the current culture before the tree is built.
            if (string.IsNullOrWhiteSpace(lng)) lng = BusinessCommon.CurrentCulture;
            return ServicesProject.GetRootCompetenciesTree(projectId, lng);
        }
        public static EntityCompetency Get(int competencyId)
        {
            return ServicesCompetencies.Get(competencyId);
        }
        public static EntityCompetency GetByExtId(int ProjectId, string extId)
        {
            // The external id is trimmed, so surrounding spaces in the input still match the
            // stored value.
            return ServicesCompetencies.GetByExtId(ProjectId, extId?.Trim());
        }

        /// <summary>
        /// True only when a different competency in the current project already holds this external
        /// id; a match on the same competency id does not count, so an edit can keep its own
        /// external id.
        /// </summary>
        public static bool Exist(int competenciesId, string externalId)
        {
            var comp = GetByExtId(BusinessCommon.CurrentProjectId, externalId);
            if (comp != null && comp.CompetenciesId != competenciesId)
            {
                return true;
            }
            return false;
        }

        public static int AddTranslation(string pLng, string pTranslation, int competenciesId)
        {
            return ServicesCompetencies.AddTranslation(pLng, pTranslation, competenciesId);
        }

        public static int AddDescrTranslation(string pLng, string pTranslation, int competenciesId)
        {
            return ServicesCompetencies.AddDescrTranslation(pLng, pTranslation, competenciesId);
        }

        public static string GetTranslatedLabel(int competencyId, string lng)
        {
            // The service takes the language first, so the arguments are passed in the reverse
            // order of this method's parameters.
            return ServicesCompetencies.GetTranslatedLabel(lng, competencyId);
        }
        
        public static string GetTranslatedDescription(int competencyId, string lng)
        {
            return ServicesCompetencies.GetTranslatedDescription(lng, competencyId);
        }

        /// <summary>
        /// A missing `Competency` or one with id 0 counts as new; project and member default to the
        /// current ones when not given.
        /// </summary>
        public static EntityCompetency Save(EditorForCompetency editor, HttpRequestBase request, int projectId = 0, int? projectMemberId = null)
        {
            if (projectId == 0) projectId = BusinessCommon.CurrentProjectId;
            if (projectMemberId == null) projectMemberId = BusinessCommon.CurrentPMember.PMemberId;
            if (editor != null)
            {
                var isnew = ((editor.Competency == null) || (editor.Competency.CompetenciesId == 0));
                
                if (isnew)
                {
                    // If creation fails (for example on a blank label), the method returns null
                    // before any update, translation or trace happens.
                    editor.Competency = (EntityCompetency)BusinessCompetencies.Save(projectId, editor.Label?.Value, editor.Descriptif?.Value, (int)projectMemberId);
                    if (editor.Competency == null) return null;
                }
                else
                {
                    // Existing competencies are reloaded from storage, so fields the editor does
                    // not carry keep their stored values.
                    editor.Competency = BusinessCompetencies.Get(editor.Competency.CompetenciesId);
                }
                

                // A missing label field sets `Label` to null; a missing description becomes an
                // empty string.
                editor.Competency.Label = editor.Label?.Value?.Trim();
                editor.Competency.Descriptif = editor.Descriptif?.Value?.Trim() ?? string.Empty;
                // The external id is overwritten only when the editor supplies a non-blank value,
                // so an empty field keeps the old one.
                if (!string.IsNullOrWhiteSpace(editor.ExternalId?.Value?.Trim()))
                {
                    editor.Competency.ExtId = editor.ExternalId?.Value?.Trim();
                }
                // `Type` changes only when the editor value parses as an integer.
                if (int.TryParse(editor.Type?.Value, out int type))
                {
                    editor.Competency.Type = type;
                }
                // Every save through this path re-enables the competency.
                editor.Competency.Disabled = false;
                ServicesCompetencies.Update(editor.Competency);

                // Translations are saved after `Update`, when the id is known, so new competencies
                // get their translations as well.
                BusinessTranslations.Save(request,
                    (lng, value) => ServicesCompetencies.AddTranslation(lng, value, editor.Competency.CompetenciesId),
                    (lng, value) => ServicesCompetencies.AddDescrTranslation(lng, value, editor.Competency.CompetenciesId));

                if (isnew)
                {
                    new TraceLogManager("created", "competency", editor.Competency.CompetenciesId, new { title = editor.Competency.Label });
                }
                else
                {
                    new TraceLogManager("updated", "competency", editor.Competency.CompetenciesId, new { title = editor.Competency.Label });
                }

            }
            // Null when no editor was passed.
            return editor?.Competency;
        }

        public static List<EntityIdea> GetIdeas(int competenciesId)
        {
            return Competencies.GetIdeas(competenciesId);
        }

        
    }
}
