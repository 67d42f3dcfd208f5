/*
 * Manages keywords, which are stored as tags that are not themes: listing, loading, saving with
 * translations, deleting and proposing them by term. Save either creates the tag or reloads the
 * stored one, then overwrites its label and optional external id from the editor. It persists the
 * tag, stores per-language label and description translations read from the request, and writes a
 * trace entry. Delete also records a trace entry, but only when the drop succeeds.
 */
using Entities;
using Models.Areas.BackOffice.EditorFor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace Business
{
    public static class BusinessKeyword
    {
        /// <summary>
        /// A projectId of 0 falls back to the current project and a blank language to the current
        /// culture. Only root-level tags (parent 0) that are not hidden from the front office are
        /// returned, with duplicates removed by EntityTag equality.
        /// </summary>
        public static IEnumerable<EntityTag> GetAll(int projectId = 0, string language = "")
        {
            if (projectId == default)
            {
                projectId = Services.Common.CurrentProjectId;
            }

            if (string.IsNullOrWhiteSpace(language))
            {
                language = BusinessCommon.CurrentCulture;
            }

            return Services.ServicesProject.GetTags(isTheme: false, parentTagId: 0, culture: language, projectId: projectId, isHiddenToFO: false).Distinct();
        }

        public static EntityTag Get(int tagId) => Services.ServicesTag.Get(tagId);

        public static EntityTag Save(EditorForKeyword editor, HttpRequestBase request, int projectId = 0)
        {
            if (projectId == default)
            {
                projectId = BusinessCommon.CurrentProjectId;
            }

            if (editor is not null)
            {
                // The keyword counts as new when the editor carries no tag or one with TagId 0.
                // The same flag later picks the "created" or "updated" trace label.
                var isnew = editor.Keyword is null || editor.Keyword.TagId == default;

                if (isnew)
                {
                    // With isKeyword true, BusinessTag.Create first looks for a tag with the same
                    // label in the project, so a "new" keyword can end up bound to an existing tag
                    // id.
                    editor.Keyword = BusinessTag.Create(new EntityTag
                    {
                        ProjectId = projectId,
                        Label = editor.Label.Value.Trim()
                    }, projectId, isKeyword: true);
                }
                else
                {
                    // For an existing keyword, the posted entity is replaced by the stored tag, so
                    // only the label and external id set below come from the editor.
                    editor.Keyword = Get(editor.Keyword.TagId);
                }

                editor.Keyword.Label = editor.Label?.Value?.Trim();
                // A blank external id leaves the stored ExtId as it was rather than clearing it.
                if (!string.IsNullOrWhiteSpace(editor?.ExternalId.Value))
                {
                    editor.Keyword.ExtId = editor.ExternalId?.Value?.Trim();
                }

                Services.ServicesTag.Save(editor.Keyword);

                // Translations need a request to read from; without one, only the tag itself is
                // saved. Both callbacks use the TagId set above.
                if (request is not null)
                {
                    BusinessTranslations.Save(request, (lng, value) => Services.ServicesTag.AddTranslation(lng, value, editor.Keyword.TagId),
                                                       (lng, value) => Services.ServicesTag.AddDescrTranslation(lng, value, editor.Keyword.TagId));
                }

                new TraceLogManager(isnew ? "created" : "updated", "keyword", editor.Keyword.TagId, new { editor.Keyword.Label });
            }

            // Returns null when editor is null, otherwise the saved tag.
            return editor?.Keyword;
        }

        public static int AddTranslation(string lng, string translation, int tagId) => Services.ServicesTag.AddTranslation(lng, translation, tagId);

        public static string GetTranslatedLabel(int tagId, string lng) => Services.ServicesTag.GetTranslatedLabel(tagId, lng);

        public static bool Delete(int keywordId)
        {
            // A non-positive id returns false without calling the service.
            if (keywordId > 0)
            {
                // The keyword is loaded before the drop so that its id and label can still be
                // logged once it is deleted.
                var keyword = Get(keywordId);
                var isdeleted = Services.ServicesTag.Drop(keywordId);

                if (isdeleted)
                {
                    new TraceLogManager("deleted", "keyword", keyword.TagId, new { keyword.Label });
                }

                return isdeleted;
            }

            return false;
        }

        public static List<EntityTag> ProposeKeywords(string term, string culture, int projectId) => Services.ServicesProject.ProposeTags(term, culture, projectId);

        public static List<EntityTag> ProposeRelatedKeywords(string term, string tagList) => Services.ServicesProject.ProposeRelatedTags(term, tagList);
    }
}
