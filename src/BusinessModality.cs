using Entities;
using kernel;
using kernel.Enums;
using log4net;
using Models.Areas.BackOffice.EditorFor;
using Models.Areas.Shared;
using Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace Business
{
    /// <summary>
    /// Static facade over the tag, modality and project services for tag-like content types; it
    /// holds no state of its own, and several members read the current project, culture or member
    /// from the request context.
    /// </summary>
    public static class BusinessModality
    {

        /// <summary>
        /// Get the Modality entity
        /// </summary>
        /// <param name="modalityId">Modality Id</param>
        /// <returns>The matching modality or null</returns>
        public static EntityModality Get(int modalityId)
        {
            return ServicesModality.ModalityGet(modalityId);
        }

        /// <summary>
        /// Get the IdeaModality entity
        /// </summary>
        /// <param name="versionId">Version Id</param>
        /// <returns>The matching IdeaModality or null</returns>
        public static EntityIdeaModality IdeaModalityGet(int versionId)
        {
            return ServicesModality.IdeaModalityGet(versionId);
        }

        /// <summary>
        /// Get EntityTag
        /// </summary>
        /// <param name="projectId">Project Id of the Project related to the tag</param>
        /// <param name="extId">External Id of the tag</param>
        /// <returns>EntityTag</returns>
        public static EntityTag GetByExtId(int projectId, string extId)
        {
            // Surrounding spaces are trimmed before lookup, so " ABC " and "ABC" find the same
            // tag; a null external id stays null.
            return ServicesTag.GetByExtId(projectId, extId?.Trim(), string.Empty);
        }

        /// <summary>
        /// Get a list of IdeaModality entity
        /// </summary>
        /// <param name="resourceId">Resource Id</param>
        /// <param name="higherVersion">Load history or not</param>
        /// <returns>List of EntityIdeaModality</returns>
        public static IEnumerable<EntityIdeaModality> IdeaModalityGetAll(int resourceId, bool higherVersion = false)
        {
            return ServicesModality.IdeaModalityGetAll(resourceId, higherVersion);
        }

        /// <summary>
        /// Get a list of Idea Ids
        /// </summary>
        /// <param name="projectId">Current project id</param>
        /// <param name="modalityId">Modality Id</param>
        /// <returns>Get a list of Idea Ids</returns>
        public static IEnumerable<int> GetIdeasFromModality(int projectId, int modalityId)
        {
            return ServicesProject.GetIdeasFromModality(projectId, modalityId);
        }

        /// <summary>
        /// Get a list of Idea Ids
        /// </summary>
        /// <param name="projectId">Current project id</param>
        /// <param name="modalityType">Modality type Id</param>
        /// <returns></returns>
        public static IEnumerable<int> GetIdeasFromModalityType(int projectId, int modalityType)
        {
            return ServicesProject.GetIdeasFromModalityType(projectId, modalityType);
        }

        /// <summary>
        /// Get all modalities
        /// </summary>
        /// <returns>List of modalities</returns>
        public static IEnumerable<EntityTag> GetAll()
        {
            var results = new List<EntityTag>();
            // The system tag list is only used for its ids; each tag is reloaded in full so
            // callers get the complete entity rather than the list projection.
            foreach (EntityTag x in ServicesProject.GetSystemTags(BusinessCommon.CurrentProjectId, BusinessCommon.CurrentCulture))
            {
                results.Add(ServicesTag.Get(x.TagId));
            }
            return results;
        }

        /// <summary>
        /// Get all modalities
        /// </summary>
        /// <returns>List of modalities</returns>
        public static IEnumerable<EntityTag> GetAll(int projectId, string lng, bool onlyUsed = false)
        {
            var results = new List<EntityTag>();
            // With onlyUsed the projectId and lng arguments are not used: the used-tag query takes
            // a fixed "idea" kind, a zero id and the current guest-mode flag.
            if (!onlyUsed)
            {
                foreach (EntityTag x in ServicesProject.GetSystemTags(projectId, lng))
                {
                    results.Add(ServicesTag.Get(x.TagId));
                }
            }
            else
            {
                foreach (EntitySysTag x in ServicesProject.GetUsedSystemTags("idea", 0, BusinessCommon.GuestModeSessionEnabled))
                {
                    results.Add(ServicesTag.Get(x.TagId));
                }
            }
            return results;
        }

        public static List<EntityModality> ModalityGetAll()
        {
            return ServicesModality.ModalityGetAll();
        }

        /// <summary>
        /// Get tag label translation based on provided language
        /// </summary>
        /// <param name="tagid">tagId to rerieve the right translation</param>
        /// <param name="pLng">Language </param>
        /// <returns>The matching translation or an empty string</returns>
        public static string GetTranslatedLabel(int tagid, string pLng)
        {
            return ServicesTag.GetTranslatedLabel(tagid, pLng);
        }

        /// <summary>
        /// Get matching modalities between two learn projects
        /// </summary>
        /// <param name="currentProjectId">Currrent project id (ext to be duplicated)</param>
        /// <param name="targetProjectId">Target project id (ext to be updated)</param>
        /// <returns>List of matching tags</returns>
        public static List<EntityTag> GetMatchingModalities(int currentProjectId, int targetProjectId)
        {
            List<EntityTag> results = new List<EntityTag>();

            // Nothing is compared unless the target project is among the platforms the current
            // user can access; otherwise the result is an empty list.
            if (BusinessProject.GetPlatformsAccess().Where(x => x.ProjectId == targetProjectId).Any())
            {
                var currentProjectModalities = new List<EntityTag>();
                var targetProjectModalities = new List<EntityTag>();

                ServicesProject.GetSystemTags(currentProjectId).ToList().ForEach(x => currentProjectModalities.Add(BusinessTag.Get(x.TagId)));
                ServicesProject.GetSystemTags(targetProjectId).ToList().ForEach(x => targetProjectModalities.Add(BusinessTag.Get(x.TagId)));

                // Tags with an empty external id never match, so two untagged modalities are never
                // paired; matching is exact and case-sensitive on ExtId.
                currentProjectModalities.Where(x => !string.IsNullOrEmpty(x.ExtId) && targetProjectModalities.Select(y => y.ExtId).Contains(x.ExtId))
                    .ToList().ForEach(x => results.Add(x));
            }

            return results;
        }

        /// <summary>
        /// Get the tag translation description based on the tagId and the lng.
        /// </summary>
        /// <param name="tagId">tagId to rerieve the right translation</param>
        /// <param name="lng">Language </param>
        /// <returns>The matching translation description or an empty string</returns>
        public static string GetTranslatedDescription(int tagId, string lng)
        {
            return ServicesTag.GetTranslatedDescr(tagId, lng);
        }

        /// <summary>
        /// Creates the tag when the editor carries no modality or a zero TagId, otherwise reloads
        /// it; a zero projectId or null projectMemberId falls back to the current context. A null
        /// editor makes the final return throw.
        /// </summary>
        public static EntityTag Save(EditorForModality editor, HttpRequestBase request, int projectId = 0, int? projectMemberId = null)
        {
            if (projectId == 0)
            {
                projectId = BusinessCommon.CurrentProjectId;
            }
            if (!projectMemberId.HasValue)
            {
                projectMemberId = BusinessCommon.CurrentPMember.PMemberId;
            }
            if (editor != null)
            {
                bool created = false;

                if (editor.Modality == null || editor.Modality.TagId == 0)
                {
                    // Creating reads Title.Value directly, so a new modality needs a Title; the
                    // label is overwritten again just below from the same value.
                    editor.Modality = BusinessTag.Create(new EntityTag { ProjectId = projectId, Label = editor.Title.Value.Trim() }, projectId);
                    created = true;
                }
                else
                {
                    editor.Modality = (EntityTag)ServicesCategory.Get(editor.Modality.TagId);
                }

                editor.Modality.Label = editor.Title?.Value?.Trim();
                editor.Modality.Description = editor.Description?.Value?.Trim();


                // A missing or non-numeric type leaves value at 0, so the modality gets the
                // SystemTagType whose value is 0.
                int value = 0;
                int.TryParse(editor.Types.Value, out value);
                editor.Modality.Type = (SystemTagType)value;
                editor.Modality.IsSystem = true;

                // A blank external id leaves the stored ExtId unchanged rather than clearing it.
                if (!string.IsNullOrWhiteSpace(editor.ExternalId?.Value?.Trim()))
                {
                    editor.Modality.ExtId = editor.ExternalId?.Value?.Trim();
                }

                // The illustration is taken from the temp media folder under its bare file name,
                // so a path sent by the client cannot point the copy elsewhere.
                if (editor.Illustration != null && editor.Illustration.Updatable)
                {
                    editor.Modality.Illustration =
                        ServicesTag.SaveIllustration(
                            CfgVar.MEDIA_STORAGE_PATH + ((int)SaveImgTo.temp).ToString() + "\\" + System.IO.Path.GetFileName(editor.Illustration.Name),
                            editor.Modality.TagId,
                            editor.Modality.ProjectId);
                }

                // The tag must be saved before translations are written, since they are attached
                // by TagId.
                ServicesTag.Save(editor.Modality);

                BusinessTranslations.Save(request, (string lng, string value) =>
                {
                    return ServicesTag.AddTranslation(lng, value, editor.Modality.TagId);
                }, (string lng, string value) =>
                {
                    return ServicesTag.AddDescrTranslation(lng, value, editor.Modality.TagId);
                });

                // Logs "created" or "updated" according to whether this call made the tag.
                new TraceLogManager(created ? BusinessEnums.TraceAction.created.ToString() : BusinessEnums.TraceAction.updated.ToString(), BusinessEnums.TraceModel.modality.ToString(), editor.Modality.TagId, new { title = editor.Modality.Label });
            }
            return editor.Modality;
        }

        /// <summary>
        /// Save a translation in the database
        /// </summary>
        /// <param name="pLng">Language</param>
        /// <param name="translation">Translation</param>
        /// <param name="tagId">Tag Id Related to this translation</param>
        /// <returns></returns>
        public static int AddTranslation(string pLng, string translation, int tagId)
        {
            return ServicesTag.AddTranslation(pLng, translation, tagId);
        }

        /// <summary>
        /// Save a translation in the database
        /// </summary>
        /// <param name="lng">Language</param>
        /// <param name="translation">Translation</param>
        /// <param name="tagId">Tag Id Related to this translation</param>
        /// <returns></returns>
        public static int AddDescriptionTranslation(string lng, string translation, int tagId)
        {
            return ServicesTag.AddDescrTranslation(lng, translation, tagId);
        }

        /// <summary>
        /// Save an Idea Modality
        /// </summary>
        /// <param name="ideaModality">IdeaModality</param>
        public static void IdeaModalitySave(EntityIdeaModality ideaModality)
        {
            ServicesModality.IdeaModalitySave(ideaModality);
        }

        /// <summary>
        /// Duplicate (modality)
        /// </summary>
        /// <param name="modalityId">Modality to be duplicated</param>
        /// <param name="targetProjectId">Target Project Id</param>
        /// <returns>The duplicated tag to the target Project Id</returns>
        public static EntityTag Duplicate(int modalityId, int targetProjectId)
        {
            // Copies a modality into the target project; returns null when the source is not
            // found.
            EntityTag modality = BusinessTag.Get(modalityId);
            if (modality != null)
            {
                string idPrefix = string.Empty;

                // When copying into the same project, underscores are prefixed until no tag there
                // carries that label. The prefix grows "", "_", "___", "_______" (length 2n+1), so
                // a few collisions already give long prefixes.
                if (modality.ProjectId == targetProjectId)
                {
                    EntityTag label = null;
                    do
                    {
                        idPrefix = idPrefix + "_" + idPrefix;
                        label = ServicesTag.GetByLabel(idPrefix + modality.Label, targetProjectId);
                    } while (label != null);
                }
                else if (string.IsNullOrWhiteSpace(modality.ExtId))
                {
                    modality.ExtId = string.Format("ETIPI_{0}", modality.TagId);
                    ServicesTag.Save(modality);
                }

                // Value throws if Create returns null; the entity is then reused in memory for the
                // copy, so the source object no longer describes the source.
                int? newTagId = ServicesTag.Create(idPrefix + modality.Label, modality.IsSystem, targetProjectId);
                modality.TagId = newTagId.Value;
                modality.Label = idPrefix + modality.Label;

                // ProjectId still holds the source project here, so this is true only for a
                // same-project copy, whose ExtId is cleared to keep it distinct from the original.
                if (modality.ProjectId == targetProjectId)
                {
                    modality.ExtId = string.Empty;
                }

                modality.ProjectId = targetProjectId;

                ServicesTag.Save(modality);

                // Translations are read from the original modalityId, since modality.TagId now
                // points to the copy.
                foreach (var pair in BusinessCommon.GetTranslationsLanguagesFromConfig(true))
                {
                    string lngLabel = ServicesTag.GetTranslatedLabel(modalityId, pair.Key);
                    if (!string.IsNullOrWhiteSpace(lngLabel))
                    {
                        ServicesTag.AddTranslation(pair.Key, idPrefix + lngLabel, (int)modality.TagId);
                    }
                    string lngDescr = ServicesTag.GetTranslatedDescr(modalityId, pair.Key);
                    if (!string.IsNullOrWhiteSpace(lngDescr))
                    {
                        // A prefix is only built for a same-project copy, so only those copied
                        // descriptions get a leading underscore.
                        if (!string.IsNullOrEmpty(idPrefix))
                        {
                            lngDescr = "_" + lngDescr;
                        }
                        ServicesTag.AddDescrTranslation(pair.Key, lngDescr, (int)modality.TagId);
                    }
                }
                return modality;
            }
            return null;
        }

        /// <summary>
        /// Get The Modality Id matching the given view path
        /// </summary>
        /// <param name="viewName">View path to be searched in modalities dictionary</param>
        /// <returns>Modality Id if found, otherwise 0</returns>
        public static int? GetByView(string viewName)
        {
            // Case-insensitive match on the view path; no match yields 0 rather than null despite
            // the nullable return. A null viewName or View throws.
            return ModalityGetAll().Where(x => x.View.ToLower() == viewName.ToLower()).Select(x => x.Id).FirstOrDefault();
        }
    }
}
