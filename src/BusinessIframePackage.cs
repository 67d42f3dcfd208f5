/*
 * Imports a zipped HTML package into a folder served under iframe_package and, for a new package,
 * records it with a media item and optionally a ready-made resource that shows it in an iframe.
 * Import checks the archive entries, swaps the folder's old content aside, extracts, scans, then
 * either restores or discards the old content. The package's Id is stored on the resource as the
 * PackageIframeId property, which GetAssociatedCapsule reads back so Delete can trash those
 * resources before soft-deleting the package. The remaining methods read and save package entities
 * through ServicesIframePackage.
 */
using Entities;
using kernel;
using kernel.Enums;
using Models.Areas.BackOffice.EditorFor;
using Models.Areas.Shared;
using mltctrl;
using Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using HtmlAgilityPack;
using System.Web.Mvc;
using System.Web;

namespace Business
{ 
    public static class BusinessIframePackage
    {
        /// <summary>
        /// Returns an empty string on success, otherwise a translated or exception message for the
        /// user. When id is given, the existing package folder is refilled; its previous content
        /// comes back when the new one fails.
        /// </summary>
        public static string Import(string zipPath, int? id, bool generateResource, string fileName)
        {
            try
            {
                // With an id the existing entity supplies the folder to refill, and the entity,
                // media and resource creation further down is skipped.
                var iframePackage = id.HasValue ? Get(id.Value) : null;
                var success = false;
                var isShare = BusinessCommon.IsShare;
                var invalidFileNamesScorm = new List<string>();
                var invalidExtensionsScorm = new List<string>();
                bool exists = false;

                // The archive stays open through extraction, so every check and the extraction see
                // the same entries.
                using (var archive = ZipFile.OpenRead(zipPath))
                {
                    foreach (var file in archive.Entries)
                    {
                        var filename = Path.GetFileNameWithoutExtension(file.Name);
                        // Name and extension checks run only when this feature is on; the root
                        // index check below runs either way.
                        if (FeaturesManager.Security.IsScormFileCheckerEnabled)
                        {
                            // A name that fails the character check is listed only as a bad name,
                            // and its extension is not checked. Directory entries have an empty
                            // Name and skip both checks.
                            if (!string.IsNullOrWhiteSpace(filename) && filename.HasSpecificCaracters())
                            {
                                invalidFileNamesScorm.Add(file.Name);
                            }
                            else if (!string.IsNullOrWhiteSpace(file.Name))
                            {
                                if (!BusinessCommon.IsInScormWhiteList(file.Name))
                                    invalidExtensionsScorm.Add(file.Name);
                            }
                        }
                        // Only an index file at the archive root counts: "index.html" matches,
                        // "site/index.html" does not.
                        if (file.FullName.Contains("index.") && !file.FullName.Contains("/"))
                        {
                            exists = true;
                        }
                    }
                    if (!exists)
                    {
                        return BusinessResourceManager.GetStaticTranslation("tIframePackageNoIndexFile");
                    }
                    if (invalidFileNamesScorm.Any())
                    {
                        success = false;
                        BusinessEmail.SendScormImportFailed(BusinessCommon.CurrentPMember, zipPath.Split('\\').Last(), invalidFileNamesScorm, string.Empty);
                        return BusinessResourceManager.GetStaticTranslation("tFollowingFileNameNotAllowed") + " : " + string.Join(",", invalidFileNamesScorm);
                    }
                    if (invalidExtensionsScorm.Any())
                    {
                        // Each extension is reported once, so "a.exe", "b.exe" and "c.bat" give
                        // ".exe,.bat".
                        var invalidextension = string.Join(",", invalidExtensionsScorm.Select(x => Path.GetExtension(x)).Distinct().ToList());
                        success = false;
                        BusinessEmail.SendScormImportFailed(BusinessCommon.CurrentPMember, zipPath.Split('\\').Last(), invalidFileNamesScorm, invalidextension);
                        return BusinessResourceManager.GetStaticTranslation("tFollowingExtensionsNotAllowed") + " : " + invalidextension;
                    }

                    // A new package gets a fresh GUID folder name, which is also stored on the
                    // entity and used in the iframe src.
                    var pathDirectory = iframePackage == null ? Guid.NewGuid().ToString() : iframePackage.PathDirectory;
                    var appPath = CfgVar.IFRAME_PACKAGE_PATH_WEB_CONF + pathDirectory + "\\";
                    // The GUID name keeps the set-aside copy from clashing with any existing
                    // package folder.
                    var previousPath = CfgVar.IFRAME_PACKAGE_PATH_WEB_CONF + Guid.NewGuid() + "\\";
                    try
                    {
                        // The previous upload of the same package is set aside, so no stale files
                        // stay and it can be put back when the new one fails.
                        if (Directory.Exists(appPath))
                        {
                            Directory.Move(appPath, previousPath);
                        }
                        // After the move the target no longer exists, so it is created again. On a
                        // first import this creates it for the first time.
                        if (!Directory.Exists(appPath))
                        {
                            Directory.CreateDirectory(appPath);
                        }
                        // This extraction does not overwrite, so any file already in the target
                        // would make it throw. Moving the old content aside first keeps the folder
                        // empty.
                        archive.ExtractToDirectory(appPath);
                        success = true;
                    }
                    catch (Exception e)
                    {
                        success = false;
                        BusinessElmah.Log(e, "");
                        // The old content is restored only when a previous upload was moved aside.
                        // A first import that fails extracting leaves whatever was already
                        // written.
                        if (Directory.Exists(previousPath))
                        {
                            if (Directory.Exists(appPath))
                                Directory.Delete(appPath, true);
                            Directory.Move(previousPath, appPath);
                        }
                        var innerException = e.InnerException == null ? string.Empty : e.InnerException.ToString().Replace("'", " ");
                        return e.Message.Replace("'", " ");
                    }
                    //Verif antimalware
                    var files = Directory.GetFiles(appPath);
                    bool threatFound = false;
                    foreach (string file in files)
                    {
                        // Any result other than isClean counts as a threat, so a scan that cannot
                        // finish also rejects the package.
                        if (BusinessCommon.ScanFileIsClean(file) != ScanResult.isClean)
                            threatFound = true;
                    }

                    
                    if (threatFound)
                    {
                        // The whole extracted folder is removed, leaving no partial package
                        // behind; for a re-import the old content is put back.
                        Directory.Delete(appPath, true);
                        if (Directory.Exists(previousPath))
                            Directory.Move(previousPath, appPath);
                        return BusinessResourceManager.GetStaticTranslation("tThreatHasBeendFoundInScorm") + " : " + string.Join(",", invalidFileNamesScorm);
                    }
                    // Past the scan the new content is kept, so the set-aside copy is deleted for
                    // good.
                    if (Directory.Exists(previousPath))
                        Directory.Delete(previousPath, true);

                    // Reaching this point means extraction succeeded, so whether the package is
                    // new is what decides.
                    if (success && iframePackage == null)
                    {
                        iframePackage = new EntityIframePackage(pathDirectory, fileName, BusinessCommon.CurrentPMember.PMemberId);
                        // Save returns the new id. The entity is then read back so its Id is
                        // available when linking the media item.
                        var res = Save(iframePackage);
                        id = res;
                        iframePackage = Get(id.Value);

                        // A null list from the media service falls through to creating a media
                        // item, as does finding none linked to this package.
                        var media = ServicesMedia.MediaGetAll(null, MediaKind.UploadedMediaIframe)?.Where(x => x.RelationalId == iframePackage.Id.Value).FirstOrDefault();
                        var trashList = BusinessList.GetTrashList(Services.Common.CurrentProjectId);
                        if (media == null)
                        {
                            media = new EntityMedia(iframePackage.Name, MediaKind.UploadedMediaIframe, Services.Common.CurrentPMember.PMemberId, iframePackage.PathDirectory, iframePackage.Id);
                            media.Id = kernel.Media.MediaServices.MediaSave(media);
                        }

                        if (media.Id != null && generateResource)
                        {
                            var templates = ServicesTemplate.TemplateGetAllEnabled();
                            var modalityId = BusinessModality.GetByView("iframemedia");
                            var templateId = BusinessTemplate.GetByView("simpleiframe");
                            var idea = ServicesIdea.GetByMediaId(media.Id.Value);
                            // A new draft resource is made when none is linked to the media, when
                            // its id is not positive, or when it sits in the current project's
                            // trash list.
                            if (idea == null || idea.IdeaId <= 0 || BusinessResource.IsInTrashList(idea.IdeaId, BusinessCommon.CurrentProjectId))
                            {
                                //Save Resource Draft
                                var editorFor = new EditorForResource()
                                {
                                    Languages = new VMDropDownList(BusinessCommon.CurrentCulture),
                                    Title = new VMTextBox(iframePackage.Name),
                                    Published = true,
                                    MediaId = media.Id.Value,
                                    Content = new VMCkeditor("")
                                };
                                idea = BusinessResource.Save(editorFor, null, null, ExtPropDefKind.Idea, BusinessCommon.CurrentPMember);
                                BusinessResource.SetOrDropExtProp("SYS_IsCapsule", "true", idea.IdeaId);
                                BusinessResource.SavePublicationDate(idea.IdeaId);
                            }
                            // The iframe layout is added only once: if the resource already has a
                            // modality, nothing below runs.
                            if (modalityId != null && media.Id > 0 && templateId != null && modalityId.Value > 0 && templateId.Value > 0 && ServicesModality.IdeaModalityGetAll(idea.IdeaId, true).FirstOrDefault() is null)
                            {
                                //Save Iframe Media in modality
                                var doc = new HtmlAgilityPack.HtmlDocument();
                                // This needs a live request, because the view template path is
                                // resolved through HttpContext.Current.
                                doc.Load(HttpContext.Current.Server.MapPath("~/Areas/Studio/Views/Shared/ResourcesTemplate/SimpleIframe.cshtml"));
                                // The XPath matches only a div whose class attribute is exactly
                                // cell_result. If there is none, node is null and the append fails
                                // into the outer catch.
                                var node = doc.DocumentNode.SelectSingleNode("//div[@class='cell_result']");
                                // A padding-bottom of 56.25% is 9/16 of the width, so the iframe
                                // box keeps a 16:9 ratio plus 40px.
                                HtmlNode contentNode = HtmlAgilityPack.HtmlNode.CreateNode("<span><div style=\"position:relative;width:100%;height:0;padding-bottom:calc(56.25% + 40px);\"><iframe allowfullscreen=\"\" style=\"position: absolute; width: 100%; height: 100%; border: solid 1px #333;\" src=\"/iframe_package/" + pathDirectory + "\"></iframe></div></span>");
                                node.AppendChild(contentNode);
                                var documentHtmlConfig = doc.DocumentNode.OuterHtml;
                                // With media 15 and modality 3 the configuration is
                                // [{"mediaId":"15","modalityId":3,"position":0}]. mediaId is
                                // written as a string and modalityId as a number.
                                ServicesModality.IdeaModalitySave(
                                    new EntityIdeaModality(idea.IdeaId,
                                               "[{\"mediaId\":\"" + media.Id.ToString()
                                               + "\",\"modalityId\":" + modalityId.Value
                                               + ",\"position\":0}]", documentHtmlConfig, templateId.Value, Services.Common.CurrentPMember.PMemberId));

                                //Save Resource to My Productions
                                string originalListCode = string.Format("RESOURCE-DRAFT-{0}", idea.IdeaId);
                                // For idea 42 this gets or creates the list coded
                                // "RESOURCE-DRAFT-42", labelled "Draft Idea 42", and adds the
                                // current project member to it.
                                var draftList = BusinessList.GetOrCreateList(BusinessCommon.CurrentProjectId, string.Format("RESOURCE-DRAFT-{0}", idea.IdeaId),
                                    true, Services.Common.CurrentPMember.PMemberId, "Draft Idea " + idea.IdeaId.ToString());
                                if (draftList != null)
                                {
                                    BusinessList.AddProjectMember(BusinessCommon.CurrentPMember.PMemberId, draftList.ListId);
                                }

                                // This property is the link that GetAssociatedCapsule searches on,
                                // so a resource without it is not trashed when the package is
                                // deleted.
                                BusinessResource.SetOrDropExtProp("PackageIframeId", iframePackage.Id.Value.ToString(), idea.IdeaId);
                            }
                        }
                    }
                }

            }
            catch (Exception e)
            {
                // Failures after extraction, such as entity or media saves, end here without
                // removing the extracted folder. The message goes back with its apostrophes
                // replaced by spaces.
                BusinessElmah.Log(e, "");
                var innerException = e.InnerException == null ? string.Empty : e.InnerException.ToString().Replace("'", " ");
                return e.Message.Replace("'", " ");
            }
            return string.Empty;
        }

