using Entities;
using kernel;
using kernel.Enums;
using Models.Areas.BackOffice.EditorFor;
using Models.Areas.Shared;
using Newtonsoft.Json;
using Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace Business
{
    /// <summary>
    /// Static facade for topic categories (themes): tree listings per member or guest, saving with
    /// media, referents and a linked community, and copying between projects.
    /// </summary>
    public static class BusinessThemes
    {
        /// <summary>
        /// Get EntityTag
        /// </summary>
        /// <param name="projectId">Project Id of the Project related to the tag</param>
        /// <param name="extId">External Id of the tag</param>
        /// <returns>EntityTag</returns>
        public static EntityTag GetByExtId(int projectId, string extId)
        {
            return ServicesTag.GetByExtId(projectId, extId?.Trim(), string.Empty);
        }

        /// <summary>
        /// Get all themes in a project
        /// </summary>
        /// <param name="projectId">Project Id</param>
        /// <param name="rootCategoryId">Root Category Id</param>
        /// <returns>List of EntityTag, thus List of Theme</returns>
        public static IEnumerable<EntityTag> GetAll(int projectId, int rootCategoryId = 0)
        {
            return ServicesProject.GetCategoryTree(rootCategoryId, projectId);
        }

        /// <summary>
        /// Get all categories and provide a list of builded tags (labels)
        /// </summary>
        /// <param name="projectId">Current project id</param>
        /// <param name="rootCategoryId">Root category id if we want the childrens</param>
        /// <returns>List of builded tags</returns>
        public static List<EntityTag> GetAllAndGetTag(int projectId, int rootCategoryId = 0)
        {
            var results = new List<EntityTag>();
            foreach (var item in ServicesProject.GetCategoryTree(rootCategoryId, projectId))
            {
                results.Add(ServicesTag.Get(item.TagId));
            }

            return results;
        }

        /// <summary>
        /// Get all themes used by given project member
        /// </summary>
        /// <param name="projectId">Project id</param>
        /// <param name="rootCategoryId">Root category id - if we want to load the children's</param>
        /// <param name="rowCount">Results number to be retrieved</param>
        /// <param name="loadChildrens">Load children's or not - depending on required options</param>
        /// <returns>List of matching themes used for a project member</returns>
        public static List<EntityTag> GetUsedForProjectMember(int projectId, int rootCategoryId = 0, int rowCount = 0, bool loadChildrens = false)
        {
            var results = new List<EntityTag>();

            // The projectId argument is not used; the tree always comes from the current member
            // and culture.
            var themes = ServicesPMember.GetUsedCategoryTree(0, BusinessCommon.CurrentCulture, BusinessCommon.CurrentPMember.PMemberId);

            // With a root and loadChildrens, all descendants are collected depth-first; otherwise
            // only direct children of rootCategoryId (top level when 0).
            if (rootCategoryId > 0 && loadChildrens)
            {
                List<EntityTag> resultsNew = new List<EntityTag>();
                BuildRecursiveTag(resultsNew, themes, rootCategoryId);
                themes = resultsNew;
            }
            else
            {
                themes = themes.Where(x => x.ParentCategoryId == rootCategoryId).ToList();
            }

            // rowCount of 0 or less means no limit.
            if (rowCount > 0)
            {
                themes = themes.Take(rowCount).ToList();
            }

            themes.ForEach(x =>
            {
                results.Add(ServicesTag.Get(x.TagId));
            });

            return results;
        }

        /// <summary>
        /// Add childrens to listTag, used recursively
        /// </summary>
        /// <param name="recursive">list of tags to be returned at the end of recursive iteration</param>
        /// <param name="list">list of tags to test if we have children's</param>
        /// <param name="parentId">parent id that can have children's</param>
        private static void BuildRecursiveTag(List<EntityTag> recursive, List<EntityTag> list, int parentId)
        {
            // Recursion follows ParentCategoryId; a cycle in the data would recurse until the
            // stack overflows.
            foreach (EntityTag theme in list.Where(x => x.ParentCategoryId == parentId))
            {
                recursive.Add(theme);
                BuildRecursiveTag(recursive, list, theme.TagId);
            }
        }

        /// <summary>
        /// Get all home page themes with no specific filters
        /// </summary>
        /// <param name="projectId">project Id</param>
        /// <param name="guestModeSessionEnable">enable guest mode or not</param>
        /// <param name="culture">culture to match with translation</param>
        /// <param name="projectMemberId">project member Id</param>
        /// <param name="rootCategory">Root catgeory Id - to get children's</param>
        /// <param name="displayOnHomePage">filter on theme setting - display on home page</param>
        /// <returns>List of matching entities</returns>
        public static List<EntityTag> GetAllForProjectMember(int projectId, bool guestModeSessionEnable, string culture, int projectMemberId, int rootCategory = 0, bool? displayOnHomePage = null)
        {
            List<EntityTag> results = new List<EntityTag>();

            List<EntityTag> themes = new List<EntityTag>();

            // Guests get the project tree in the service's current culture, ignoring the culture
            // argument; members get their own tree.
            if (guestModeSessionEnable)
            {
                themes = ServicesProject.GetCategoryTree(Services.Common.CurrentCulture, rootCategory, projectId);
            }
            else
            {
                themes = ServicesPMember.GetCategoryTree(rootCategory, culture, projectMemberId);
            }

            // Null displayOnHomePage applies no filter.
            if (displayOnHomePage.HasValue)
            {
                themes = themes.Where(x => x.DisplayOnHomePage == displayOnHomePage.Value).ToList();
            }

            themes.ForEach(x => results.Add(ServicesTag.Get(x.TagId)));

            return results;
        }

        public static IEnumerable<EntityTag> GetAllRoot()
        {
            var results = new List<EntityTag>();
            if (BusinessCommon.GuestModeSessionEnabled)
            {
                foreach (EntityTag x in ServicesProject.GetRootCategoryTree(BusinessCommon.CurrentProjectId, true, BusinessCommon.CurrentCulture))
                {
                    results.Add(ServicesTag.Get(x.TagId));
                }
            }
            else
            {
                foreach (EntityTag x in ServicesPMember.GetRootCategoryTree(Services.Common.CurrentCulture, Services.Common.CurrentPMember.PMemberId))
                {
                    results.Add(ServicesTag.Get(x.TagId));
                }
            }
            return results;
        }

        public static List<EntityTag> GetAllForHomePage()
        {
            // A theme with no DisplayOnHomePage value is treated as false.
            return GetAllRoot().ToList().Where(t => t.DisplayOnHomePage.GetValueOrDefault()).ToList();
        }

        /// <summary>
        /// Get a theme matching the id if one found, otherwise null
        /// </summary>
        /// <param name="tagId">Theme id used to get the matching theme</param>
        /// <param name="lng">Locale language to have tag translation</param>
        /// <returns>If one found  the EntityTag else null </returns>
        public static EntityTag Get(int tagId, string lng = "")
        {
            return ServicesCategory.Get(tagId, lng);
        }

        /// <summary>
        /// Get a theme matching the id if one found, otherwise null
        /// </summary>
        /// <param name="themeId">Theme id used to get the matching theme</param>
        /// <returns>If one found  the EntityTag else null </returns>
        public static EntityTag Get(int themeId)
        {
            return ServicesCategory.Get(themeId, BusinessCommon.CurrentCulture);
        }

        /// <summary>
        /// Get a category entity
        /// </summary>
        /// <param name="projectId">Project Id that is using the Theme</param>
        /// <param name="externalId">External Id of the theme</param>
        /// <returns>The Category</returns>
        public static EntityCategory GetCategory(int projectId, string externalId)
        {
            // The projectId argument is not used; the lookup runs in the current project.
            return ServicesCategory.GetByExtId(BusinessCommon.CurrentProjectId, externalId);
        }

        /// <summary>
        /// Get matching themes between two learn projects
        /// </summary>
        /// <param name="currentProjectId">Currrent project id (the one to be duplicated)</param>
        /// <param name="targetProjectId">Target project id (the one to be updated)</param>
        /// <returns>List of matching tags</returns>
        public static List<EntityTag> GetMatchingThemes(int currentProjectId, int targetProjectId)
        {
            List<EntityTag> results = new List<EntityTag>();

            if (BusinessProject.GetPlatformsAccess().Where(x => x.ProjectId == targetProjectId).Any())
            {
                var currentProjectThemes = new List<EntityTag>();
                var targetProjectThemes = new List<EntityTag>();

                ServicesProject.GetCategoryTree(0, currentProjectId).ToList().ForEach(x => currentProjectThemes.Add(Get(x.TagId)));
                ServicesProject.GetCategoryTree(0, targetProjectId).ToList().ForEach(x => targetProjectThemes.Add(Get(x.TagId)));

                currentProjectThemes.Where(x => !string.IsNullOrEmpty(x.ExtId) && targetProjectThemes.Select(y => y.ExtId).Contains(x.ExtId))
                    .ToList().ForEach(x => results.Add(x));
            }

            return results;
        }

        /// <summary>
        /// Duplicate (theme) with its translations
        /// </summary>
        /// <param name="themeId">Theme to be duplicated</param>
        /// <param name="targetProjectId">Target Project Id</param>
        /// <returns>The duplicated tag to the target Project Id</returns>
        public static EntityTag Duplicate(int themeId, int targetProjectId)
        {
            // Same copying scheme as modalities; in addition, a cross-project copy gets its parent
            // remapped to the target project.
            EntityTag theme = Get(themeId);
            if (theme != null)
            {
                string idPrefix = string.Empty;

                // Same-project copies get an underscore prefix grown until the label is free: "",
                // "_", "___", "_______".
                if (theme.ProjectId == targetProjectId)
                {
                    EntityTag label = null;
                    do
                    {
                        idPrefix = idPrefix + "_" + idPrefix;
                        label = ServicesTag.GetByLabel(idPrefix + theme.Label, targetProjectId);
                    } while (label != null);
                }
                else if (string.IsNullOrWhiteSpace(theme.ExtId))
                {
                    theme.ExtId = string.Format("ETIPI_{0}", theme.TagId);
                    ServicesTag.Save(theme);
                }

                int? newTagId = ServicesTag.Create(idPrefix + theme.Label, theme.IsSystem, targetProjectId);
                theme.TagId = newTagId.Value;
                theme.Label = idPrefix + theme.Label;

                // ProjectId is still the source here; cross-project copies get a parent matched by
                // ExtId, same-project copies keep the parent and lose the ExtId.
                if (theme.ProjectId != targetProjectId)
                {
                    theme.ParentCategoryId = GetLearnParentCategoryId(theme, targetProjectId);
                }
                else
                {
                    theme.ExtId = string.Empty;
                }

                theme.ProjectId = targetProjectId;

                ServicesTag.Save(theme);

                foreach (var pair in BusinessCommon.GetTranslationsLanguagesFromConfig(true))
                {
                    // Translations come from the original themeId because theme.TagId now holds
                    // the copy.
                    string lngLabel = ServicesTag.GetTranslatedLabel(themeId, pair.Key);
                    if (!string.IsNullOrWhiteSpace(lngLabel))
                    {
                        ServicesTag.AddTranslation(pair.Key, idPrefix + lngLabel, (int)theme.TagId);
                    }
                    string lngDescr = ServicesTag.GetTranslatedDescr(themeId, pair.Key);
                    if (!string.IsNullOrWhiteSpace(lngDescr))
                    {
                        // Only same-project copies (which got a label prefix) have their
                        // description prefixed with an underscore.
                        if (!string.IsNullOrEmpty(idPrefix))
                        {
                            lngDescr = "_" + lngDescr;
                        }
                        ServicesTag.AddDescrTranslation(pair.Key, lngDescr, (int)theme.TagId);
                    }
                }
                return theme;
            }
            return null;
        }

        /// <summary>
        /// Get the matching parent id in the target project
        /// </summary>
        /// <param name="theme">Theme to be duplicated</param>
        /// <param name="targetProjectId">target project id</param>
        /// <returns></returns>
        private static int GetLearnParentCategoryId(EntityTag theme, int targetProjectId)
        {
            // Returns 0 (top level) when there is no parent, it cannot be loaded, or no target
            // category matches.
            if (theme.ParentCategoryId > 0)
            {
                var parentTag = Get(theme.ParentCategoryId);
                if(parentTag != null)
                {
                    // Matches on a target ExtId equal to the parent's ExtId; the first match in
                    // tree order wins.
                    return ServicesProject.GetCategoryTree(0,targetProjectId).FirstOrDefault(x => !string.IsNullOrEmpty(x.ExtId) && x.ExtId == parentTag.ExtId)?.TagId ?? 0;
                }
            }
            return 0;
        }

        /// <summary>
        /// Check if the Category is already used for another category
        /// </summary>
        /// <param name="externalId">Category External Id</param>
        /// <returns>True, category already exist, otherwise false</returns>
        public static bool Exist(int categoryId, string externalId)
        {
            // True only when another category of the current project already uses this external
            // id; the same category itself does not count.
            var category = GetCategory(BusinessCommon.CurrentProjectId, externalId);

            if (category != null && category.CategoryId != categoryId && category.ProjectId == BusinessCommon.CurrentProjectId)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Save a Theme
        /// </summary>
        /// <param name="editor">Theme Editor</param>
        /// <param name="request">HTTP Request</param>
        /// <param name="projectId">Project id</param>
        /// <returns>Saved Tag</returns>
        public static EntityTag Save(EditorForTheme editor, HttpRequestBase request = null, int projectId = 0)
        {
            if (projectId == 0)
            {
                projectId = BusinessCommon.CurrentProjectId;
            }

            if (editor != null)
            {
                // A missing or zero-id theme is created first, which reads Title.Value directly.
                bool isNew = editor.Theme == null || editor.Theme.TagId == 0;

                if (isNew)
                {
                    editor.Theme = ServicesCategory.Create(projectId, editor.Title.Value.Trim());
                }
                else
                {
                    editor.Theme = ServicesCategory.Get(editor.Theme.TagId);
                }
                // When parameters may not be saved, only community and home-page flags and
                // translations are updated below.
                if (editor.CanSaveParameters)
                {
                    editor.Theme.Label = editor.Title?.Value?.Trim();
                    editor.Theme.Description = editor.Content?.Value?.Trim();
                    int iParentId = 0;
                    // A parent equal to the theme itself or not a positive number resets to 0 (top
                    // level).
                    editor.Theme.ParentCategoryId = int.TryParse(editor.Parents?.Value, out iParentId) && iParentId > 0 && iParentId != editor.Theme.TagId ? iParentId : 0;

                    if (!string.IsNullOrWhiteSpace(editor.ExternalId?.Value?.Trim()))
                    {
                        editor.Theme.ExtId = editor.ExternalId?.Value;
                    }

                    // The color is only written when the theme already has a non-null stored
                    // color.
                    if (editor.Theme.DBColor != null)
                    {
                        string color = editor.Color?.Value?.Trim();
                        editor.Theme.DBColor = color;

                        // Compare with parent
                        if (iParentId > 0)
                        {
                            // A color equal to the parent's is stored empty, so the child shows
                            // the inherited color; a missing parent throws here.
                            var parentTheme = ServicesCategory.Get(iParentId);
                            if (parentTheme.DBColor == color)
                            {
                                editor.Theme.DBColor = string.Empty;
                            }
                        }
                    }

                    // A missing or non-numeric position sorts as 0.
                    int position = 0;
                    int.TryParse(editor.Position?.Value?.Trim(), out position);
                    editor.Theme.SortCat = position;

                    if (editor.Illustration != null && editor.Illustration.Updatable)
                    {
                        editor.Theme.Illustration = ServicesTag.SaveIllustration(
                            CfgVar.MEDIA_STORAGE_PATH + ((int)SaveImgTo.temp).ToString() + "\\" + System.IO.Path.GetFileName(editor.Illustration.Name), editor.Theme.TagId, editor.Theme.ProjectId);
                    }

                    // Video failures are logged and swallowed so the rest of the theme still
                    // saves.
                    try
                    {
                        editor.Theme.VideoType = editor.Video?.PathType;
                        // A path that is neither a thumbnail nor contains "http" is taken as an
                        // upload in the temp studio folder and copied as a local video; anything
                        // else is stored as given.
                        if (!string.IsNullOrWhiteSpace(editor.Video?.Path) && !editor.Video.Path.Contains("/thumbnails/") && !editor.Video.Path.ToLower().Contains("http"))
                        {
                            editor.Theme.VideoType = BusinessEnums.VideoType.Local.ToString();
                            // Only the last segment after '/' is used as file name, e.g.
                            // "a/b/clip.mp4" gives "clip.mp4".
                            string filename = System.IO.Path.GetFileName(editor.Video.Path.Split('/')[editor.Video.Path.Split('/').Length - 1]);
                            editor.Theme.Video = BusinessCommon.SaveVideo(editor.Theme.TagId, editor.Theme.ProjectId, CfgVar.MEDIA_STORAGE_PATH + ((int)SaveImgTo.tempStudio).ToString() + "\\" + filename, "Tag");
                        }
                        else
                        {
                            editor.Theme.Video = editor.Video?.Path;
                        }
                    }
                    catch (Exception ex)
                    {
                        BusinessElmah.Log(ex);
                    }

                    SaveThemeReferents(editor);
                }

                editor.Theme.CommunityEnabled = editor.EnableCommunity?.Value ?? false;

                editor.Theme.DisplayOnHomePage = editor.DisplayOnHomePage?.Value ?? false;
                // A top-level theme whose editor has no home-page field shows on the home page by
                // default.
                if (editor.DisplayOnHomePage == null && editor.Theme.ParentCategoryId == 0)
                {
                    editor.Theme.DisplayOnHomePage = true;
                }


                #region community
                if (editor.Theme.CommunityEnabled.GetValueOrDefault())
                {
                    // A community project is created only once; an existing CommunityId is kept.
                    if (editor.Theme.CommunityId == null || editor.Theme.CommunityId == 0)
                    {
                        int memberId = 0;
                        try
                        {
                            memberId = BusinessCommon.CurrentPMember.MemberId;
                        }
                        catch (Exception)
                        {
                            // Fall back to the default moderator member id when no current member is available
                            memberId = BusinessProjectMember.Get(projectId, (int)SeedWork.Lucca.enMember.MELTAREX_MODERATOR)?.MemberId ?? 0;
                        }

                        // With no member found, the theme keeps CommunityEnabled but gets no
                        // community.
                        if (memberId != 0)
                        {
                            EntityProject community = BusinessProject.Create(memberId, $"Community - {editor.Title.Value}", ProjectKind.Community, editor.Theme.ProjectId);
                            if (community != null && community.ProjectId > 0)
                            {
                                editor.Theme.CommunityId = community.ProjectId;
                            }
                        }
                    }
                }
                #endregion
                // All theme fields above are persisted in this single update, before translations,
                // which attach to TagId.
                ServicesTag.UpdateTheme(editor.Theme);

                if (editor.CanSaveTranslation)
                {
                    BusinessTranslations.Save(request, (string lng, string value) =>
                    {
                        return ServicesTag.AddTranslation(lng, value, editor.Theme.TagId);
                    }, (string lng, string value) =>
                    {
                        return ServicesTag.AddDescrTranslation(lng, value, editor.Theme.TagId);
                    });
                }

                new TraceLogManager(isNew ? BusinessEnums.TraceAction.created.ToString() : BusinessEnums.TraceAction.updated.ToString(), BusinessEnums.TraceModel.theme.ToString(), editor.Theme.TagId, new { title = editor.Theme.Label });
            }

            return editor?.Theme;
        }

        /// <summary>
        /// Get autocomplete themes list format
        /// </summary>
        /// <param name="term">Search term</param>
        /// <returns>List of named results in a JSON serialized format</returns>
        internal static string GetForAutoComplete(string term)
        {
            List<object> results = new List<object>();

            // Up to 15 themes whose label contains the term, case-insensitively; a null term
            // throws.
            GetAll(BusinessCommon.CurrentProjectId).Where(x => x.Label.ToLower().Contains(term.ToLower())).Take(15).ToList().ForEach(x =>
            {
                results.Add(new { id = x.TagId, value = x.TranslatedLabel, data = x.Label });
            });

            return JsonConvert.SerializeObject(results);
        }

        /// <summary>
        /// Reset resource referents when saving content for Thematic
        /// </summary>
        /// <param name="editor">Editor for Theme</param>
        private static void SaveThemeReferents(EditorForTheme editor)
        {
            if (editor.Referents != null)
            {
                List<string> referents = new List<string>();
                EntityIdea resource = editor.Theme.Resource;

                if (editor.Referents?.Values != null)
                {
                    // A theme without a resource gets a "THEMATIC_"-titled resource that is
                    // trashed at once and flagged SYS_IsThematic, holding the referents out of
                    // normal listings.
                    if (editor.Theme.ResourceId == null)
                    {
                        resource = ServicesIdea.Create(editor.Theme.ProjectId, BusinessCommon.CurrentPMember.PMemberId, "THEMATIC_" + editor.Title.Value.Trim(), editor.Content.Value?.Trim());
                        editor.Theme.ResourceId = resource.IdeaId;
                        BusinessResource.TrashIt(resource.IdeaId, resource.ProjectId);
                        BusinessResource.SetOrDropExtProp("SYS_IsThematic", "true", resource.IdeaId);
                    }

                    // A null Values list leaves the empty list, which clears the stored referents
                    // if a resource exists.
                    referents = editor.Referents?.Values;
                }

                if (resource != null)
                {
                    ServicesResourceReferents.SaveList(referents, resource.IdeaId);
                }
            }
        }

        /// <summary>
        /// Save a translation in the database
        /// </summary>
        /// <param name="lng">Language</param>
        /// <param name="translation">Translation</param>
        /// <param name="tagId">Tag Id Related to this translation</param>
        /// <returns>Translation Id</returns>
        public static int AddTranslation(string lng, string translation, int tagId)
        {
            return ServicesTag.AddTranslation(lng, translation, tagId);
        }

        /// <summary>
        /// Save a translation in the database
        /// </summary>
        /// <param name="lng">Language</param>
        /// <param name="translation">Translation</param>
        /// <param name="tagId">Tag Id Related to this translation</param>
        /// <returns>Tag Id</returns>
        public static int AddDescriptionTranslation(string lng, string translation, int tagId)
        {
            return ServicesTag.AddDescrTranslation(lng, translation, tagId);
        }

        /// <summary>
        /// Get tag translation based on provided language
        /// </summary>
        /// <param name="tagId">tagId to retrieve the right translation</param>
        /// <param name="lng">Language </param>
        /// <returns>The matching translation or an empty string</returns>
        public static string GetTranslatedLabel(int tagId, string lng)
        {
            return ServicesTag.GetTranslatedLabel(tagId, lng);
        }

        /// <summary>
        /// Get the tag translation description based on the category id and the lng.
        /// </summary>
        /// <param name="id">tagId to retrieve the right translation</param>
        /// <param name="lng">Language </param>
        /// <returns>The matching translation description or an empty string</returns>
        public static string GetTranslatedDescription(int id, string lng)
        {
            return ServicesTag.GetTranslatedDescr(id, lng);
        }

        /// <summary>
        /// Get a category illustration
        /// </summary>
        /// <param name="prefix">url prefix</param>
        /// <param name="projectId">project id</param>
        /// <param name="tag">Tag to search for</param>
        /// <returns>A string that contains path to the thumbnail illustration</returns>
        public static string GetIllustration(string prefix, int projectId, EntityTag tag)
        {
            return ServicesTag.GetIllustration(prefix, projectId, tag);
        }
        /// <summary>
        /// Get the color for a category
        /// </summary>
        /// <param name="cat">Category</param>
        /// <returns>A string that contains the color</returns>
        public static string GetColor(EntityTag cat)
        {
            return ServicesTag.GetColor(cat);
        }

        /// <summary>
        /// Get Themes by communityId
        /// </summary>
        /// <param name="projectId">Target project Id</param>
        /// <param name="communityId">Community Id to be used</param>
        /// <returns>Theme matching the communityId</returns>
        public static EntityTag GetTagByCommunityId(int projectId, int communityId)
        {
            return ServicesTag.GetTagByCommunityId(projectId, communityId);
        }
    }
}