        /// <summary>
        /// Resources linked to the package are trashed only when they belong to a TrainingCatalog
        /// project. The package itself is only flagged Deleted and saved, and its folder is not
        /// removed here.
        /// </summary>
        public static bool Delete(int id)
        {
            // Delete assoc capsule
            var capsules = GetAssociatedCapsule(id);

            foreach (var capsule in capsules)
            {
                // Null entries from GetAssociatedCapsule are skipped here.
                if (capsule != null && capsule.ProjectKind == ProjectKind.TrainingCatalog)
                {
                    // Supprime la capsule
                    BusinessResource.TrashIt(capsule.IdeaId, capsule.ProjectId);
                }
            }

            // Supprime le package
            var obj = Get(id);
            obj.Deleted = true;
            Save(obj);
            return true;
        }

        /// <summary>
        /// Each idea id that carries this package's id as PackageIframeId is loaded as a full idea,
        /// lazily on enumeration.
        /// </summary>
        public static IEnumerable<EntityIdea> GetAssociatedCapsule(int id)
        {
            return BusinessResource.GetAllByExtValue("PackageIframeId", id.ToString()).Select(x => BusinessResource.Get(x, true));
        }

        public static EntityIframePackage Get(int id)
        {
            return ServicesIframePackage.Get(id);
        }

        public static IEnumerable<EntityIframePackage> GetAll()
        {
            return ServicesIframePackage.GetAll();
        }

        public static int Save(EntityIframePackage entity)
        {
            return ServicesIframePackage.Save(entity);
        }

        public static EntityIframePackage Save(EditorForIframePackage editor)
        {
            if (editor != null)
            {
                // An editor without an entity, or with one that has no Id, is treated as a new
                // package.
                var insert = editor.IframePackage == null || !editor.IframePackage.Id.HasValue;
                if (insert)
                {
                    editor.IframePackage = new EntityIframePackage();
                }
                else
                {
                    // For an update the stored entity is reloaded, so only Name and Code come from
                    // the editor and its other entity fields are dropped.
                    editor.IframePackage = Get(editor.IframePackage.Id.Value);
                }

                // Values are trimmed, and a missing label or code sets the field to null.
                editor.IframePackage.Name = editor.Label?.Value?.Trim();
                editor.IframePackage.Code = editor.Code?.Value?.Trim();
                ServicesIframePackage.Save(editor.IframePackage);

                // The trace records whether the package was created or updated, with its Id.
                new TraceLogManager(insert ? "created" : "updated", "iframepackage", editor.IframePackage.Id, new { editor.IframePackage.Id });

                return editor.IframePackage;
            }
            // A null editor saves nothing and returns null.
            return null;
        }
    }
}
