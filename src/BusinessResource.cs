/*
 * Creates, updates, copies and lists learning resources (ideas) for the back office and member
 * pages, mostly by calling ServicesIdea, ServicesPMember and the kernel objects. Many write paths
 * first clear the per-resource cache keys, either inline or through removeResourceCache, so later
 * Get calls rebuild fresh entities. Copying between a share space and learn spaces runs
 * SendToPortal into DuplicateIdeaFromStudio, which finishes through UpdateResourceFromShare and
 * CreateIllustration. List membership carries state: RESOURCE-DRAFT-{id} lists mark authors and
 * co-authors, the trash list marks deleted resources, and the ETIPI_WaitingRoomResource list holds
 * newly sent copies.
 */
using Business.Batch;
using Entities;
using kernel;
using kernel.Enums;
using Models.Areas.BackOffice.EditorFor;
using mltctrl;
using Newtonsoft.Json;
using Services;
using Socle.DistributedService;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;

namespace Business
{
    /// <summary>
    /// Holds no fields. Many members read the current project or member from BusinessCommon or
    /// Services.Common instead of taking them as parameters, so results depend on the caller's
    /// context.
    /// </summary>
    public static class BusinessResource
    {
        /// <summary>
        /// Vérifie si une autre resource existe avec le même ID externe
        /// </summary>
        /// <param name="ideaId">ID de la resource</param>
        /// <param name="externalId">Chaine de texte correspondant à l'id externe</param>
        /// <returns>Un booléen vrai si la resource est trouvée</returns>
        public static bool Exist(int ideaId, string externalId)
        {
            // When an id is given, the project comes from the stored resource, so an edit is
            // checked against that resource's own project. For a new resource (ideaId 0 or less)
            // the current project is used.
            int? resourceProjectId = null;
            if (ideaId > 0)
            {
                // Get may return null for an unknown id. The null-conditional then leaves
                // resourceProjectId null, and the current project is used instead.
                resourceProjectId = Business.BusinessResource.Get(ideaId)?.ProjectId;
            }

            int projectId = resourceProjectId ?? BusinessCommon.CurrentProjectId;
            var existingResource = ServicesIdea.GetByExtId(projectId, externalId);
            // A match counts only when it is another resource and belongs to the current project.
            // Example: ideaId 12 with externalId X that finds resource 12 itself gives false;
            // finding resource 30 in the current project gives true; a match in another project
            // gives false.
            if (existingResource != null && existingResource.IdeaId != ideaId && existingResource.ProjectId == BusinessCommon.CurrentProjectId)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Créer une resource
        /// </summary>
        /// <param name="idea">Resource</param>
        /// <param name="projectId">ID de l'espace</param>
        /// <param name="title">Titre de la resource</param>
        /// <param name="content">Contenu de la resource</param>
        /// <param name="extLink">lien externe de la resource</param>
        /// <param name="hasStuPerm">Activer ou non le statut de la resource</param>
        /// <param name="hasHliPerm">Mettre ou non la resource à la une</param>
        /// <param name="status">Etat de la resource</param>
        /// <param name="highlighted">Mettre ou non la resource en avant</param>
        /// <param name="creationDate">Date de création de la resource</param>
        /// <param name="author">Auteur de la resource</param>
        /// <param name="idScorm">ID du scorm</param>
        /// <param name="lng">Langue de la resource</param>
        /// <param name="destinations">Destination de la resource</param>
        /// <param name="category">Thème de la resource</param>
        /// <param name="categories">Thèmes de la resource</param>
        /// <param name="sysTag">Modalité de la resource</param>
        /// <param name="displayInCarousel">Afficher la resource dans le carousel ou non</param>
        /// <param name="allowDel">Tags Système</param>
        /// <param name="allowAdd">Tags personnalisés</param>
        /// <param name="keysForm">Champs de saisie dynamiques</param>
        /// <param name="hasSrvPerm">Système de vote</param>
        /// <param name="survey">Activer ou non le sondage</param>
        /// <param name="fileUploadIllustationItems">Illustrations de la resource</param>
        /// <param name="subtitles">Activer ou non les sous-titres</param>
        /// <param name="fileUploadDocumentItems">Documents joints à la resource</param>
        /// <param name="fileUploadDocumentItems2">Documents externes joints à la resource</param>
        /// <param name="hasFilPerm">Activer ou non la gestion du fichier</param>
        /// <param name="ideaId">ID de la resource</param>
        /// <param name="allowComment">Activer ou non les commentaires</param>
        /// <param name="organizationsId">Id des organisations</param>
        /// <param name="extLinkText">Texte du lien</param>
        /// <returns>Retourne un objet resource</returns>
        public static kernel.Idea Save(kernel.Idea idea, int projectId, string title, string content, string extLink, bool hasStuPerm, bool hasHliPerm, string status, bool highlighted, string creationDate, string author, string idScorm, string lng, List<string> destinations, string category, List<string> categories, List<string> competencies, string sysTag, bool displayInCarousel, bool allowDel, bool allowAdd, NameValueCollection keysForm, bool hasSrvPerm, string survey, CuteWebUI.AttachmentItemCollection fileUploadIllustationItems, bool subtitles, CuteWebUI.AttachmentItemCollection fileUploadDocumentItems, CuteWebUI.AttachmentItemCollection fileUploadDocumentItems2, bool hasFilPerm, int ideaId, bool allowComment, bool useIllustration = true, string generatedHtml = "", bool allowPersonalNote = false, bool published = true, string tags = "", string destinationLetter = "E", int? mediaId = null, DateTime? highlightedfrom = null, DateTime? highlightedto = null, List<int> organizationsId = null, string extLinkText = "")
        {
            // Two paths share the tail of the method. A non-null idea is updated field by field; a
            // null idea is created from the arguments. Both then apply organizations, media, the
            // author's organization and the highlight window before the last Update and return.
            if (idea != null)
            {
                // Cached copies keyed by the idea id are removed before any change, so readers
                // rebuild them after this save instead of serving the old state.
                CacheManager<string>.Remove(string.Format("CachedIdea_{0}", idea.IdeaId));
                CacheManager<string>.Remove(string.Format("CachedSpocGetInfo_{0}", idea.IdeaId));
                CacheManager<string>.Remove(string.Format("CachedSpocBeanGetInfo_{0}", idea.IdeaId));
                // title must be non-null here. content is trimmed only when it is present, so a
                // null content stays null and then replaces the stored content.
                title = title.Trim();
                if (!string.IsNullOrEmpty(content))
                {
                    content = content.Trim();
                }

                // Properties are assigned only when they change. The actual write happens at
                // idea.Update further down, after status, highlight, date, author and publish flag
                // are also set.
                if (idea.Title != title)
                {
                    idea.Title = title;
                }

                if (idea.Content != content)
                {
                    idea.Content = content;
                }

                // A null extLink leaves both the link and its text property untouched. A non-null
                // link is trimmed and stored, and SYS_ExternalLink_Text is set from extLinkText or
                // dropped when that text is empty.
                if (extLink != null)
                {
                    extLink = extLink.Trim();
                    if (idea.ExtLink != extLink)
                    {
                        idea.ExtLink = extLink;
                    }

                    if (!string.IsNullOrEmpty(extLinkText))
                    {
                        Services.ServicesIdea.SetExtProp("SYS_ExternalLink_Text", extLinkText, idea.IdeaId);
                    }
                    else
                    {
                        Services.ServicesIdea.DropExtProp("SYS_ExternalLink_Text", idea.IdeaId);
                    }
                }

                // Status and highlight are written only when the caller holds the matching
                // permission flag; otherwise the stored values are kept, whatever status or
                // highlighted say.
                if (hasStuPerm)
                {
                    idea.Status = status;
                }

                if (hasHliPerm)
                {
                    idea.Highlighted = highlighted;
                }

                // creationDate carries only the day in dd/MM/yyyy form. The current hour and
                // minute are appended so ParseExact sees dd/MM/yyyy HH:mm. Any parse failure is
                // swallowed without logging and the old creation date stays.
                if (!string.IsNullOrEmpty(creationDate))
                {
                    try
                    {
                        var h = DateTime.Now;
                        var m = h.ToString("HH:mm");
                        idea.CreationDate = DateTime.ParseExact(creationDate + " " + m, "dd/MM/yyyy HH:mm", null);
                    }

                    catch (Exception)
                    {
                    }
                }

                // author holds a numeric member id. A non-numeric value is logged through
                // BusinessElmah and AuthorId stays unchanged.
                if (!string.IsNullOrEmpty(author))
                {
                    int i = -1;
                    try
                    {
                        i = int.Parse(author);
                        idea.AuthorId = i;
                    }

                    catch (Exception ex)
                    {
                        Business.BusinessElmah.Log(ex);
                    }
                }

                if (!string.IsNullOrEmpty(idScorm))
                {
                    idea.SetExtProp("ScormId", idScorm);
                }

                // This Update persists the scalar fields set above. The steps after it work
                // through calls on idea such as SetExtProp, AddDestination, AddCategory and
                // AddTag.
                idea.Published = published;
                idea.Update();
                // A null or empty lng leaves the property as it is. An lng made only of spaces
                // drops it. Anything else is stored as given, without trimming.
                if (!string.IsNullOrEmpty(lng))
                {
                    if (string.IsNullOrEmpty(lng.Trim()))
                    {
                        idea.DropExtProp("lng");
                    }
                    else
                    {
                        idea.SetExtProp("lng", lng);
                    }
                }

                // Every current destination is removed first, so after this loop the resource has
                // no list destinations unless destinationLetter is L. A row whose list_id cannot
                // be parsed is logged and skipped.
                foreach (DataRow dr in idea.GetDestination().Tables["result"].Rows)
                {
                    try
                    {
                        idea.RemoveDestination(int.Parse(dr["list_id"].ToString()));
                    }

                    catch (Exception ex)
                    {
                        Business.BusinessElmah.Log(ex);
                    }
                }

                // For L each destination id goes through TryParse; values that fail, or are zero
                // or negative, are ignored. Example: the list 4, x, 0 adds only list 4.
                if (destinationLetter == "L")
                {
                    foreach (var destinationId in destinations)
                    {
                        var v = 0;
                        int.TryParse(destinationId, out v);
                        if (v > 0)
                        {
                            idea.AddDestination(v);
                        }
                    }
                }

                // guestaccess is set only for G and dropped for every other letter, so switching a
                // resource from G to L or E removes guest access.
                if (destinationLetter == "G")
                {
                    idea.SetExtProp("guestaccess", "true");
                }
                else
                {
                    idea.DropExtProp("guestaccess");
                }

                // With multi-category off, only the single category argument is used and
                // categories is ignored. With it on, a non-null categories list replaces the whole
                // set and a null one leaves themes alone.
                if (CfgVar.IDEA_MULTICATEGORY != 1)
                {
                    // An empty category leaves the current one alone. A non-numeric one is logged
                    // and yields newId 0, which removes the old category without adding another.
                    // Example: old 5 and category 7 removes 5 and adds 7; category 5 changes
                    // nothing.
                    if (!string.IsNullOrEmpty(category))
                    {
                        int newId = 0;
                        try
                        {
                            newId = int.Parse(category);
                        }

                        catch (Exception ex)
                        {
                            Business.BusinessElmah.Log(ex);
                        }

                        int oldId = idea.GetDefaultCategory();
                        if (newId != oldId)
                        {
                            if (oldId > 0)
                            {
                                idea.RemoveCategory(oldId);
                            }

                            if (newId > 0)
                            {
                                idea.AddCategory(newId);
                            }
                        }
                    }
                }

                else if (categories != null)
                {
                    // All current categories are removed, then each entry of categories is added.
                    // An entry that fails to parse is logged and skipped, so an empty list clears
                    // every category.
                    var ds = idea.GetCategories();
                    if (Utils.IsDataSetValid(ds))
                    {
                        foreach (DataRow dr in ds.Tables[0].Rows)
                        {
                            try
                            {
                                idea.RemoveCategory(int.Parse(dr["tag_id"].ToString()));
                            }

                            catch (Exception ex)
                            {
                                Business.BusinessElmah.Log(ex);
                            }
                        }
                    }

                    foreach (var cId in categories)
                    {
                        try
                        {
                            idea.AddCategory(int.Parse(cId));
                        }

                        catch (Exception ex)
                        {
                            Business.BusinessElmah.Log(ex);
                        }
                    }
                }

                // A non-null competencies list replaces all current competencies; null leaves them
                // untouched. Entries that do not parse are logged and skipped.
                if (competencies != null)
                {
                    kernel.Project p = new kernel.Project(idea.ProjectId);
                    var ds = idea.GetCompetencies();
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        idea.RemoveCompetencies(int.Parse(dr["competencies_id"].ToString()));
                    }

                    foreach (var cId in competencies)
                    {
                        try
                        {
                            idea.AddCompetencies(int.Parse(cId));
                        }

                        catch (Exception ex)
                        {
                            Business.BusinessElmah.Log(ex);
                        }
                    }
                }

                // The system tag follows the single-category rule: empty keeps it, a changed id
                // swaps it, a non-numeric id removes the old one. specialissue is reset only when
                // a new tag is added, from whether the tag label upper-cased equals
                // CfgVar.SPECIAL_ISSUE_SYSTAG.
                if (!string.IsNullOrEmpty(sysTag))
                {
                    int newSysTag = 0;
                    try
                    {
                        newSysTag = int.Parse(sysTag);
                    }

                    catch (Exception ex)
                    {
                        Business.BusinessElmah.Log(ex);
                    }

                    // A failure while reading the current system tags is logged and treated as no
                    // tag (0), so the new tag is then added without removing anything.
                    int oldSysTag = 0;
                    try
                    {
                        var ods = idea.GetSystemTags();
                        if (ods.Count > 0)
                        {
                            oldSysTag = ods[0].SysTagId;
                        }
                    }

                    catch (Exception ex)
                    {
                        Business.BusinessElmah.Log(ex);
                    }

                    if (newSysTag != oldSysTag)
                    {
                        if (oldSysTag > 0)
                        {
                            idea.RemoveTag(oldSysTag, true);
                        }

                        if (newSysTag > 0)
                        {
                            idea.AddTag(newSysTag, true);

                            //dans tous les cas si le label du tag est special issue on met un prop
                            var tag = new kernel.Tag(newSysTag);
                            if (tag.Label.ToUpper() == CfgVar.SPECIAL_ISSUE_SYSTAG)
                            {
                                idea.SetExtProp("specialissue", "true");
                            }
                            else
                            {
                                idea.DropExtProp("specialissue");
                            }
                        }
                    }
                }

                // specialissue_home follows displayInCarousel only for resources that carry
                // specialissue true; for others it is left as stored.
                if (idea.GetExtProp("specialissue") == "true")
                {
                    if (displayInCarousel)
                    {
                        idea.SetExtProp("specialissue_home", "true");
                    }
                    else
                    {
                        idea.DropExtProp("specialissue_home");
                    }
                }

                // allowDel removes every keyword tag before any are added back. Whether an unused
                // tag is also deleted follows CfgVar.IDEA_TAG_DELETEIFNONUSED being 1.
                if (allowDel)
                {
                    var ds = idea.GetTags();
                    foreach (DataRow dr in ds.Tables["result"].Rows)
                    {
                        idea.RemoveTag(int.Parse(dr["tag_id"].ToString()), CfgVar.IDEA_TAG_DELETEIFNONUSED == 1);
                    }
                }

                // Keyword labels come from form keys starting with tag[. A key containing -a holds
                // an existing tag id between the bracket and -a, whose label is looked up; any
                // other tag[ key gives its form value as the label. Example: key tag[12-a] gives
                // cutAt 6 and Substring(4, 2) = 12, so tag 12's label is used.
                if (allowAdd && keysForm != null)
                {
                    var tagList = string.Empty;
                    foreach (string key in keysForm.Keys)
                    {
                        if (key.StartsWith("tag[", StringComparison.Ordinal))
                        {
                            int cutAt = -1;
                            cutAt = key.IndexOf("-a");
                            if (cutAt > 0)
                            {
                                var tf_id = -1;
                                try
                                {
                                    tf_id = int.Parse(key.Substring(4, cutAt - 4));
                                }

                                catch (Exception ex)
                                {
                                    Business.BusinessElmah.Log(ex);
                                }

                                if (tf_id > 0)
                                {
                                    var t = new kernel.Tag(tf_id);
                                    tagList += (string.IsNullOrEmpty(tagList) ? "" : ",") + t.Label;
                                }
                            }

                            else
                            {
                                tagList += (string.IsNullOrEmpty(tagList) ? "" : ",") + keysForm[key];
                            }
                        }
                    }

                    // The collected comma list is split back into labels, and AddTag receives true
                    // only for the last one. Example: three labels get false, false, true in that
                    // order.
                    var tagLabels = tagList.Split(',');
                    var i = 0;
                    var n = tagLabels.Length;
                    foreach (var tagLabel in tagLabels)
                    {
                        idea.AddTag(tagLabel, (n - 1 == i));
                        i++;
                    }
                }

                else if (allowAdd && !string.IsNullOrEmpty(tags))
                {
                    foreach (var tagLabel in tags.Split(',').ToList())
                    {
                        idea.AddTag(tagLabel, true);
                    }
                }

                // With the survey permission and non-empty text, a survey already linked to the
                // idea is reused; otherwise a new one is created in projectId and linked to the
                // idea before choices are added.
                if (hasSrvPerm)
                {
                    var data = survey;
                    if (!string.IsNullOrEmpty(data))
                    {
                        kernel.Survey s;
                        if (idea.IsSurvey)
                        {
                            s = new kernel.Survey(idea.SurveyId);
                        }

                        else
                        {
                            s = new kernel.Survey();
                            s.Create(projectId);
                            s.LinkTo("idea", idea.IdeaId);
                        }

                        // Lines are split on form feed, line feed and carriage return as separate
                        // characters, so CR LF leaves an empty piece that the trim check drops.
                        // Example: Yes, CR, LF, No splits into Yes, empty, No and adds two
                        // choices.
                        var reg = new Regex("[\f\n\r]");
                        var lines = reg.Split(data);
                        foreach (var line in lines)
                        {
                            var ch = line.Trim();
                            if (!string.IsNullOrEmpty(ch))
                            {
                                s.AddChoice(ch);
                            }
                        }
                    }
                }

                if (CfgVar.IDEA_ILLUSTRATION == 1 && fileUploadIllustationItems != null && fileUploadIllustationItems.Count > 0)
                {
                    var fileUploadIllustationItem = fileUploadIllustationItems[0];
                    var destDir = CfgVar.DOC_STORAGE_TEMPDIR;
                    var filename = fileUploadIllustationItem.FileName;
                    var refkey = "I";
                    var localPth = destDir + Utils.GetMD5(refkey + idea.IdeaId) + "-" + filename;
                    if (Business.BusinessCommon.IsInWhiteList(fileUploadIllustationItem.FileName) && !Utils.HasSpecificCaracters(Path.GetFileNameWithoutExtension(fileUploadIllustationItem.FileName)))
                    {
                        fileUploadIllustationItem.CopyTo(localPth);
                        idea.SaveIllustration(localPth);
                        Business.BusinessCommon.ScanFileIsClean(localPth);
                    }
                }

                // Each accepted document gets a Document record owned by the idea's author and
                // linked to the ideaId argument. The upload is moved into the record's storage
                // location only when that folder can be created; the scan runs on the target path
                // either way.
                if (hasFilPerm && fileUploadDocumentItems != null)
                {
                    foreach (CuteWebUI.AttachmentItem fileUploadDocumentItem in fileUploadDocumentItems)
                    {
                        if (Business.BusinessCommon.IsInWhiteList(fileUploadDocumentItem.FileName) && !Utils.HasSpecificCaracters(Path.GetFileNameWithoutExtension(fileUploadDocumentItem.FileName)))
                        {
                            var doc = new kernel.Document();
                            doc.Create(projectId, idea.AuthorId, fileUploadDocumentItem.FileName, fileUploadDocumentItem.FileSize, false);
                            doc.LinkTo("idea", ideaId);
                            if (Utils.CreateFolder(doc.StorageLocation))
                            {
                                fileUploadDocumentItem.MoveTo(doc.StorageLocation + doc.StorageFileName);
                            }

                            Business.BusinessCommon.ScanFileIsClean(doc.StorageLocation + doc.StorageFileName);
                            // The extension is whatever follows the last dot, lower-cased.
                            // Example: report.final.PNG gives png. Images get a tb_ thumbnail and
                            // a pr_ preview in the project's tipi_{projectId} thumbnail folder;
                            // videos are flagged with IsVideo and a video service name on the
                            // document record.
                            var ext = fileUploadDocumentItem.FileName.Substring(fileUploadDocumentItem.FileName.LastIndexOf(".") + 1).ToLower();
                            if (Utils.IsImageExtension(ext))
                            {
                                var dir = CfgVar.THUMBNAIL_STORAGE_PATH + "tipi_" + projectId.ToString() + "\\";
                                Utils.CreateFolder(dir);
                                var orig = doc.StorageLocation + doc.StorageFileName;
                                var thumb = dir + "tb_" + doc.StorageFileName + "." + ext;
                                Utils.ResizeImage(orig, thumb, CfgVar.THUMBNAIL_MAX_WIDTH, CfgVar.THUMBNAIL_MAX_HEIGHT);
                                var preview = dir + "pr_" + doc.StorageFileName + "." + ext;
                                Utils.ResizeImage(orig, preview, CfgVar.PREVIEW_MAX_WIDTH, CfgVar.PREVIEW_MAX_HEIGHT);
                            }

                            else if (Utils.IsVideoExtension(ext))
                            {
                                doc.IsVideo = true;
                                doc.VideoService = "Viddler";
                                doc.Update();
                            }
                        }
                    }
                }

                // allow_comment and allow_personalNote are stored as the string true when enabled
                // and removed when disabled; false is never stored.
                if (!allowComment)
                {
                    idea.DropExtProp("allow_comment");
                }
                else
                {
                    idea.SetExtProp("allow_comment", "true");
                }

                if (!allowPersonalNote)
                {
                    idea.DropExtProp("allow_personalNote");
                }
                else
                {
                    idea.SetExtProp("allow_personalNote", "true");
                }
            }

            else
            {
                // The create path first collects the title, content, categories, tags and author
                // from the arguments, creates the idea, and only then applies tags, categories,
                // surveys and files, since those calls need the new IdeaId.
                var tempTitle = title.Trim();
                if (!string.IsNullOrEmpty(content))
                {
                    content = content.Trim();
                }

                // In single-category mode the lone category is wrapped in a list, so the shared
                // category step below handles both modes.
                if (CfgVar.IDEA_MULTICATEGORY != 1)
                {
                    categories = new List<string> { category };
                }

                var sysTags = sysTag;
                var tagList = string.Empty;
                // Same tag[ key parsing as in the update path; enumerating keysForm directly
                // yields its keys.
                if (keysForm != null)
                {
                    foreach (string key in keysForm)
                    {
                        if (key.StartsWith("tag[", StringComparison.Ordinal))
                        {
                            var cutAt = -1;
                            cutAt = key.IndexOf("-a");
                            if (cutAt > 0)
                            {
                                var tf_id = -1;
                                try
                                {
                                    tf_id = int.Parse(key.Substring(4, cutAt - 4));
                                }

                                catch (Exception ex)
                                {
                                    Business.BusinessElmah.Log(ex);
                                }

                                if (tf_id > 0)
                                {
                                    var t = new kernel.Tag(tf_id);
                                    tagList += (string.IsNullOrEmpty(tagList) ? "" : ",") + t.Label;
                                }
                            }

                            else
                            {
                                tagList += (string.IsNullOrEmpty(tagList) ? "" : ",") + keysForm[key];
                            }
                        }
                    }
                }

                var tagLabels = tagList.Split(',');
                var tempExtLink = extLink;
                idea = new kernel.Idea();
                // memberId stays -1 when author is empty or not numeric; that value is passed to
                // Create and later to each new document.
                var memberId = -1;
                if (!string.IsNullOrEmpty(author))
                {
                    try
                    {
                        memberId = int.Parse(author);
                    }

                    catch (Exception ex)
                    {
                        Business.BusinessElmah.Log(ex);
                    }
                }

                // Create returns the new id. Status, publish flag and highlight are applied only
                // when it is positive, and status here does not depend on hasStuPerm.
                var newIdeaId = idea.Create(projectId, memberId, tempTitle, content);
                if (newIdeaId > 0)
                {
                    if (hasHliPerm)
                    {
                        idea.Highlighted = highlighted;
                    }

                    idea.Status = status;
                    idea.Published = published;
                    idea.Update();
                }

                // The system tag id is parsed with int.Parse, then the specialissue flag is set or
                // dropped from the tag label as in the update path.
                if (!string.IsNullOrEmpty(sysTags))
                {
                    var tagSid = int.Parse(sysTags);
                    idea.AddTag(tagSid, true);

                    //dans tous les cas si le label du tag est special issue on met un prop
                    var tag = new kernel.Tag(tagSid);
                    if (tag.Label.ToUpper() == CfgVar.SPECIAL_ISSUE_SYSTAG)
                    {
                        idea.SetExtProp("specialissue", "true");
                    }
                    else
                    {
                        idea.DropExtProp("specialissue");
                    }
                }

                if (destinationLetter == "L")
                {
                    foreach (var destinationId in destinations)
                    {
                        var v = 0;
                        int.TryParse(destinationId, out v);
                        if (v > 0)
                        {
                            idea.AddDestination(v);
                        }
                    }
                }

                if (destinationLetter == "G")
                {
                    idea.SetExtProp("guestaccess", "true");
                }
                else
                {
                    idea.DropExtProp("guestaccess");
                }

                // Labels from the form win over the tags string: tags is used only when the tag[
                // keys produced no label.
                if (newIdeaId > 0 && !string.IsNullOrEmpty(tagList))
                {
                    var i = 0;
                    var n = tagLabels.Length;
                    foreach (var tagLabel in tagLabels)
                    {
                        idea.AddTag(tagLabel, (n - 1 == i));
                        i++;
                    }
                }
                else if (newIdeaId > 0 && !string.IsNullOrEmpty(tags))
                {
                    foreach (var tagLabel in tags.Split(',').ToList())
                    {
                        idea.AddTag(tagLabel, true);
                    }
                }

                //Categories
                if (categories != null)
                {
                    // Categories are added only if at least one entry is non-blank, which skips a
                    // wrapped empty category. Each entry is then parsed with int.Parse.
                    if (categories.Where(x => !string.IsNullOrWhiteSpace(x)).ToList().Count > 0)
                    {
                        foreach (var cId in categories)
                        {
                            idea.AddCategory(int.Parse(cId));
                        }
                    }
                }

                if (competencies != null && competencies.Count > 0)
                {
                    foreach (var cId in competencies)
                    {
                        idea.AddCompetencies(int.Parse(cId));
                    }
                }

                // The survey text is trimmed before splitting, so survey must be non-null whenever
                // hasSrvPerm is set. The survey is always new on this path.
                if (hasSrvPerm)
                {
                    var data = survey.Trim();
                    if (!string.IsNullOrEmpty(data))
                    {
                        var s = new kernel.Survey();
                        s.Create(projectId);
                        s.LinkTo("idea", idea.IdeaId);
                        var reg = new Regex("[\f\n\r]");
                        var lines = reg.Split(data);
                        foreach (var line in lines)
                        {
                            var ch = line.Trim();
                            if (!string.IsNullOrEmpty(ch))
                            {
                                s.AddChoice(ch);
                            }
                        }
                    }
                }

                // ExtLink is saved with its own Update because Create receives only project,
                // member, title and content.
                if (!string.IsNullOrEmpty(tempExtLink))
                {
                    idea.ExtLink = tempExtLink;
                    idea.Update();
                }

                if (!string.IsNullOrEmpty(idScorm))
                {
                    idea.SetExtProp("ScormId", idScorm);
                }

                if (!string.IsNullOrEmpty(lng))
                {
                    idea.SetExtProp("lng", lng.Trim());
                }

                // On creation CreationDate is set to now; the creationDate argument is not read on
                // this path. A failing Update is logged.
                try
                {
                    idea.CreationDate = DateTime.Now;
                    idea.Update();
                }

                catch (Exception ex)
                {
                    Business.BusinessElmah.Log(ex);
                }

                if (!allowComment)
                {
                    idea.DropExtProp("allow_comment");
                }
                else
                {
                    idea.SetExtProp("allow_comment", "true");
                }

                if (!allowPersonalNote)
                {
                    idea.DropExtProp("allow_personalNote");
                }
                else
                {
                    idea.SetExtProp("allow_personalNote", "true");
                }

                // On creation both illustration and documents depend on hasFilPerm, and the
                // illustration also on useIllustration and a non-empty item list. The single & is
                // the boolean and, which gives the same result as && for these operands.
                if (hasFilPerm)
                {
                    if (CfgVar.IDEA_ILLUSTRATION == 1 & useIllustration && fileUploadIllustationItems.Count > 0)
                    {
                        var fileUploadIllustationItem = fileUploadIllustationItems[0];
                        var destDir = CfgVar.DOC_STORAGE_TEMPDIR;
                        var filename = fileUploadIllustationItem.FileName;
                        var refkey = "I";
                        var localPth = destDir + Utils.GetMD5(refkey + idea.IdeaId) + "-" + filename;
                        if (Business.BusinessCommon.IsInWhiteList(fileUploadIllustationItem.FileName) && !Utils.HasSpecificCaracters(Path.GetFileNameWithoutExtension(fileUploadIllustationItem.FileName)))
                        {
                            fileUploadIllustationItem.CopyTo(localPth);
                            Business.BusinessCommon.ScanFileIsClean(localPth);
                            idea.SaveIllustration(localPth);
                        }
                    }

                    foreach (CuteWebUI.AttachmentItem fileUploadDocumentItem in fileUploadDocumentItems)
                    {
                        if (Business.BusinessCommon.IsInWhiteList(fileUploadDocumentItem.FileName) && !Utils.HasSpecificCaracters(Path.GetFileNameWithoutExtension(fileUploadDocumentItem.FileName)))
                        {
                            var doc = new kernel.Document();
                            doc.Create(projectId, memberId, fileUploadDocumentItem.FileName, fileUploadDocumentItem.FileSize, false);
                            doc.LinkTo("idea", idea.IdeaId);
                            // A document file is moved only when its folder can be created and no
                            // file already exists at the target path; the scan runs only after
                            // such a move.
                            if (Utils.CreateFolder(doc.StorageLocation) && !File.Exists(doc.StorageLocation + doc.StorageFileName))
                            {
                                fileUploadDocumentItem.MoveTo(doc.StorageLocation + doc.StorageFileName);
                                Business.BusinessCommon.ScanFileIsClean(doc.StorageLocation + doc.StorageFileName);
                            }

                            var ext = fileUploadDocumentItem.FileName.Substring(fileUploadDocumentItem.FileName.LastIndexOf(".") + 1).ToLower();
                            if (Utils.IsImageExtension(ext))
                            {
                                var dir = CfgVar.THUMBNAIL_STORAGE_PATH + "tipi_" + projectId.ToString() + "\\";
                                Utils.CreateFolder(dir);
                                var orig = doc.StorageLocation + doc.StorageFileName;
                                var thumb = dir + "tb_" + doc.StorageFileName + "." + ext;
                                Utils.ResizeImage(orig, thumb, CfgVar.THUMBNAIL_MAX_WIDTH, CfgVar.THUMBNAIL_MAX_HEIGHT);
                                var preview = dir + "pr_" + doc.StorageFileName + "." + ext;
                                Utils.ResizeImage(orig, preview, CfgVar.PREVIEW_MAX_WIDTH, CfgVar.PREVIEW_MAX_HEIGHT);
                            }

                            else if (Utils.IsVideoExtension(ext))
                            {
                                doc.IsVideo = true;
                                doc.VideoService = "Viddler";
                                doc.Update();
                            }
                        }
                    }
                }
            }

            // organizationsId, when given, is passed to AddOrganizations with true for the saved
            // idea, on both paths.
            if (organizationsId != null)
            {
                ServicesIdea.AddOrganizations(organizationsId, idea.IdeaId, true);
            }

            if (mediaId.HasValue)
            {
                idea.MediaId = mediaId;
                idea.Update();
            }

            // IdeaOrganizationId records the author's first organization; it stays as stored when
            // the author has none.
            var organizations = ServicesPMember.GetOrganisations(idea.AuthorId);
            if (organizations != null && organizations.Count > 0)
            {
                ServicesIdea.SetExtProp("IdeaOrganizationId", organizations.First().OrganizationId.ToString(), idea.IdeaId);
            }

            // HighlightedFrom and HighlightedTo are always overwritten, so calling without them
            // clears any stored highlight window.
            idea.HighlightedFrom = highlightedfrom;
            idea.HighlightedTo = highlightedto;
            idea.Update();
            return idea;
        }

        /// <summary>
        /// Affiche la communauté
        /// </summary>
        /// <param name="resource">La resource</param>
        /// <param name="projectMemberId">ID du participant</param>
        /// <param name="isAdmin">Est administrateur</param>
        /// <returns>tuple avec l'Id et la condition activée</returns>
        public static (string, bool) DisplayCommunity(EntityIdea resource, int projectMemberId, bool isAdmin)
        {
            // Returns the community id and whether it is shown. Classroom sessions read
            // SYS_EnableCommunity on the resource. Virtual, live and conference sessions search
            // events in order: accepted registrations, OPEN events, events the member teaches,
            // then any event for admins. Any other modality, a disabled feature or a null resource
            // gives an empty id and false.
            if ((FeaturesManager.Community.IsEnabled) && resource != null)
            {
                if (resource?.Modality?.Type == SystemTagType.Session_Classe)
                {
                    // A missing or non-boolean SYS_EnableCommunity parses to false; the id is
                    // returned either way.
                    bool.TryParse(resource.GetExtPropKey("SYS_EnableCommunity"), out bool isEnabled);
                    return (resource.CommunityId, isEnabled);
                }

                if (resource?.Modality?.Type == SystemTagType.Session_Virtuelle || resource?.Modality?.Type == SystemTagType.Session_Live || resource?.Modality?.Type == SystemTagType.Session_Conference)
                {
                    bool enabled = false;
                    string communityId = string.Empty;
                    CommunityCheckRegistered(resource, out enabled, out communityId);
                    // Each later check runs only while none before it enabled the community. Each
                    // check applies the same rule: exactly one matching event must have community
                    // enabled.
                    if (!enabled)
                    {
                        List<EntityIdeaEvent> rs = GetLinkedEvents(resource.IdeaId, false, false, BusinessCommon.CurrentPMember.PMemberId);
                        CommunityCheckOpenEvent(ref enabled, ref communityId, rs);
                        if (!enabled)
                        {
                            CommunityCheckInstructor(ref enabled, ref communityId, rs);
                        }

                        if (!enabled)
                        {
                            CommunityCheckAdmin(ref enabled, ref communityId, rs);
                        }
                    }

                    return (communityId, enabled);
                }
            }

            return (string.Empty, false);
        }

        /// <summary>
        /// Verifie si l'administrateur a une communauté
        /// </summary>
        /// <param name="enabled">true ou false</param>
        /// <param name="communityId">ID de la communauté</param>
        /// <param name="rs">liste des évènements</param>
        private static void CommunityCheckAdmin(ref bool enabled, ref string communityId, List<EntityIdeaEvent> rs)
        {
            // Applies only to the current member when admin. If any event has community enabled,
            // enabled becomes true only when exactly one does, while communityId is taken from the
            // first such event either way. Example: two enabled events give enabled false with the
            // first event's community id.
            if (BusinessCommon.CurrentPMemberIsAdmin)
            {
                if (rs.Any(x => x.CommunityEnabled.GetValueOrDefault()))
                {
                    enabled = rs.Count(x => x.CommunityEnabled.GetValueOrDefault()) == 1;
                    communityId = BusinessEvent.GetExtProp("SYS_CommunityId", rs.FirstOrDefault(x => x.CommunityEnabled.GetValueOrDefault()).EventId);
                }
            }
        }

        /// <summary>
        /// Verifie si le formateur a une communauté
        /// </summary>
        /// <param name="enabled">true ou false</param>
        /// <param name="communityId">ID de la communauté</param>
        /// <param name="rs">liste des évènements</param>
        private static void CommunityCheckInstructor(ref bool enabled, ref string communityId, List<EntityIdeaEvent> rs)
        {
            // Keeps only community-enabled events for which BusinessEvent.IsIntructor is true,
            // then applies the exactly-one rule and takes the id from the first match's
            // SYS_CommunityId.
            var ie = rs.Where(x => x.CommunityEnabled.GetValueOrDefault() && BusinessEvent.IsIntructor(x.EventId));
            if (ie.Any(x => x.CommunityEnabled.GetValueOrDefault()))
            {
                enabled = ie.Count(x => x.CommunityEnabled.GetValueOrDefault()) == 1;
                communityId = BusinessEvent.GetExtProp("SYS_CommunityId", ie.FirstOrDefault(x => x.CommunityEnabled.GetValueOrDefault()).EventId);
            }
        }

        /// <summary>
        /// Verifie si un évenement est ouvert
        /// </summary>
        /// <param name="enabled">true ou false</param>
        /// <param name="communityId">ID de la communauté</param>
        /// <param name="rs">liste des évènements</param>
        private static void CommunityCheckOpenEvent(ref bool enabled, ref string communityId, List<EntityIdeaEvent> rs)
        {
            // Only events typed OPEN are considered. enabled and communityId are overwritten only
            // when at least one of them has community enabled; otherwise the values from the
            // registration check stay.
            var ie = rs.Where(x => x.Type == "OPEN");
            if (ie.Any(x => x.CommunityEnabled.GetValueOrDefault()))
            {
                enabled = ie.Count(x => x.CommunityEnabled.GetValueOrDefault()) == 1;
                communityId = BusinessEvent.GetExtProp("SYS_CommunityId", ie.FirstOrDefault(x => x.CommunityEnabled.GetValueOrDefault()).EventId);
            }
        }

        /// <summary>
        /// Verifie si un évenement a une communauté
        /// </summary>
        /// <param name="resource">La resource</param>
        /// <param name="enabled">true ou false</param>
        /// <param name="communityId">ID de la communauté</param>
        private static void CommunityCheckRegistered(EntityIdea resource, out bool enabled, out string communityId)
        {
            // Only accepted registrations count. enabled needs exactly one of them with community
            // enabled; communityId comes from the first such event's SYS_CommunityId entry and is
            // null when there is none.
            var nev = BusinessEvent.GetResourcesEventsWhenRegistered(resource.IdeaId).Where(x => x.Status == "ACCEPTED").ToList();
            enabled = nev.Count(x => x.CommunityEnabled.GetValueOrDefault()) == 1;
            var ev = nev.FirstOrDefault(x => x.CommunityEnabled.GetValueOrDefault());
            communityId = ev?.MessageExpPropList?.FirstOrDefault(x => x.Key == "SYS_CommunityId")?.Value;
        }

        /// <summary>
        /// Récupère les resources d'un thème
        /// </summary>
        /// <param name="categoryId">ID du thème</param>
        /// <param name="projectMemberId">ID du participant</param>
        /// <returns>Retourne les resources du thème</returns>
        public static IEnumerable<EntityIdea> GetResourceByTagId(int categoryId, int projectMemberId)
        {
            return ServicesIdea.GetAllByCategoryId(categoryId, projectMemberId);
        }

        /// <summary>
        /// Compte les resources d'un thème
        /// </summary>
        /// <param name="categoryId">ID du thème</param>
        /// <param name="projectMemberId">ID du participant</param>
        /// <param name="lng">Langue</param>
        /// <returns>Retourne le nombre de resources du thème</returns>
        public static int CountResourceByTagId(int categoryId, int projectMemberId, string lng)
        {
            return Services.ServicesIdea.CountByCategoryId(categoryId, projectMemberId, lng);
        }

        /// <summary>
        /// Récupère les thèmes d'une resource
        /// </summary>
        /// <param name="ideaId">ID de la resource</param>
        /// <returns>Retourne un tableau de tags</returns>
        public static List<EntityTag> GetCategories(int ideaId)
        {
            return Services.ServicesIdea.GetCategories(ideaId);
        }

        /// <summary>
        /// Supprime un thème d'une resource
        /// </summary>
        /// <param name="tagId">ID du thème</param>
        /// <param name="ideaId">ID de la resource</param>
        public static void RemoveCategory(int tagId, int ideaId)
        {
            Services.ServicesIdea.RemoveCategory(tagId, ideaId, true);
        }

        /// <summary>
        /// Ajoute un thème à une resource
        /// </summary>
        /// <param name="tagId">ID du thème</param>
        /// <param name="ideaId">Idéa ID de la resource</param>
        /// <param name="updateLucene">Mettre à jour la lucene</param>
        public static void AddCategory(int tagId, int ideaId, bool updateLucene = true)
        {
            // The service takes its arguments in the order tag id, flag, idea id, unlike this
            // wrapper.
            Services.ServicesIdea.AddCategory(tagId, updateLucene, ideaId);
        }

        /// <summary>
        /// Récupère le plus de resources vues le mois dernier par ext ID de tag
        /// </summary>
        /// <param name="projectMemberId">ID du participant</param>
        /// <param name="tagExternalId">Ext ID du tag</param>
        /// <param name="rowCount">Nombre de colonnes</param>
        /// <returns>Retourne la récupération lors du code</returns>
        public static IEnumerable<EntityIdea> GetTopViewLastMonthByTagExternalId(int projectMemberId, string tagExternalId, int rowCount)
        {
            // The stored procedure call is built as text. Single quotes in the external id are
            // doubled so the value stays one quoted literal. Example: O'Neil becomes O''Neil. A
            // null external id formats as empty text.
            var ds = Common.ExecuteDataSet(string.Format("exec GetTopViewLastMonthByTagExternalId @ProjectId={0},@ProjectMemberId={1},@ExternalId='{2}', @RowCount={3}", BusinessCommon.CurrentProjectId, projectMemberId, tagExternalId?.Replace("'", "''"), rowCount));
            // Each returned idea_id is turned into an entity through Get. Select is deferred, so
            // Get runs when the caller enumerates, and again on each enumeration.
            var ideaIds = ds?.Tables[0].AsEnumerable().Select(x => x.Field<int>("idea_id"));
            return ideaIds.Select(x => BusinessResource.Get(x));
        }

        /// <summary>
        /// Ajoute un keyword à une resource    
        /// </summary>
        /// <param name="tagId">ID du keyword</param>
        /// <param name="resourceId">ID de la resource</param>
        /// <param name="updateLucene">Mettre à jour la lucene</param>
        public static void AddKeyword(int tagId, int resourceId, bool updateLucene = true)
        {
            Services.ServicesIdea.AddTag(tagId, resourceId, updateLucene);
        }

        /// <summary>
        /// Supprime un keyword d'une resource
        /// </summary>
        /// <param name="tagId">ID du tag</param>
        /// <param name="resourceId">ID de la resource</param>
        /// <param name="deleteIfNotUsed">Supprimer le tag s'il n'est pas utlisé</param>
        public static void RemoveKeyword(int tagId, int resourceId, bool deleteIfNotUsed = true)
        {
            Services.ServicesIdea.RemoveTag(tagId, resourceId, deleteIfNotUsed, true);
        }

        /// <summary>
        /// Créer une resource
        /// </summary>
        /// <param name="projectId">ID de l'espace</param>
        /// <param name="projectMemberId">ID du participant</param>
        /// <param name="title">Titre de la resource</param>
        /// <param name="content">Contenu de la resource</param>
        /// <returns>Retourne une resource</returns>
        public static EntityIdea Create(int projectId, int projectMemberId, string title, string content)
        {
            return Services.ServicesIdea.Create(projectId, projectMemberId, title, content);
        }

        /// <summary>
        /// Récupère les modalités d'une resource
        /// </summary>
        /// <param name="resourceId">ID de la resource</param>
        /// <returns>Retourne les modalités de la resource</returns>
        public static List<EntitySysTag> GetModalities(int resourceId)
        {
            return Services.ServicesIdea.GetSystemTags(resourceId);
        }

        /// <summary>
        /// Récupère un document d'une resource
        /// </summary>
        /// <param name="ideaId">ID de la resource</param>
        /// <returns>Retourne le hub d'une resource</returns>
        public static List<EntityDocument> GetDocumentsWithHub(int ideaId)
        {
            return Services.ServicesIdea.GetDocumentsWithShare(ideaId);
        }

        /// <summary>
        /// Récupère toutes les resources d'un projet
        /// </summary>
        /// <param name="projectId">ID du projet</param>
        /// <returns>Retourne toutes les resources d'un projet</returns>
        public static IEnumerable<EntityIdea> GetAll(int projectId)
        {
            return Services.ServicesIdea.GetAll(projectId);
        }

        /// <summary>
        /// Récupère une ressource sur une ExternalId
        /// </summary>
        /// <param name="key">Clé</param>
        /// <param name="value">Valeur</param>
        /// <param name="projectId">ID de l'espace</param>
        /// <returns>Retourne la récupération lors du code</returns>
        public static EntityIdea GetByExtValue(string key, string value, int? projectId = null)
        {
            return Services.ServicesIdea.GetByExtValue(key, value, projectId);
        }

        /// <summary>
        /// Récupère toutes les resources d'une ExternalId
        /// </summary>
        /// <param name="key">Clé</param>
        /// <param name="value">Valeur</param>
        /// <returns>Génère une collection d'idéa ID</returns>
        public static IEnumerable<int> GetAllByExtValue(string key, string value)
        {
            return ServicesIdea.GetAllByExtValue(key, value);
        }

        /// <summary>
        /// Enregistrement d'une resource
        /// </summary>
        /// <param name="resource">Resource</param>
        public static void Save(EntityIdea resource)
        {
            // Saves with true; the editor Save below passes false and calls UpdateLucene itself.
            Services.ServicesIdea.Save(resource, true);
        }

        /// <summary>
        /// Récupère les données de la resource en mode simple
        /// </summary>
        /// <param name="resourceId">ID de la resource</param>
        /// <returns>Retourne la récupération lors du code</returns>
        public static EntityIdea GetSimple(int resourceId)
        {
            return Services.ServicesIdea.GetSimple(resourceId);
        }

        /// <summary>
        /// Récupère une resource par un code
        /// </summary>
        /// <param name="projectId">ID du projet</param>
        /// <param name="code">Code</param>
        /// <returns>Génère une collection d'idéa ID</returns>
        public static IEnumerable<EntityIdea> GetByCode(int projectId, string code)
        {
            return Services.ServicesIdea.GetByCode(projectId, code);
        }

        /// <summary>
        /// Récupère un autocomplete
        /// </summary>
        /// <param name="projectService">Service du projet</param>
        /// <param name="term">Terme / Mots clés</param>
        /// <param name="kind">Type</param>
        /// <param name="targetId">Cible pour le type Related</param>
        /// <param name="systemTag">Modalité</param>
        /// <returns>Retourne la récupération lors du code</returns>
        public static string GetForAutoComplete(ProjectService projectService, string term, AutoCompleteKind kind, int? targetId, SystemTagType systemTag)
        {
            // Builds autocomplete JSON. One search runs per system tag of the requested type,
            // sorted bestrated, using the trimmed term followed by an asterisk and a space as
            // keywords. The first returned keys are loaded and serialized as objects with id,
            // value and label, where value and label are both the title.
            var results = new List<object>();
            var resources = new List<EntityIdea>();
            var tags = BusinessSearch.GetSystemTags().Where(x => x.Type == systemTag);

            //Hack to search * use space
            var keyList = new List<string>();
            foreach (var tag in tags)
            {
                keyList.AddRange(BusinessSearch.Search(new EntityResourceSearch
                {
                    MemberId = BusinessCommon.CurrentMemberId,
                    ProjectId = BusinessCommon.CurrentProjectId,
                    SystemTag = tag.TagId.ToString(),
                    SortOrder = string.Empty,
                    Keywords = term.Trim() + "* ",
                    Category = string.Empty,
                    TagList = string.Empty,
                    AuthorId = 0,
                    Status = string.Empty,
                    Bookmarked = false,
                    Highlighted = false,
                    ExtendedProperties = false,
                    ExtendedPropertyKey = string.Empty,
                    ExtendedPropertyValue = string.Empty,
                    Sort = "bestrated",
                    ExtPropPublish = null
                }));
            }

            // Take(15) applies across all tag searches in order, so results of the first tags fill
            // the list first. int.Parse expects every returned key to be numeric.
            var ideaKeys = keyList.Take(15).Select(int.Parse).ToList();
            ideaKeys.ForEach(x => resources.Add(BusinessResource.Get(x)));

            resources.ForEach(x =>
            {
                results.Add(new
                {
                    id = x.IdeaId,
                    value = x.Title,
                    label = x.Title
                });
            });

            return JsonConvert.SerializeObject(results);
        }

        /// <summary>
        /// Met en cache les resources d'un participant
        /// </summary>
        /// <param name="projectMemberId">ID du participant</param>
        public static void SetCacheResourcesProjectMember(int projectMemberId)
        {
            // Failures are logged and swallowed, so the caller continues even when the cache was
            // not filled.
            try
            {
                ServicesIdea.SetCacheResourcesProjectMember(projectMemberId);
            }
            catch (Exception e)
            {
                BusinessElmah.Log(e);
            }
        }

        /// <summary>
        /// Récupère une propriété étendue de la ressource d'une resource
        /// </summary>
        /// <param name="extPropKey">Clé de la propriété étendue</param>
        /// <param name="ideaId">ID de la resource</param>
        /// <returns>Retourne la récupération lors du code</returns>
        public static string GetExtProp(string extPropKey, int ideaId)
        {
            return ServicesIdea.GetExtProp(extPropKey, ideaId);
        }

        /// <summary>
        /// Sauvegarde la ressource avec le bon format
        /// </summary>
        /// <param name="IdeaId">Id de la ressource</param>
        /// <param name="Action">Action a effectué</param>
        /// <returns>Id de la resource à update</returns>
        public static int Save(int IdeaId, string Action)
        {
            // No local logic: the result is the int that InvokeClientPostProcess returns for this
            // method, the id and the action.
            return BusinessCommonClient.Instance.InvokeClientPostProcess<int>(
                System.Reflection.MethodBase.GetCurrentMethod(),
                IdeaId,
                new List<object> { Action });
        }

        /// <summary>
        /// Sauvegarde la ressource avec le bon format
        /// </summary>
        /// <param name="editor">Données de la ressource</param>
        /// <param name="request">La requête</param>
        /// <param name="tempData">Données temporaires</param>
        /// <param name="kind">Type de la ressource</param>
        /// <param name="projectMember">Owner de la ressource</param>
        /// <returns>Resource Entity</returns>
        public static EntityIdea Save(EditorForResource editor, HttpRequestBase request, TempDataDictionary tempData, ExtPropDefKind kind, EntityPMember projectMember = null)
        {
            // Without an explicit member the current one is used. The Kind of its project decides
            // below whether the member is swapped for resources owned by another project.
            if (projectMember == null)
            {
                projectMember = BusinessCommon.CurrentPMember;
            }

            var fromProject = BusinessProject.Get(projectMember.ProjectId).Kind;
            if (editor != null)
            {
                bool knowPublishValue = false;

                // The publish flag comes from the first unvalidated publishValue form value when
                // present; text that is not a boolean parses to false. Without that field
                // editor.Published is used.
                if (request?.Unvalidated.Form.GetValues("publishValue") != null && request.Unvalidated.Form.GetValues("publishValue").Any())
                {
                    bool.TryParse(request?.Unvalidated.Form.GetValues("publishValue")[0], out knowPublishValue);
                }
                else
                {
                    knowPublishValue = editor.Published;
                }

                // A missing resource or id 0 means create: trimmed title and content go to
                // ServicesIdea.Create and a created trace is written. Otherwise the resource is
                // reloaded from the service, replacing what the editor held, and an updated trace
                // is written.
                if (editor.Resource == null || editor.Resource.IdeaId == 0)
                {
                    editor.Resource = ServicesIdea.Create(projectMember.ProjectId, projectMember.PMemberId, editor.Title.Value.Trim(), editor.Content.Value?.Trim());
                    new TraceLogManager("created", "idea", editor.Resource.IdeaId, new { sender = "BackOffice", type = kind.ToString(), published = knowPublishValue });
                }
                else
                {
                    editor.Resource = ServicesIdea.Get(editor.Resource.IdeaId);
                    new TraceLogManager("updated", "idea", editor.Resource.IdeaId, new { sender = "BackOffice", type = kind.ToString(), published = knowPublishValue });
                }

                // In a Share project, editing a resource owned by another project swaps
                // projectMember for the same member's membership in that project, so later lists,
                // organizations and culture lookups use it.
                if (fromProject == kernel.Enums.ProjectKind.Share && editor.Resource.ProjectId != projectMember.ProjectId)
                {
                    projectMember = BusinessProjectMember.Get(editor.Resource.ProjectId, projectMember.MemberId);
                }

                // The project list key and all per-resource cache keys are cleared before the
                // writes below.
                CacheManager<string>.Remove(string.Format("CachedProjectResources_{0}", editor.Resource.ProjectId));
                CacheManager<string>.Remove(string.Format("CachedIdea_{0}", editor.Resource.IdeaId));
                CacheManager<string>.Remove(string.Format("CachedIdeaLong_{0}", editor.Resource.IdeaId));
                CacheManager<string>.Remove(string.Format("CachedSpocGetInfo_{0}", editor.Resource.IdeaId));
                CacheManager<string>.Remove(string.Format("CachedSpocBeanGetInfo_{0}", editor.Resource.IdeaId));
                // Title, content and link are taken from the editor on every save, so a null
                // Content or ExternalLink field clears the stored value. ExtId is replaced only by
                // a non-blank value.
                editor.Resource.Title = editor.Title?.Value.Trim();
                editor.Resource.Content = editor.Content?.Value?.Trim();
                editor.Resource.ExtLink = editor.ExternalLink?.Value?.Trim();
                if (!string.IsNullOrWhiteSpace(editor.ExternalId?.Value?.Trim()))
                {
                    editor.Resource.ExtId = editor.ExternalId?.Value?.Trim();
                }

                // The link text is handled only when a link is present; SetOrDropExtProp drops it
                // when the text is blank.
                if (editor.ExternalLink != null && !string.IsNullOrEmpty(editor.ExternalLink.Value) && editor.ExternalLinkText != null)
                {
                    SetOrDropExtProp("SYS_ExternalLink_Text", editor.ExternalLinkText?.Value, editor.Resource.IdeaId);
                }

                if (editor.ShortDescription != null)
                {
                    SetOrDropExtProp("SYS_ShortDescription", editor.ShortDescription?.Value, editor.Resource.IdeaId);
                }

                if (editor.Languages != null)
                {
                    SetOrDropExtProp("lng", editor.Languages.Value, editor.Resource.IdeaId);
                }

                // The modality changes only when the resource does not already have exactly that
                // one system tag. Example: tags {8} with editor 8 changes nothing; tags {8, 9}
                // with editor 8 removes both and adds 8 back.
                if (int.TryParse(editor.SystemTags?.Value, out var _systemTagId))
                {
                    // on vérifie si les modalités proviennent du partage
                    if (editor.Resource.SystemTags.Count != 1 || !editor.Resource.SystemTags.Any(x => x.TagId == _systemTagId))
                    {
                        editor.Resource.SystemTags.ForEach(x =>
                        {
                            ServicesIdea.RemoveTag(x.TagId, editor.Resource.IdeaId, true, true);
                        });
                        ServicesIdea.AddTag(_systemTagId, editor.Resource.IdeaId, true);
                    }
                }

                // A non-null Themes field replaces all themes: each current theme is removed, then
                // each parseable id is added. The false flag is the one AddCategory calls
                // updateLucene; ServicesIdea.UpdateLucene runs once for the resource near the end.
                if (editor.Themes != null)
                {
                    editor.Resource.Themes.ForEach(x =>
                    {
                        ServicesIdea.RemoveCategory(x.TagId, editor.Resource.IdeaId, false);
                    });
                    if (editor.Themes.Values != null)
                    {
                        foreach (string catId in editor.Themes?.Values)
                        {
                            if (int.TryParse(catId, out var iCatId))
                            {
                                ServicesIdea.AddCategory(iCatId, false, editor.Resource.IdeaId);
                            }
                        }
                    }
                }

                // Competencies and keywords follow the same replace-all rule when their field is
                // non-null; keywords arrive as one comma-separated label string.
                if (editor.Competencies != null)
                {
                    editor.Resource.Competencies?.ForEach(x =>
                    {
                        ServicesIdea.RemoveCompetencies(x.CompetenciesId, editor.Resource.IdeaId);
                    });
                    if (editor.Competencies.Values != null)
                    {
                        foreach (var compId in editor.Competencies?.Values)
                        {
                            if (int.TryParse(compId, out var iCompId))
                            {
                                ServicesIdea.AddCompetencies(iCompId, editor.Resource.IdeaId);
                            }
                        }
                    }
                }

                if (editor.Keywords != null)
                {
                    editor.Resource.Keywords?.ForEach(x =>
                    {
                        ServicesIdea.RemoveTag(x.TagId, editor.Resource.IdeaId, true, false);
                    });

                    if (editor.Keywords?.Value != null)
                    {
                        foreach (string keyLabel in editor.Keywords.Value.Split(','))
                        {
                            ServicesIdea.AddTag(keyLabel, editor.Resource.IdeaId, false);
                        }
                    }
                }

                // A false Comment passes an empty string, which SetOrDropExtProp turns into a
                // drop, so allow_comment is stored only as true.
                if (editor.Comment != null)
                {
                    SetOrDropExtProp("allow_comment", editor.Comment.Value ? "true" : string.Empty, editor.Resource.IdeaId);
                }

                if (editor.MandatorySectionForCompletion != null)
                {
                    ServicesIdea.SetExtProp("SYS_NumberSectionForValidation", editor.MandatorySectionForCompletion.Value, editor.Resource.IdeaId);
                }

                if (editor.GenerateCertificate != null)
                {
                    ServicesIdea.SetExtProp("SYS_CERTIFICATE", editor.GenerateCertificate.Value.ToString(), editor.Resource.IdeaId);
                }

                //Hide player
                if (editor.HidePlayer != null)
                {
                    SetOrDropExtProp("SYS_HidePlayer", editor.HidePlayer.Value.ToString(), editor.Resource.IdeaId);
                }

                // Hiding the player content also forces SYS_HidePlayer to true after the
                // HidePlayer block may have set it, so the order of these two blocks decides the
                // final value.
                if (editor.HidePlayerContent != null)
                {
                    SetOrDropExtProp("SYS_HidePlayerContent", editor.HidePlayerContent.Value.ToString(), editor.Resource.IdeaId);
                    if (editor.HidePlayerContent.Value)
                    {
                        SetOrDropExtProp("SYS_HidePlayer", "true", editor.Resource.IdeaId);
                    }
                }

                if (editor.HideResourceTrainingStatus != null)
                {
                    SetOrDropExtProp("SYS_HideResourceTrainingStatus", editor.HideResourceTrainingStatus.Value.ToString(), editor.Resource.IdeaId);
                }

                if (editor.ValidateBeanFromResourceTraining != null)
                {
                    SetOrDropExtProp("SYS_ValidateBeanFromResourceTraining", editor.ValidateBeanFromResourceTraining.Value.ToString(), editor.Resource.IdeaId);
                }

                if (editor.OverwriteLaunchPlayerText != null)
                {
                    ServicesIdea.SetExtProp("SYS_OverwriteLaunchPlayerText", editor.OverwriteLaunchPlayerText.Value, editor.Resource.IdeaId);
                }

                if (editor.WinningPopup != null)
                {
                    ServicesIdea.SetExtProp("SYS_DisplayWinningPopup", editor.WinningPopup.Value.ToString(), editor.Resource.IdeaId);
                }

                if (editor.EnableCapsuleContent != null)
                {
                    ServicesIdea.SetExtProp("SYS_EnableCapsuleContent", editor.EnableCapsuleContent.Value.ToString(), editor.Resource.IdeaId);
                }

                // bool.ToString gives True or False, both non-blank, so SetOrDropExtProp always
                // sets SPOC_IndySections. The explicit drop for false removes it again, leaving
                // the property only when navigation is unrestricted.
                if (editor.UnrestrictedNavigation != null)
                {
                    SetOrDropExtProp("SPOC_IndySections", editor.UnrestrictedNavigation.Value.ToString(), editor.Resource.IdeaId);
                    if (editor.UnrestrictedNavigation.Value == false)
                    {
                        Services.ServicesIdea.DropExtProp("SPOC_IndySections", editor.Resource.IdeaId);
                    }
                }

                if (editor.InfoGoal != null)
                {
                    SetOrDropExtProp("SYS_LearningObjective", editor.InfoGoal.Value, editor.Resource.IdeaId);
                }

                if (editor.InfoStudent != null)
                {
                    SetOrDropExtProp("SYS_TargetAudience", editor.InfoStudent.Value, editor.Resource.IdeaId);
                }

                // SYS_EnableCommunity is stored as True or False. When enabled and no numeric
                // SYS_CommunityId exists yet, a Community project named Community - plus the title
                // is created under the member's project and its id stored; an existing id is kept.
                if (editor.EnableCommunity != null)
                {
                    Services.ServicesIdea.SetExtProp("SYS_EnableCommunity", editor.EnableCommunity.Value.ToString(), editor.Resource.IdeaId);
                    if (editor.EnableCommunity.Value)
                    {
                        int.TryParse(editor.Resource.GetExtPropKey("SYS_CommunityId"), out int cId);
                        if (cId == 0)
                        {
                            var createdProject = BusinessProject.Create(projectMember.MemberId, "Community - " + editor.Title.Value, ProjectKind.Community, projectMember.ProjectId);
                            if (createdProject != null && createdProject.ProjectId > 0)
                            {
                                Services.ServicesIdea.SetExtProp("SYS_CommunityId", createdProject.ProjectId.ToString(), editor.Resource.IdeaId);
                            }
                        }
                    }
                }

                //Destinations
                if (editor.Destinations != null)
                {
                    // Organization destinations are deleted, then list destinations are removed.
                    // With L and without access to all destinations, only lists the member belongs
                    // to are removed and the rest stay; otherwise every list destination is
                    // removed.
                    Services.ServicesIdea.DeleteOrganizations(editor.Resource.IdeaId);
                    if (editor.Resource.Destinations != null && editor.Resource.Destinations.Any())
                    {
                        var myList = ServicesPMember.GetLists(projectMember.PMemberId, false);
                        if (editor.Destinations.SelectedDestination == "L" && FeaturesManager.Admin.HasAccessToAllDestinationInResourceAdmin == false)
                        {
                            foreach (var list in editor.Resource.Destinations.Where(x => myList.Any(y => y.ListId == x.ListId)))
                            {
                                Services.ServicesIdea.RemoveDestination(list.ListId, editor.Resource.IdeaId);
                            }
                        }
                        else
                        {
                            foreach (var list in editor.Resource.Destinations)
                            {
                                Services.ServicesIdea.RemoveDestination(list.ListId, editor.Resource.IdeaId);
                            }
                        }
                    }

                    // guestaccess is dropped and restored only for G. For L, organization
                    // destinations and then list destinations are rebuilt from the form.
                    Services.ServicesIdea.DropExtProp("guestaccess", editor.Resource.IdeaId);
                    if (editor.Destinations?.SelectedDestination == "L")
                    {
                        if (editor.Destinations?.Organizations != null && !string.IsNullOrWhiteSpace(editor.Destinations.Organizations.SelectedOrganizations))
                        {
                            //Save organizations destinations
                            var organizationsId = new List<int>();
                            // Organization ids that do not parse are skipped. Example: 3,x,5 gives
                            // [3, 5].
                            foreach (var v in editor.Destinations.Organizations.SelectedOrganizations.Split(','))
                            {
                                int id;
                                if (int.TryParse(v, out id))
                                {
                                    organizationsId.Add(id);
                                }
                            }

                            SaveIdeaOrganizationsDestination(editor.Resource.IdeaId, organizationsId);
                        }

                        if (editor.Destinations?.List != null && editor.Destinations.List.Values != null)
                        {
                            foreach (var destinationId in editor.Destinations?.List?.Values)
                            {
                                int id;
                                if (int.TryParse(destinationId, out id))
                                {
                                    Services.ServicesIdea.AddDestination(id, editor.Resource.IdeaId);
                                }
                            }
                        }
                    }
                    else if (editor.Destinations?.SelectedDestination == "G")
                    {
                        Services.ServicesIdea.SetExtProp("guestaccess", "true", editor.Resource.IdeaId);
                    }
                }

                //Authors
                SaveAuthors(ref editor);

                //Set resource origin
                if (request != null)
                {
                    // The origin organization is refreshed only when a request is given, from the
                    // author's first organization; an author without one leaves the prop as
                    // stored.
                    var organizations = ServicesPMember.GetOrganisations(editor.Resource.AuthorId);
                    if (organizations != null && organizations.Count > 0)
                    {
                        ServicesIdea.SetExtProp("IdeaOrganizationId", organizations.First().OrganizationId.ToString(), editor.Resource.IdeaId);
                    }
                }

                //Referents
                if (editor.Referents != null)
                {
                    // Referents not already on the resource are emailed before the list is saved;
                    // a non-numeric id parses to 0 and counts as new. A null Values list saves an
                    // empty list, which replaces the stored referents.
                    var referentsId = new List<string>();
                    if (editor.Referents?.Values != null)
                    {
                        referentsId = editor.Referents?.Values;
                        foreach (var v in editor.Referents.Values)
                        {
                            int id;
                            int.TryParse(v, out id);
                            if (!editor.Resource.Referents.Select(x => x.ProjectMemberId).Contains(id))
                            {
                                //send email
                                BusinessEmail.SendToResourceReferent(editor.Resource, Services.Common.CurrentPMember, Services.ServicesPMember.Get(id));
                            }
                        }
                    }

                    Services.ServicesResourceReferents.SaveList(referentsId, editor.Resource.IdeaId);
                }

                try
                {
                    // A new illustration path is one not under thumbnails, spoc_media or spoc and
                    // not containing http. Its last segment is taken as a file in media storage
                    // folder 2 and saved. Example: /upload/tmp/abc.png gives abc.png. A blank
                    // editor path clears the current illustration; known paths keep it. Errors are
                    // logged.
                    if (!string.IsNullOrWhiteSpace(editor.Illustration?.Path) && !editor.Illustration.Path.Contains("/thumbnails/") && !editor.Illustration.Path.Contains("/spoc_media/") && !editor.Illustration.Path.Contains("/spoc/") && !editor.Illustration.Path.ToLower().Contains("http"))
                    {
                        var localpath = editor.Illustration.Path.Split('/', '\\')[editor.Illustration.Path.Split('/', '\\').Length - 1];
                        editor.Resource.Illustration = ServicesIdea.SaveIllustration(CfgVar.MEDIA_STORAGE_PATH + "2" + "\\" + localpath, editor.Resource.IdeaId, editor.Resource.ProjectId);
                    }
                    else if (!string.IsNullOrWhiteSpace(editor.Resource.Illustration))
                    {
                        if (string.IsNullOrWhiteSpace(editor.Illustration?.Path))
                        {
                            editor.Resource.Illustration = string.Empty;
                        }
                    }
                }
                catch (Exception e)
                {
                    BusinessElmah.Log(e);
                }

                try
                {
                    //Video
                    var VideoType = editor.Video?.PathType;
                    var video = editor.Video?.Path;
                    // A video path not under thumbnails and not containing http is treated as an
                    // uploaded file in media folder 1, saved, and typed Local. SYS_Video and
                    // SYS_VideType are then written even when null; errors are logged.
                    if (!string.IsNullOrWhiteSpace(editor.Video?.Path) && !editor.Video.Path.Contains("/thumbnails/") && !editor.Video.Path.ToLower().Contains("http"))
                    {
                        VideoType = BusinessEnums.VideoType.Local.ToString();
                        var localpath = editor.Video.Path.Split('/')[editor.Video.Path.Split('/').Length - 1];
                        video = BusinessCommon.SaveVideo(editor.Resource.IdeaId, editor.Resource.ProjectId, CfgVar.MEDIA_STORAGE_PATH + "1" + "\\" + localpath, "Resources");
                    }

                    Services.ServicesIdea.SetExtProp("SYS_Video", video, editor.Resource.IdeaId);
                    Services.ServicesIdea.SetExtProp("SYS_VideType", VideoType, editor.Resource.IdeaId);
                }
                catch (Exception e)
                {
                    BusinessElmah.Log(e);
                }

                // Highlight dates are converted from the member's culture to yyyyMMdd before
                // parsing; an unparseable or blank date leaves the earlier value. Turning
                // highlight off clears both dates.
                if (editor.Highlighted != null)
                {
                    if (editor.Highlighted.Value)
                    {
                        editor.Resource.Highlighted = editor.Highlighted.Value;
                        if (!string.IsNullOrWhiteSpace(editor.Highlighted.StartDate) && DateTime.TryParseExact(Utils.GetStringDateFromSpecificCulture(editor.Highlighted.StartDate, projectMember.Culture), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d))
                        {
                            editor.Resource.HighlightedFrom = d;
                        }

                        if (!string.IsNullOrWhiteSpace(editor.Highlighted.EndDate) && DateTime.TryParseExact(Utils.GetStringDateFromSpecificCulture(editor.Highlighted.EndDate, projectMember.Culture), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var end))
                        {
                            editor.Resource.HighlightedTo = end;
                        }
                    }
                    else
                    {
                        editor.Resource.Highlighted = false;
                        editor.Resource.HighlightedFrom = null;
                        editor.Resource.HighlightedTo = null;
                    }
                }

                // A missing FreeSession field sets IsSessionLibre back to false.
                editor.Resource.IsSessionLibre = editor.FreeSession != null ? editor.FreeSession.Value : false;

                editor.Resource.Published = knowPublishValue;

                // SYS_PublicationDate is set to today's short date on every save while published
                // and dropped while unpublished.
                if (knowPublishValue)
                {
                    SavePublicationDate(editor.Resource.IdeaId);
                }
                else
                {
                    Services.ServicesIdea.DropExtProp("SYS_PublicationDate", editor.Resource.IdeaId);
                }

                if (editor.MediaId.HasValue)
                {
                    editor.Resource.MediaId = editor.MediaId.Value;
                }

                if (!string.IsNullOrWhiteSpace(editor.Code))
                {
                    editor.Resource.Code = editor.Code;
                }

                // The entity is saved with false; then ext props posted under the
                // dynamicalExtProp. prefix are saved for this kind and copied to the learn
                // resources.
                Services.ServicesIdea.Save(editor.Resource, false);

                BusinessExtPropDef.Save("dynamicalExtProp.", editor.Resource.IdeaId, kind, request, editor.Resource.ProjectId);
                BusinessExtPropDef.SaveExtPropInAllLearnResources(editor.Resource.IdeaId);

                // récupère les pièces jointes temporaires
                if (tempData != null && tempData["Attachments"] != null)
                {
                    // Uploads held in TempData under Attachments are attached to the resource,
                    // then the slot is set to null so a later save does not attach them again.
                    foreach (BusinessFineUpload item in (IEnumerable<BusinessFineUpload>)tempData["Attachments"])
                    {
                        AddAttachment(item, editor.Resource.IdeaId, editor.Resource.ProjectId);
                    }

                    tempData["Attachments"] = null;
                }

                //SummaryHomework
                if (editor.ResourceKind == ResourceKind.SummaryHomework)
                {
                    // For the SummaryHomework kind these four editor fields are read without null
                    // checks, so the form must provide them.
                    ServicesIdea.SetExtProp("SYS_SummayHomeworkMinimalNoteToPass", editor.SummayHomeworkMinimalNoteToPass.Value, editor.Resource.IdeaId);
                    ServicesIdea.SetExtProp("SYS_SummayHomeworkMinimalAuthorizedNote", editor.SummayHomeworkMinimalAuthorizedNote.Value, editor.Resource.IdeaId);
                    ServicesIdea.SetExtProp("SYS_SummayHomeworkCorrectorInstructions", editor.CorrectorInstructions.Value, editor.Resource.IdeaId);
                    ServicesIdea.SetExtProp("SYS_SummayHomeworkRequiredAppraisal", editor.RequiredAppraisal.Value.ToString(), editor.Resource.IdeaId);
                }

                ServicesIdea.UpdateLucene(editor.Resource.IdeaId);

                // The post-process hook is called twice for this method: once with editor, request
                // and temp data, once with no extra arguments; both results are ignored.
                BusinessCommonClient.Instance.InvokeClientPostProcess<EntityIdea>(
                System.Reflection.MethodBase.GetCurrentMethod(),
                editor.Resource,
                new List<object> { editor, request, tempData });
                BusinessCommonClient.Instance.InvokeClientPostProcess<EntityIdea>(
                System.Reflection.MethodBase.GetCurrentMethod(),
                editor.Resource,
                new List<object> {});
            }

            return editor.Resource;
        }

        /// <summary>
        /// Sauvegarde des ID dans la table idea organization destination
        /// </summary>
        /// <param name="resourceId">ID de la ressource</param>
        /// <param name="organizationsId">Liste des ID organisations</param>
        public static void SaveIdeaOrganizationsDestination(int resourceId, List<int> organizationsId)
        {
            // Each organization maps to a destination list found or created by
            // BusinessOrganization; organizations for which no list id comes back are skipped.
            foreach (var organizationId in organizationsId)
            {
                var listId = BusinessOrganization.GetOrCreateOrganizationDestination(organizationId);
                if (listId.HasValue)
                {
                    ServicesIdea.AddDestination(listId.Value, resourceId);
                }
            }
        }

        /// <summary>
        /// Met à jour la ressource externe
        /// </summary>
        /// <param name="resourceId">ID de la ressource</param>
        /// <returns>Retourne vrai si la ressource externe a été mise à jour</returns>
        public static bool SynchronizeExternalResource(int resourceId)
        {
            // True only when the post-process hook returns the same id it was given.
            return (BusinessCommonClient.Instance.InvokeClientPostProcess<int>(
                System.Reflection.MethodBase.GetCurrentMethod(),
                resourceId, new List<object>()) == resourceId);
        }

        /// <summary>
        /// Sauvegarde des auteurs
        /// </summary>
        /// <param name="editor">Éditeur de la ressource</param>
        /// <param name="isLearningPath">Est un Learning path ou non</param>
        public static void SaveAuthors(ref EditorForResource editor, bool isLearningPath = false)
        {
            // save authors
            if (HttpContext.Current != null)
            {
                // Authors are handled only with a request context and in a Share space. For
                // learning paths the spoc's designer list is the perimeter that switched authors
                // and co-authors also join.
                if (BusinessCommon.IsShare)
                {
                    EntityList perimeter = null;
                    if (isLearningPath)
                    {
                        perimeter = BusinessList.Get(ServicesSpoc.Get(editor.Resource.IdeaId).DesignerListId);
                    }

                    // Publish_With records who handed the resource over. Switching sets the new
                    // author, records the current member once, adds both to the perimeter, and
                    // emails the new author outside learning paths. Unchecking while the current
                    // member is the recorded one undoes it: the record is dropped, the switched
                    // author leaves draft and perimeter lists, and authorship returns to the
                    // recorded member.
                    if (FeaturesManager.IsSwitchAuthorEnabled)
                    {
                        int.TryParse(editor.Resource.GetExtPropKey("Publish_With"), out var pubWith);
                        if (editor.SwitchAuthor != null && editor.SwitchAuthor.Value && editor.SwitchAuthorId != 0)
                        {
                            editor.Resource.AuthorId = editor.SwitchAuthorId;
                            if (pubWith == 0)
                            {
                                ServicesIdea.SetExtProp("Publish_With", BusinessCommon.CurrentPMember.PMemberId.ToString(), editor.Resource.IdeaId);
                            }

                            if (perimeter != null && perimeter.ListId > 0)
                            {
                                ServicesList.AddPMember(editor.SwitchAuthorId, perimeter.ListId);
                                ServicesList.AddPMember(BusinessCommon.CurrentPMember.PMemberId, perimeter.ListId);
                            }

                            if (isLearningPath == false)
                            {
                                BusinessEmail.SendMailSwitchAuthor(editor.SwitchAuthorId, editor.Resource);
                            }
                        }
                        else if (pubWith == BusinessCommon.CurrentPMember.PMemberId)
                        {
                            ServicesIdea.DropExtProp("Publish_With", editor.Resource.IdeaId);
                            EntityList list = BusinessList.GetDraftList(editor.Resource.IdeaId);
                            if (list != null)
                            {
                                ServicesList.RemovePMember(editor.SwitchAuthorId, list.ListId);
                            }

                            if (perimeter != null && perimeter.ListId > 0 && editor.SwitchAuthorId > 0)
                            {
                                ServicesList.RemovePMember(editor.SwitchAuthorId, perimeter.ListId);
                            }

                            editor.Resource.AuthorId = pubWith;
                        }

                        //add current member in co-authors
                        if (editor.CoAuthor != null && editor.CoAuthor.Values != null)
                        {
                            // With author switching enabled, the current member is added to the
                            // co-author values, so they stay on the draft list after handing over
                            // authorship.
                            if (!editor.CoAuthor.Values.Contains(BusinessCommon.CurrentPMember.PMemberId.ToString()))
                            {
                                editor.CoAuthor.Values.Add(BusinessCommon.CurrentPMember.PMemberId.ToString());
                            }
                        }
                    }

                    // Co-author values must all be numeric. The draft list is set from the author
                    // and these members, and for learning paths each member is also added to the
                    // perimeter list.
                    if (editor.CoAuthor != null)
                    {
                        List<int> members = new List<int>();
                        if (editor.CoAuthor.Values != null)
                        {
                            members = editor.CoAuthor.Values.Select(int.Parse).ToList();
                        }

                        BusinessStudio.AddUserToDraftList(editor.Resource.IdeaId, editor.Resource.AuthorId, members, true);
                        if (isLearningPath)
                        {
                            foreach (var authorId in members)
                            {
                                ServicesList.AddPMember(authorId, perimeter.ListId);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Envoie le spoc au formateur
        /// </summary>
        /// <param name="spoc">Le spoc</param>
        /// <param name="projectId">ID de l'espace</param>
        /// <param name="author">Auteur</param>
        /// <returns>Envoie le spoc au formateur</returns>
        public static global::spoc.Spoc SendSpocToLearn(EntitySpoc spoc, int projectId, EntityPMember author)
        {
            // Copies the resource record through DuplicateIdeaFromStudio, then builds a spoc on
            // the new idea and copies goal, audience and illustration. Sections are not copied
            // here, unlike DuplicateSpocFromStudio.
            var newSpocIdea = DuplicateIdeaFromStudio(spoc, projectId, author);
            var newSpoc = new global::spoc.Spoc();
            newSpoc.CreateFromIdea(newSpocIdea.IdeaId, false);
            newSpoc.InfoGoal = spoc.InfoGoal;
            newSpoc.InfoStudent = spoc.InfoStudent;
            newSpoc.Illustration = CreateIllustration(CfgVar.SPOCMEDIA_STORAGE_PATH, spoc.Illustration, spoc.ProjectId, projectId);
            // A copy into the same project gets copy_ before its title so it differs from the
            // source.
            if (spoc.ProjectId == projectId)
            {
                newSpoc.Title = "copy_" + newSpoc.Title;
            }

            // The copied system tags are replaced by the project's spoc system tag: the first
            // existing one is removed, then the spoc tag is added. Failures reading or adding are
            // logged and skipped.
            SysTag spocSysTag = new SysTag(newSpoc.ProjectId, CfgVar.SPOC_SYS_TAG);
            int spocSysTagId = spocSysTag.TagId;
            int oldSpocSysTagId = -1;
            try
            {
                List<SysTag> spocSysTags = newSpoc.GetSystemTags();
                if (spocSysTags.Count > 0)
                {
                    oldSpocSysTagId = spocSysTags[0].SysTagId;
                }
            }

            catch (Exception ex)
            {
                BusinessElmah.Log(ex);
            }

            if (oldSpocSysTagId > 0)
            {
                newSpoc.RemoveTag(oldSpocSysTagId, true);
            }

            try
            {
                newSpoc.AddTag(spocSysTagId, false);
            }

            catch (Exception ex)
            {
                BusinessElmah.Log(ex);
            }

            newSpoc.Update();
            return newSpoc;
        }

        /// <summary>
        /// Duplique une ressource Studio
        /// </summary>
        /// <param name="spoc">Le spoc</param>
        /// <param name="projectId">ID de l'espace</param>
        /// <param name="author">Auteur</param>
        /// <returns>Retourne une ressource du studio</returns>
        public static global::spoc.Spoc DuplicateSpocFromStudio(EntitySpoc spoc, int projectId, EntityPMember author)
        {
            var newSpocIdea = DuplicateIdeaFromStudio(spoc, projectId, author);
            var newSpoc = new global::spoc.Spoc();
            newSpoc.CreateFromIdea(newSpocIdea.IdeaId, false);
            newSpoc.InfoGoal = spoc.InfoGoal;
            newSpoc.InfoStudent = spoc.InfoStudent;
            newSpoc.Illustration = CreateIllustration(CfgVar.SPOCMEDIA_STORAGE_PATH, spoc.Illustration, spoc.ProjectId, projectId);
            if (spoc.ProjectId == projectId)
            {
                newSpoc.Title = "copy_" + newSpoc.Title;
            }

            var spocSysTag = new SysTag(newSpoc.ProjectId, CfgVar.SPOC_SYS_TAG);
            var spocSysTagId = spocSysTag.TagId;
            var oldSpocSysTagId = -1;
            try
            {
                var spocSysTags = newSpoc.GetSystemTags();
                if (spocSysTags.Count > 0)
                {
                    oldSpocSysTagId = spocSysTags[0].SysTagId;
                }
            }

            catch (Exception ex)
            {
                BusinessElmah.Log(ex);
            }

            if (oldSpocSysTagId > 0)
            {
                newSpoc.RemoveTag(oldSpocSysTagId, true);
            }

            try
            {
                newSpoc.AddTag(spocSysTagId, false);
            }

            catch (Exception ex)
            {
                BusinessElmah.Log(ex);
            }

            newSpoc.Update();
            // duplicates2quiz maps each source quiz id to its copy, so beans sharing a quiz still
            // share one copy. Example: beans A and B on quiz 42; A creates quiz 90 and records 42
            // to 90, B reuses 90.
            var duplicates2quiz = new Dictionary<int, int>();
            foreach (var section in ServicesSpoc.GetSections(spoc.SpocId))
            {
                // Each section is recreated under the new spoc with the new author as owner,
                // keeping position, dates and description; its illustration is copied into the
                // target project.
                var newSection = ServicesSpocSection.Create(newSpoc.SpocId, section.Title, author.PMemberId);
                newSection.Position = section.Position;
                newSection.AuthorEmail = author.Email;
                newSection.AuthorFName = author.FirstName;
                newSection.AuthorId = author.PMemberId;
                newSection.AuthorLName = author.LastName;
                newSection.CreationAge = section.CreationAge;
                newSection.CreationDate = section.CreationDate;
                newSection.Description = section.Description;
                newSection.Illustration = section.Illustration;
                newSection.LastModificationAge = section.LastModificationAge;
                newSection.LastModificationDate = section.LastModificationDate;
                newSection.Illustration = CreateIllustration(CfgVar.SPOCMEDIA_STORAGE_PATH, section.Illustration, spoc.ProjectId, projectId);
                ServicesSpocSection.Update(newSection);
                // Knowledge objectives keep their original authors, and their illustrations are
                // copied from the thumbnail storage path rather than the spoc media path.
                foreach (var objective in ServicesSpocSection.GetKnowledges(section.SectionId))
                {
                    var newObjective = new global::spoc.SpocKnowledge();
                    newObjective.Create(newSection.SectionId, objective.AuthorId, objective.Title);
                    newObjective.AuthorEmail = objective.AuthorEmail;
                    newObjective.AuthorFName = objective.AuthorFName;
                    newObjective.AuthorLName = objective.AuthorLName;
                    newObjective.CreationDate = objective.CreationDate;
                    newObjective.CreationAge = objective.CreationAge;
                    newObjective.Illustration = CreateIllustration(CfgVar.THUMBNAIL_STORAGE_PATH, objective.Illustration, spoc.ProjectId, projectId);
                    newObjective.LastModificationAge = objective.LastModificationAge;
                    newObjective.LastModificationDate = objective.LastModificationDate;
                    newObjective.Update();
                }

                foreach (var bean in ServicesSpocSection.GetBeans(section.SectionId))
                {
                    // Beans are recreated under the new author but keep IdeaId, so they point at
                    // the same resources as the source beans.
                    var newBean = ServicesSpocBean.Create(newSection.SectionId, author.PMemberId, bean.Title);
                    newBean.AuthorLName = author.LastName;
                    newBean.AuthorFName = author.FirstName;
                    newBean.AuthorEmail = author.Email;
                    newBean.CreationAge = bean.CreationAge;
                    newBean.CreationDate = bean.CreationDate;
                    newBean.CustomParameter = bean.CustomParameter;
                    newBean.DisplayCommunityLink = bean.DisplayCommunityLink;
                    newBean.Duration = bean.Duration;
                    newBean.Introduction = bean.Introduction;
                    newBean.IsSynchronous = bean.IsSynchronous;
                    newBean.IsMission = bean.IsMission;
                    newBean.ValidationNext = bean.ValidationNext;
                    newBean.LastModificationAge = bean.LastModificationAge;
                    newBean.LastModificationDate = bean.LastModificationDate;
                    newBean.CreatedFromIdea = bean.CreatedFromIdea;
                    newBean.Illustration = bean.Illustration;
                    newBean.Position = bean.Position;
                    newBean.IdeaId = bean.IdeaId;
                    newBean.Illustration = CreateIllustration(CfgVar.SPOCMEDIA_STORAGE_PATH, bean.Illustration, spoc.ProjectId, projectId);

                    ServicesSpocBean.Update(newBean);

                    //Copy Quiz
                    if (bean.QuizId > 0 && !duplicates2quiz.ContainsKey(bean.QuizId))
                    {
                        // Reached only for a quiz not copied yet. A bean with QuizId 0 or less
                        // skips both branches, since no such id is ever recorded in the map.
                        var oldQuiz = ServicesSpocQuiz.Get(bean.QuizId);

                        var newOneQuiz = ServicesSpocQuiz.Create(projectId, author.PMemberId, oldQuiz.Title);
                        newBean.QuizId = newOneQuiz.QuizId;
                        duplicates2quiz.Add(bean.QuizId, newOneQuiz.QuizId);
                        ServicesSpocBean.Update(newBean);

                        newOneQuiz.MinCompletionScore = oldQuiz.MinCompletionScore;
                        newOneQuiz.SpocId = newSpoc.SpocId;
                        newOneQuiz.Description = oldQuiz.Description;
                        newOneQuiz.Results = oldQuiz.Results;
                        newOneQuiz.NumberOfQuestions = oldQuiz.NumberOfQuestions;
                        newOneQuiz.CompletionResponseMessaging = oldQuiz.CompletionResponseMessaging;
                        newOneQuiz.DisableRanking = oldQuiz.DisableRanking;
                        newOneQuiz.DisableScore = oldQuiz.DisableScore;
                        newOneQuiz.DisplayQuestionCount = oldQuiz.DisplayQuestionCount;
                        newOneQuiz.DisplayQuestionNumber = oldQuiz.DisplayQuestionNumber;
                        newOneQuiz.PerQuestionResponseAnswers = oldQuiz.PerQuestionResponseAnswers;
                        newOneQuiz.PerQuestionResponseMessaging = oldQuiz.PerQuestionResponseMessaging;
                        newOneQuiz.PreventUnanswered = oldQuiz.PreventUnanswered;
                        newOneQuiz.RandomSortAnswers = oldQuiz.RandomSortAnswers;
                        newOneQuiz.RandomSortQuestions = oldQuiz.RandomSortQuestions;
                        newOneQuiz.CreationDate = oldQuiz.CreationDate;

                        ServicesSpocQuiz.Update(newOneQuiz);

                        // Questions are recreated and attached to the new quiz, then their answers
                        // are copied; an answer whose Create returns null is skipped.
                        foreach (var question in ServicesSpocQuiz.GetQuestions(oldQuiz.QuizId))
                        {
                            var newOneQuestion = ServicesQuizQuestion.Create(author.PMemberId, question.Label);
                            newOneQuestion.CorrectMessage = question.CorrectMessage;
                            newOneQuestion.CreationDate = question.CreationDate;
                            newOneQuestion.ForceCheckBox = question.ForceCheckBox;
                            newOneQuestion.IncorrectMessage = question.IncorrectMessage;
                            newOneQuestion.Label = question.Label;
                            newOneQuestion.SelectAny = question.SelectAny;

                            newOneQuestion.QuizId = newOneQuiz.QuizId;
                            ServicesQuizQuestion.Update(newOneQuestion);
                            ServicesQuizQuestion.AddQuestionToQuiz(newOneQuestion.QuizId, newOneQuestion.QuestionId);

                            foreach (var answer in ServicesQuizQuestion.GetAnswers(question.QuestionId))
                            {
                                var newOneAnswer = ServicesQuizAnswer.Create(newOneQuestion.QuizId);
                                if (newOneAnswer != null)
                                {
                                    newOneAnswer.CreationDate = answer.CreationDate;
                                    newOneAnswer.Label = answer.Label;
                                    newOneAnswer.QuestionId = newOneQuestion.QuestionId;

                                    newOneAnswer.Correct = answer.Correct;
                                    ServicesQuizAnswer.Update(newOneAnswer);
                                }
                            }
                        }
                    }
                    else if (duplicates2quiz.ContainsKey(bean.QuizId))
                    {
                        newBean.QuizId = duplicates2quiz[bean.QuizId];
                        ServicesSpocBean.Update(newBean);
                    }
                }
            }

            return newSpoc;
        }

        /// <summary>
        /// Crée une illustration
        /// </summary>
        /// <param name="path">Sauvegarde le chemin</param>
        /// <param name="illustration">Sauvegarde le nom du fichier avec son extension</param>
        /// <param name="originProjectId">L'ID de l'espace d'origine</param>
        /// <param name="targetProjectId">L'ID de l'espace targeté</param>
        /// <param name="size">Taille par defaut (T1_)</param>
        /// <returns>Retourne une image copiée en fonction de l'image originale</returns>
        public static string CreateIllustration(string path, string illustration, int originProjectId, int targetProjectId, string size = "T1_")
        {
            // Returns the new file name. Sources are tried in order: the origin project's tipi_
            // folder with T1_, T2_ and PR_ variants, then media storage folder 2, then a path
            // containing /media/, which is kept as is. An empty illustration returns empty.
            var newfilename = string.Empty;
            if (!string.IsNullOrEmpty(illustration))
            {
                // On copie le fichier d'illustration
                newfilename = "copy_" + illustration;
                // newfilename already holds copy_ plus the name; more copy_ prefixes are added
                // until no T1_ file of that name exists in the origin folder. Example: pic.png
                // becomes copy_pic.png, or copy_copy_pic.png when T1_copy_pic.png exists there.
                try
                {
                    var origin_dirpth = path + "tipi_" + originProjectId.ToString() + "\\";
                    var dest_dirpth = path + "tipi_" + targetProjectId.ToString() + "\\";
                    string prefix = "T1_";
                    string fileNameWithoutPath = string.Empty;
                    // fileNameWithoutPath keeps only what follows the last slash and then the last
                    // underscore. Example: /media/2/T1_ab_pic.png gives pic.png.
                    try
                    {
                        fileNameWithoutPath = illustration.Split('/')[illustration.Split('/').Length - 1];
                        fileNameWithoutPath = fileNameWithoutPath.Split('_')[fileNameWithoutPath.Split('_').Length - 1];
                    }
                    catch (Exception e)
                    {
                        BusinessElmah.Log(e);
                    }

                    if (System.IO.File.Exists(origin_dirpth + prefix + illustration))
                    {
                        while (System.IO.File.Exists(origin_dirpth + prefix + newfilename))
                        {
                            newfilename = "copy_" + newfilename;
                        }

                        foreach (var s in new string[] { "T1_", "T2_", "PR_" })
                        {
                            Utils.CreateFolder(dest_dirpth);
                            // Each of the three size variants is copied, overwriting a file with
                            // the same name in the target folder.
                            System.IO.File.Copy(origin_dirpth + s + illustration, dest_dirpth + s + newfilename, true);
                        }
                    }
                    else if (System.IO.File.Exists(CfgVar.MEDIA_STORAGE_PATH + "2" + "\\" + prefix + fileNameWithoutPath))
                    {
                        // From media folder 2 only the T1_ file is read, so all three target
                        // variants are copies of it; the returned name is built from the stripped
                        // name.
                        newfilename = "copy_" + fileNameWithoutPath;
                        while (System.IO.File.Exists(CfgVar.MEDIA_STORAGE_PATH + "2" + "\\" + prefix + newfilename))
                        {
                            newfilename = "copy_" + newfilename;
                        }

                        foreach (var s in new string[] { "T1_", "T2_", "PR_" })
                        {
                            Utils.CreateFolder(dest_dirpth);
                            System.IO.File.Copy(CfgVar.MEDIA_STORAGE_PATH + "2" + "\\" + prefix + fileNameWithoutPath, dest_dirpth + s + newfilename, true);
                        }

                        return newfilename;
                    }
                    else if (illustration.ToLower().Contains("/media/"))
                    {
                        newfilename = illustration;
                    }
                }
                catch (Exception e)
                {
                    // When copying fails, the error is logged and the copy_ name computed so far
                    // is still returned.
                    Business.BusinessElmah.Log(e);
                }
            }

            return newfilename;
        }

        /// <summary>
        /// Récupère les ressources de type Learning
        /// </summary>
        /// <param name="shareResourceId">L'ID de la ressource partagée</param>
        /// <param name="learnProjectId">L'ID de la ressources crées</param>
        /// <returns>Retourne une ressource crée</returns>
        public static EntityIdea GetLearnResource(int shareResourceId, int learnProjectId)
        {
            // Copies of a share resource are found by parent id; the first copy in learnProjectId
            // is returned, or null when that project has none.
            var hub = ServicesIdea.GetByParentId(shareResourceId);
            if (hub.Any(x => x.ProjectId == learnProjectId))
            {
                return hub.Where(x => x.ProjectId == learnProjectId).First();
            }

            return null;
        }

        /// <summary>
        /// Met à jour la ressource depuis le partage
        /// </summary>
        /// <param name="shareResource">Resource à modifier</param>
        /// <param name="learnResource">Resource à modifier</param>
        /// <param name="portalResource">Resource à modifier</param>
        /// <returns>Retourne le resultat du service + client</returns>
        public static kernel.Idea UpdateResourceFromShare(EntityIdea shareResource, kernel.Idea learnResource, EntityIdea portalResource)
        {
            // The modality is matched by external id in the learn project. If that tag exists and
            // the learn resource does not already carry exactly it, all system tags are replaced
            // by it.
            if (shareResource.Modality != null && !string.IsNullOrWhiteSpace(shareResource.Modality.ExtId))
            {
                EntityTag tagModality = BusinessModality.GetByExtId(learnResource.ProjectId, shareResource.Modality.ExtId);
                List<EntitySysTag> currentResourceSysTag = ServicesIdea.GetSystemTags(learnResource.IdeaId);
                if (tagModality != null)
                {
                    if (!currentResourceSysTag.Any(x => x.ExtId == shareResource.Modality.ExtId) || currentResourceSysTag.Count != 1)
                    {
                        currentResourceSysTag.ForEach(x =>
                        {
                            ServicesIdea.RemoveTag(x.TagId, learnResource.IdeaId, true, true);
                        });
                        ServicesIdea.AddTag(tagModality.TagId, learnResource.IdeaId, true);
                    }
                }
            }

            // GetMatchingCategory returns ext ids of themes found in both projects; learn themes
            // with those ext ids are removed from the learn resource, so themes that exist only in
            // the learn project survive the sync. Ext ids are quoted with single quotes doubled.
            IEnumerable<string> currentPortalResourceExtIdMatchingSharedResourceThemes = Common.ExecuteDataSet(string.Format("exec GetMatchingCategory {0}, {1}", learnResource.ProjectId, shareResource.ProjectId))?.Tables[0].AsEnumerable().Select(x => x.Field<string>("ext_id"));
            if (currentPortalResourceExtIdMatchingSharedResourceThemes != null && currentPortalResourceExtIdMatchingSharedResourceThemes.Any())
            {
                var currentPortalResourceThemesMatchingSharedResourceThemes = string.Join(",", currentPortalResourceExtIdMatchingSharedResourceThemes.ToList().Select(x => string.Format("'{0}'", x?.Replace("'", "''"))));
                var readOnlyMatchingThemesinPortalResource = Common.ExecuteDataSet(string.Format("select tag_id from Tag where project_id = {0} and ext_id in ({1}) ", learnResource.ProjectId, currentPortalResourceThemesMatchingSharedResourceThemes)).Tables[0].AsEnumerable().Select(x => x.Field<int>("tag_id"));
                portalResource.Themes.Where(x => readOnlyMatchingThemesinPortalResource.Select(y => y).Contains(x.TagId)).ToList().ForEach(x =>
                    {
                        ServicesIdea.RemoveCategory(x.TagId, learnResource.IdeaId, true);
                    });
            }

            // Share themes are then added by ext id; a theme with no counterpart in the learn
            // project is skipped.
            foreach (var category in shareResource.Themes)
            {
                EntityTag tagCategory = BusinessThemes.GetByExtId(learnResource.ProjectId, category.ExtId);
                if (tagCategory != null)
                {
                    ServicesIdea.AddCategory(tagCategory.TagId, learnResource.IdeaId);
                }
            }

            // Keywords follow the same pattern but match by label: shared labels are removed, then
            // every share keyword is added by label.
            IEnumerable<string> matchingKeywords = Common.ExecuteDataSet(string.Format("exec GetMatchingKeywords {0}, {1}", learnResource.ProjectId, shareResource.ProjectId))?.Tables[0].AsEnumerable().Select(x => x.Field<string>("label"));
            if (matchingKeywords != null)
            {
                portalResource.Keywords.Where(x => matchingKeywords.Select(y => y).Contains(x.Label)).ToList().ForEach(x =>
                    {
                        ServicesIdea.RemoveTag(x.TagId, learnResource.IdeaId, true, true);
                    });
            }

            foreach (var keyword in shareResource.Keywords)
            {
                learnResource.AddTag(keyword.Label, true);
            }

            // Every share ext prop is copied; blank values drop the learn prop. Props present only
            // on the learn resource stay.
            ServicesIdea.GetExtProps(shareResource.IdeaId).ForEach(extProp =>
            {
                Business.BusinessResource.SetOrDropExtProp(extProp.Key, extProp.Value, learnResource.IdeaId);
            });

            // The illustration is copied again only when the share name does not contain the learn
            // name with every copy_ removed. Example: learn copy_copy_pic.png reduces to pic.png,
            // which the share name pic.png contains, so nothing is copied.
            var localIllustration = learnResource.Illustration?.Replace("copy_", "");
            var sharedIllustration = shareResource.Illustration;

            if (!string.IsNullOrEmpty(sharedIllustration))
            {
                if (string.IsNullOrEmpty(localIllustration) || !sharedIllustration.Contains(localIllustration))
                {
                    learnResource.Illustration = Business.BusinessResource.CreateIllustration(CfgVar.THUMBNAIL_STORAGE_PATH, shareResource.Illustration, shareResource.ProjectId, learnResource.ProjectId);
                }
            }

            string localVideo = learnResource.GetExtPropKey("SYS_Video");
            string sharedVideo = shareResource.GetExtPropKey("SYS_Video");

            if (!string.IsNullOrEmpty(sharedVideo))
            {
                // The video uses the same containment check. A Local share video is resolved to a
                // server path and saved again for the learn resource; other types keep the share
                // value.
                if (string.IsNullOrEmpty(localVideo) || !sharedVideo.Contains(localVideo))
                {
                    var videtype = shareResource.GetExtPropKey("SYS_VideType");
                    var video = sharedVideo;
                    if (videtype == BusinessEnums.VideoType.Local.ToString())
                    {
                        video = BusinessCommon.SaveVideo(learnResource.IdeaId, learnResource.ProjectId, HttpContext.Current.Server.MapPath(sharedVideo), "Resources");
                    }

                    learnResource.SetExtProp("SYS_Video", video);
                    learnResource.SetExtProp("SYS_VideType", videtype);
                }
            }

            learnResource.Update();
            return learnResource;
        }

        /// <summary>
        /// Duplique une ressource
        /// </summary>
        /// <param name="resourceId">L'ID de la ressource</param>
        /// <returns>Retourne l'ID d'une ressource dupliquée</returns>
        public static int Duplicate(int resourceId)
        {
            // The copy is made in the original's project by the current member, then detached: no
            // ext id, parent 0, unpublished, and - Duplicated after the title. The member is put
            // on a new draft list for it.
            var originalResource = Get(resourceId);
            var dke = DuplicateIdeaFromStudio(Business.BusinessResource.Get(resourceId), originalResource.ProjectId, BusinessCommon.CurrentPMember);
            var duplicatedResource = Get(dke.IdeaId, false);
            duplicatedResource.ExtId = null;
            duplicatedResource.ParentIdeaId = 0;
            duplicatedResource.Published = false;
            duplicatedResource.Title = duplicatedResource.Title + " - Duplicated";
            ServicesIdea.Save(duplicatedResource, true);
            BusinessStudio.AddUserToDraftList(dke.IdeaId, Services.Common.CurrentPMember.PMemberId, new List<int>(), true);
            return dke.IdeaId;
        }

        /// <summary>
        /// Duplique une ressource Studio
        /// </summary>
        /// <param name="idea">Données de l'idea pour duplication</param>
        /// <param name="projectId">Le projet cible</param>
        /// <param name="author">l'Auteur</param>
        /// <param name="targetResource">Resource cible</param>
        /// <param name="forceUpdate">Force la mise à jour</param>
        /// <returns>Retourne le resultat du service + client</returns>
        public static kernel.Idea DuplicateIdeaFromStudio(EntityIdea idea, int projectId, EntityPMember author, EntityIdea targetResource = null, bool forceUpdate = false)
        {
            // Without a target, a new idea is created carrying the source's id as parent, its
            // project and its ext id, and forceUpdate becomes true. With a target, that idea is
            // loaded and overwritten only when forceUpdate is set.
            var duplicatedIdea = new kernel.Idea();
            if (targetResource == null)
            {
                duplicatedIdea.Create(projectId, author.PMemberId, idea.Title, idea.Content);
                duplicatedIdea.ParentIdeaId = idea.IdeaId;
                duplicatedIdea.ParentProjectId = idea.ProjectId;
                duplicatedIdea.ExtId = idea.ExtId;
                forceUpdate = true;
            }
            else
            {
                duplicatedIdea.Load(targetResource.IdeaId);
            }

            if (forceUpdate)
            {
                duplicatedIdea.ExtLink = idea.ExtLink;
                duplicatedIdea.Status = idea.Status;
                duplicatedIdea.Published = idea.Published;
                duplicatedIdea.Content = idea.Content;
                duplicatedIdea.Title = idea.Title;
                duplicatedIdea.Code = idea.Code;

                //GeneratedHtml
                var ideaModalityList = ServicesModality.IdeaModalityGetAll(idea.IdeaId, true);
                // The first modality record of the source, with raw data, generated HTML, template
                // and author, is saved for the copy.
                if (ideaModalityList != null && ideaModalityList.Count > 0)
                {
                    var ideaModalitySource = ideaModalityList.First();
                    ServicesModality.IdeaModalitySave(new EntityIdeaModality(duplicatedIdea.IdeaId, ideaModalitySource.RawData, ideaModalitySource.GeneratedHtml, ideaModalitySource.TemplateId, ideaModalitySource.AuthorId));
                }
            }

            var roh = false;
            // For modules (SYS_IsModule parsing as true) the copy's child links are rebuilt:
            // existing links are deleted, then each child resolves to its learn copy in the target
            // project, or to itself within the same project, and a missing copy is created in the
            // waiting-room list.
            bool.TryParse(ServicesIdea.GetExtProp("SYS_IsModule", idea.IdeaId), out roh);
            if (roh)
            {
                ServicesIdea.SetExtProp("SYS_IsModule", "true", duplicatedIdea.IdeaId);
                var tChildResources = ServicesIdeaLinkedIdea.GetAllById(idea.IdeaId, idea.ProjectId);
                if (tChildResources != null && tChildResources.Count > 0)
                {
                    ServicesIdeaLinkedIdea.DeleteAll(duplicatedIdea.IdeaId);

                    foreach (var childResource in tChildResources.Where(x => x.LinkedIdeaId > 0).ToList())
                    {
                        var learnResource = GetLearnResource(childResource.LinkedIdeaId, duplicatedIdea.ProjectId);
                        if (duplicatedIdea.ProjectId == idea.ProjectId)
                        {
                            learnResource = Get(childResource.LinkedIdeaId);
                        }

                        if (learnResource == null)
                        {
                            learnResource = Get(DuplicateIdeaFromStudio(Business.BusinessResource.Get(childResource.LinkedIdeaId), duplicatedIdea.ProjectId, BusinessProjectMember.Get(duplicatedIdea.AuthorId)).IdeaId);
                            ServicesIdea.AddDestination(BusinessList.GetOrCreateList(projectId, "ETIPI_WaitingRoomResource", true, BusinessCommon.CurrentPMember.PMemberId).ListId, learnResource.IdeaId);
                        }

                        else
                        {
                            // An existing child copy still in the waiting room is refreshed from
                            // its source; otherwise only its title is synced from the source
                            // resource.
                            if (learnResource.Destinations.Any(x => x.ExtId == "ETIPI_WaitingRoomResource"))
                            {
                                DuplicateIdeaFromStudio(Get(childResource.LinkedIdeaId), duplicatedIdea.ProjectId, BusinessProjectMember.Get(duplicatedIdea.AuthorId), learnResource, true);
                            }
                            else
                            {
                                // On met a jour le nom de la ressource learn
                                EntityIdea _eIdea = Get(childResource.LinkedIdeaId, true);
                                if (_eIdea != null)
                                {
                                    EntityIdea _lIdea = GetLearnResource(_eIdea.IdeaId, projectId);
                                    if (_lIdea != null)
                                    {
                                        _lIdea.Title = _eIdea.Title;
                                        BusinessResource.Save(_lIdea);
                                    }
                                }
                            }
                        }

                        // Each link keeps the child's position and section data and points to the
                        // learn copy.
                        ServicesIdeaLinkedIdea.Save(new EntityLinkedIdea(duplicatedIdea.IdeaId, learnResource.IdeaId, childResource.Position, duplicatedIdea.ProjectId, childResource.SectionIdeaId, childResource.SectionPosition));
                    }
                }
            }

            if (forceUpdate)
            {
                // With forceUpdate the copy is finished by UpdateResourceFromShare, which syncs
                // modality, themes, keywords, ext props and media, and that result is returned.
                return UpdateResourceFromShare(idea, duplicatedIdea, Get(duplicatedIdea.IdeaId));
            }

            return duplicatedIdea;
        }

        /// <summary>
        /// Envoyer la resource à l'espace learn
        /// </summary>
        /// <param name="hubResourceId">ID de la resource du partage</param>
        /// <param name="targetProjectId">Espace cible</param>
        /// <returns>Retournez la création d'une nouvelle resource dans l'espace learn</returns>
        public static int? SendToPortal(int hubResourceId, int targetProjectId)
        {
            // Returns the id of the learn copy, or null without the permission or without a
            // membership of the current member in the target project. The
            // InheritShareInternalResourceChanges feature decides whether an existing copy is
            // overwritten.
            bool inheritChanges = Features.Instance.IsEnabled("InheritShareInternalResourceChanges", targetProjectId);

            var duplicateResult = false;
            var justCreated = false;
            int? resultId = null;
            if (BusinessCommon.HasPermission("SLP", "MNG"))
            {
                EntityPMember projectMember = ServicesPMember.Get(ServicesMember.GetProjectMemberId(targetProjectId, Services.Common.CurrentMember.MemberId));
                if (projectMember != null)
                {
                    EntityIdea learnResource = GetLearnResource(hubResourceId, targetProjectId);
                    if (learnResource == null)
                    {
                        justCreated = true;
                    }

                    if (learnResource != null && learnResource.IdeaId > 0)
                    {
                        // A copy found in the trash is erased by EraseResourceData, then
                        // overwritten as if new and put back in the waiting room.
                        if (IsInTrashList(learnResource.IdeaId, learnResource.ProjectId))
                        {
                            BusinessCommon.ExecuteNonQuery(
                                string.Format(
                                    "exec EraseResourceData @ResourceId = {0}",
                                    learnResource.IdeaId));
                            duplicateResult = true;
                            inheritChanges = true;
                        }
                    }

                    EntityIdea shareResource = Business.BusinessResource.Get(hubResourceId);
                    resultId = (DuplicateIdeaFromStudio(shareResource, targetProjectId, projectMember, learnResource, inheritChanges).IdeaId);

                    // For spoc resources a spoc record is built on the copy with goal, audience
                    // and illustration, and copy_ is added to the title within the same project.
                    if (BusinessSpoc.IsSpoc(hubResourceId))
                    {
                        EntitySpoc sSpoc = ServicesSpoc.Get(hubResourceId);
                        global::spoc.Spoc lSpoc = new global::spoc.Spoc();
                        lSpoc.CreateFromIdea(resultId.Value, false);
                        lSpoc.InfoGoal = sSpoc.InfoGoal;
                        lSpoc.InfoStudent = sSpoc.InfoStudent;
                        lSpoc.Illustration = CreateIllustration(CfgVar.SPOCMEDIA_STORAGE_PATH, sSpoc.Illustration, sSpoc.ProjectId, targetProjectId);
                        if (sSpoc.ProjectId == targetProjectId)
                        {
                            lSpoc.Title = "copy_" + lSpoc.Title;
                        }

                        lSpoc.Update();
                    }

                    if (justCreated || duplicateResult)
                    {
                        SetToWaitingRoomDestination(resultId.Value, targetProjectId, projectMember.PMemberId);
                    }

                    string action = string.Empty;
                    if (justCreated)
                    {
                        action = "create";
                    }

                    // The hook is called with create only for new copies, then once more in every
                    // case with no arguments.
                    if (resultId.Value > 0 && justCreated == true)
                    {
                        //refresh Learning Path
                        BusinessCommonClient.Instance.InvokeClientPostProcess<int>(
                            System.Reflection.MethodBase.GetCurrentMethod(),
                            resultId.Value, new List<object> { action });
                    }

                    //refresh Learning Path
                    BusinessCommonClient.Instance.InvokeClientPostProcess<int>(
                        System.Reflection.MethodBase.GetCurrentMethod(),
                        resultId.Value, new List<object> { });

                    new TraceLogManager("sentToLearn", "idea", targetProjectId, new { targetProjectId = targetProjectId, currentProjectId = BusinessCommon.CurrentProjectId });
                }
            }

            return resultId;
        }

        /// <summary>
        /// Envoie la ressource du partage vers l'espace cible
        /// </summary>
        /// <param name="hubResourceId">L'ID de la ressource du partage</param>
        /// <param name="targetProjectId">L'espace cible</param>
        /// <param name="author">L'auteur de la ressource</param>
        /// <param name="forceUpdate">Force la mise à jour de la ressource</param>
        /// <returns>Retourne la récupération lors du code</returns>
        public static EntityIdea SendToPortal(int hubResourceId, int targetProjectId, EntityPMember author, bool forceUpdate)
        {
            // Unlike the permission-checked overload, this one always copies for the given author.
            // A new copy goes to the waiting room, and the copy is taken off the trash list either
            // way.
            EntityIdea studioResource = ServicesIdea.Get(hubResourceId);
            var learnRource = GetLearnResource(hubResourceId, targetProjectId);
            var DuplicatedIdea = DuplicateIdeaFromStudio(studioResource, targetProjectId, author, learnRource, forceUpdate);
            if (learnRource == null)
            {
                ServicesIdea.AddDestination(BusinessList.GetOrCreateList(DuplicatedIdea.ProjectId, "ETIPI_WaitingRoomResource", true, DuplicatedIdea.AuthorId).ListId, DuplicatedIdea.IdeaId);
            }

            learnRource = Get(DuplicatedIdea.IdeaId);
            BusinessList.RemoveIdeaFromTrashList(learnRource.IdeaId, targetProjectId);

            new TraceLogManager("sentToLearn", "idea", learnRource.IdeaId, new { hub = learnRource.IdeaId, edo = studioResource.IdeaId });
            return learnRource;
        }

        /// <summary>
        /// Sauvegarder la date de publication
        /// </summary>
        /// <param name="id">ID de la resource</param>
        public static void SavePublicationDate(int id)
        {
            // The date uses the server culture's short date format, which SYS_PublicationDate
            // readers must parse accordingly.
            ServicesIdea.SetExtProp("SYS_PublicationDate", DateTime.Now.ToShortDateString(), id);
        }

        /// <summary>
        /// Supprime une ressource (déplacement dans la corbeille)
        /// </summary>
        /// <param name="resourceId">ID de la resource</param>
        /// <param name="projectId">ID de l'espace</param>
        /// <param name="projectMemberId">ID du participant</param>
        /// <returns>Supprime une ressource (déplacement dans la corbeille)</returns>
        public static bool Delete(int resourceId, int projectId, int projectMemberId = 0)
        {
            // Moving to trash replaces all destinations with the trash list, so only that list
            // remains. The draft list ext id changes from RESOURCE-DRAFT-{id} to
            // RESOURCE-DELETE-{id}, which GetPublishedOrDraftResources no longer matches. Example:
            // RESOURCE-DRAFT-17 becomes RESOURCE-DELETE-17.
            ServicesIdea.GetDestination(resourceId).ForEach(x => ServicesIdea.RemoveDestination(x.ListId, resourceId));
            ServicesIdea.AddDestination(BusinessList.GetTrashList(projectId, projectMemberId).ListId, resourceId);
            string draftExtId = string.Format("RESOURCE-DRAFT-{0}", resourceId);
            var draftList = ServicesList.GetByExtId(projectId, draftExtId);
            if (draftList != null)
            {
                draftList.ExtId = draftList.ExtId.Replace("DRAFT", "DELETE");
                ServicesList.Save(draftList);
            }

            ServicesIdea.DropExtProp("guestaccess", resourceId);
            removeResourceCache(resourceId);
            var r = ServicesIdea.GetSimple(resourceId);
            // Copies that have a parent id also notify the post-process hook with delete. The
            // method always returns true.
            if (r.ParentIdeaId.HasValue)
            {
                BusinessCommonClient.Instance.InvokeClientPostProcess<int>(
                    System.Reflection.MethodBase.GetCurrentMethod(), resourceId, new List<object> { "delete" });
            }

            new TraceLogManager("deleted", "idea", resourceId, new { title = r?.Title });
            return true;
        }

        /// <summary>
        /// Met à jour la ressource favoris
        /// </summary>
        /// <param name="idea">La resource / idea</param>
        /// <returns>Nouvelle ressource mise en favoris</returns>
        public static object Bookmarked(EntityIdea idea)
        {
            // Mark toggles the favorite and returns the new state, which picks the trace event,
            // the icon and the localized title returned to the caller.
            bool bookmarked = ServicesIdea.Mark(Services.Common.CurrentPMember.PMemberId, idea.IdeaId);
            if (bookmarked)
            {
                new TraceLogManager("bookmarked", "idea", idea.IdeaId);
            }
            else
            {
                new TraceLogManager("unbookmarked", "idea", idea.IdeaId);
            }

            string img = bookmarked ? "ic_menu_favorite_selected.png" : "ic_menu_favorite.png";
            string title = Services.Common.GetLocString(bookmarked ? "tFavIdea" : "tNonFavIdea");
            removeResourceCache(idea.IdeaId);
            return new { ImageUrl = Services.Common.ImageFolder() + img, ImageTitle = title, Bookmarked = bookmarked };
        }

        /// <summary>
        /// Met à jour la ressource notification
        /// </summary>
        /// <param name="idea">La resource / idea</param>
        /// <returns>Nouvelle ressource mise en notifications</returns>
        public static object Notify(EntityIdea idea)
        {
            // Notify toggles the reminder; the returned object carries the icon and title for the
            // new state.
            bool notify = ServicesIdea.Notify(Services.Common.CurrentPMember.PMemberId, idea.IdeaId);

            string img = notify ? "ic_menu_reminder_selected.png" : "ic_menu_reminder.png";
            string title = Services.Common.GetLocString(notify ? "tNotifyOn" : "tNotifyOff");
            removeResourceCache(idea.IdeaId);
            return new { ImageUrl = Services.Common.ImageFolder() + img, ImageTitle = title };
        }

        /// <summary>
        /// Vote pour une ressource
        /// </summary>
        /// <param name="idea">La resource / idea</param>
        /// <param name="value">Valeur du vote</param>
        /// <returns>Vote enregistré sur la ressource mise à jour</returns>
        public static double Vote(EntityIdea idea, int value)
        {
            // The rate is read back after the cache is cleared, so it reflects this vote.
            ServicesIdea.AddVote(Services.Common.CurrentPMember.PMemberId, value, idea.IdeaId);
            new TraceLogManager("rated", "idea", idea.IdeaId, new { rate = value.ToString() });
            removeResourceCache(idea.IdeaId);
            return ServicesIdea.Get(idea.IdeaId).Rate;
        }

        /// <summary>
        /// Commente une ressource
        /// </summary>
        /// <param name="idea">La resource / idea</param>
        /// <param name="comment">Le commentaire</param>
        public static void Comment(EntityIdea idea, string comment)
        {
            // The trace keeps the comment as text converted from HTML by Utils.htm2txt.
            ServicesIdea.AddComment(idea.IdeaId, Services.Common.CurrentPMember.PMemberId, comment);
            new TraceLogManager("commented", "idea", idea.IdeaId, new { comment = Utils.htm2txt(comment) });
            removeResourceCache(idea.IdeaId);
        }

        /// <summary>
        /// Vérifier si la ressource est dans la corbeille
        /// </summary>
        /// <param name="id">ID de la resource</param>
        /// <param name="projectId">ID de l'espace</param>
        /// <param name="projectMemberId">ID du participant</param>
        /// <returns>Retourne vrai ou faux</returns>
        public static bool IsInTrashList(int id, int projectId, int? projectMemberId = null)
        {
            // A null member id becomes 0 for the trash list lookup.
            var trash = BusinessList.GetTrashList(projectId, projectMemberId.GetValueOrDefault());
            return ServicesIdea.GetDestination(id).Any(x => x.ListId == trash.ListId);
        }

        /// <summary>
        /// Envoie la ressource dans la corbeille
        /// </summary>
        /// <param name="id">ID de la resource</param>
        /// <param name="projectId">ID de l'espace</param>
        public static void TrashIt(int id, int projectId)
        {
            // Unlike Delete, this adds the trash list without removing the other destinations.
            var trash = BusinessList.GetTrashList(projectId);
            BusinessList.AddResource(trash.ListId, id);
        }

        /// <summary>
        /// Ajoute la ressource en waiting room
        /// </summary>
        /// <param name="id">ID de la resource</param>
        /// <param name="projectId">ID de l'espace</param>
        /// <param name="projectMemberId">ID du participant</param>
        public static void SetToWaitingRoomDestination(int id, int projectId, int? projectMemberId = null)
        {
            // The waiting-room list is fetched or created by its ext id with true; a null member
            // id becomes 0.
            var waitingRoom = BusinessList.GetOrCreateList(projectId, "ETIPI_WaitingRoomResource", true, projectMemberId.GetValueOrDefault());
            BusinessList.AddResource(waitingRoom.ListId, id);
        }

        /// <summary>
        /// Publier ou dépublier une ressource
        /// </summary>
        /// <param name="id">ID de la resource</param>
        /// <param name="publish">true ou false</param>
        public static void PublishOrUnpublish(int id, bool publish)
        {
            // Only an idea that loads with a positive id is changed; an unknown id does nothing
            // and clears no cache.
            var idea = new kernel.Idea(id);
            if (idea != null && idea.IdeaId > 0)
            {
                idea.Published = publish;
                idea.Update();
                removeResourceCache(id);
            }
        }

        /// <summary>
        /// Récupère les ressources d'un évènement par status
        /// </summary>
        /// <param name="ideaId">ID de la resource</param>
        /// <param name="upcomingOnly">Filtre avec les ressources à venir</param>
        /// <param name="highlightedOnly">Filtre avec les ressources en avant</param>
        /// <param name="projectMemberId">ID du participant</param>
        /// <param name="status">Status de la resource</param>
        /// <returns>Retourne les événements avec ce status</returns>
        public static List<EntityIdeaEvent> GetLinkedEventsByStatus(int ideaId, bool upcomingOnly, bool highlightedOnly, int projectMemberId, string status)
        {
            return ServicesPMember.GetIdeaEvents(ideaId, status, upcomingOnly, highlightedOnly, projectMemberId);
        }

        /// <summary>
        /// Récupère les ressources d'un évènement
        /// </summary>
        /// <param name="ideaId">Id de la ressource</param>
        /// <param name="upcomingOnly">Filtre à venir</param>
        /// <param name="highlightedOnly">Filtre le mis en avant</param>
        /// <param name="projectMemberId">L'id du projet membre</param>
        /// <returns>Retourne la liste d'ideaEvent</returns>
        public static List<EntityIdeaEvent> GetLinkedEvents(int ideaId, bool upcomingOnly, bool highlightedOnly, int projectMemberId)
        {
            // Same call as GetLinkedEventsByStatus with an empty status.
            return ServicesPMember.GetIdeaEvents(ideaId, string.Empty, upcomingOnly, highlightedOnly, projectMemberId);
        }

        /// <summary>
        /// Récupère les ressources d'un évènement sans ses destinations
        /// </summary>
        /// <param name="ideaId">Id de la ressource</param>
        /// <param name="upcomingOnly">Filtre à venir</param>
        /// <param name="highlightedOnly">Filtre le mis en avant</param>
        /// <param name="projectMemberId">L'id du projet membre</param>
        /// <returns>Retourne la liste d'ideaEvent</returns>
        public static List<EntityIdeaEvent> GetLinkedEventsWithoutDestinations(int ideaId, bool upcomingOnly, bool highlightedOnly, int projectMemberId)
        {
            return ServicesPMember.GetIdeaEventsWithoutDestinations(ideaId, string.Empty, upcomingOnly, highlightedOnly, projectMemberId);
        }

        /// <summary>
        /// Récupère la liste des ressources en favoris
        /// </summary>
        /// <param name="projectMemberId">ID du participant</param>
        /// <returns>Retourne la liste des ressources en favoris</returns>
        public static List<EntityIdea> GetBookmarked(int projectMemberId)
        {
            // Favorites and commented lists both come from the member portfolio by name and are
            // mapped to entities by MapIdeaDeletages.
            return ServicesIdea.MapIdeaDeletages(ServicesPMember.GetPortfolio("fav", projectMemberId));
        }

        /// <summary>
        /// Récupère la liste des ressources commentées récemment
        /// </summary>
        /// <param name="projectMemberId">ID du participant</param>
        /// <returns>Retourne la liste des ressources commentées récemment</returns>
        public static List<EntityIdea> GetCommented(int projectMemberId)
        {
            return ServicesIdea.MapIdeaDeletages(ServicesPMember.GetPortfolio("commented", projectMemberId));
        }

        /// <summary>
        /// Récupère les données d'une resource avec son Id
        /// </summary>
        /// <param name="id">ID de la resource</param>
        /// <param name="enableCache">Activer le cache</param>
        /// <returns>Retourne la recupeération lors du code</returns>
        public static EntityIdea Get(int id, bool enableCache = true)
        {
            return ServicesIdea.Get(id, enableCache);
        }

        public static EntityIdea GetByExtId(int projectId, string externalId)
        {
            return ServicesIdea.GetByExtId(projectId, externalId);
        }

        /// <summary>
        /// Récupère la class type d'une resource
        /// </summary>
        /// <param name="resource">Resource</param>
        /// <param name="resourceKind">Type de kind de la resource</param>
        /// <returns>Retourne le type de class de la resource en fonction d'un kind</returns>
        public static ExtPropDefKind GetKind(EntityIdea resource, ResourceKind? resourceKind)
        {
            // An explicit Spoc, Event, Book or Homework kind wins. Otherwise the stored resource's
            // ext props are checked in the order capsule, module, spoc, book, and Idea is the
            // default.
            var kind = kernel.Enums.ExtPropDefKind.Idea;

            // si j'ai indiqué un resource kind particulier
            // on force l'extprop a utiliser. Cas pour la création
            // sinon on cherche si la ressource créé est une capsule ou un module et on set le bon type
            if (resourceKind == ResourceKind.Spoc)
            {
                return ExtPropDefKind.Spoc;
            }
            else if (resourceKind == ResourceKind.Event)
            {
                return ExtPropDefKind.Event;
            }
            else if (resourceKind == ResourceKind.Book)
            {
                return ExtPropDefKind.Book;
            }
            else if (resourceKind == ResourceKind.Homework)
            {
                return ExtPropDefKind.Homework;
            }
            else if (resource != null && resource.IdeaId > 0)
            {
                var isCapsule = false;
                // bool.TryParse succeeds for true and false alike, so any boolean value selects
                // the kind. Example: SYS_IsModule set to False still returns Scenario unless
                // SYS_IsCapsule parses first.
                if (bool.TryParse(ServicesIdea.GetExtProp("SYS_IsCapsule", resource.IdeaId), out isCapsule))
                {
                    return ExtPropDefKind.Idea;
                }

                var isSceneario = false;
                if (bool.TryParse(ServicesIdea.GetExtProp("SYS_IsModule", resource.IdeaId), out isSceneario))
                {
                    return ExtPropDefKind.Scenario;
                }

                var isSpoc = false;
                if (bool.TryParse(ServicesIdea.GetExtProp("SYS_IsSpoc", resource.IdeaId), out isSpoc))
                {
                    return ExtPropDefKind.Spoc;
                }

                var isBook = false;
                if (bool.TryParse(ServicesIdea.GetExtProp("SYS_IsBook", resource.IdeaId), out isBook))
                {
                    return ExtPropDefKind.Book;
                }
            }

            return kind;
        }

        /// <summary>
        /// Récupère le resource Kind de la class personnalisée
        /// </summary>
        /// <param name="resource">Resource</param>
        /// <returns>Retourne le resource Kind de la class </returns>
        public static ResourceKind GetKind(EntityIdea resource)
        {
            // Same order as the overload above, but books are detected by BusinessBook.IsBook
            // instead of SYS_IsBook.
            var resourceKind = ResourceKind.Idea;
            if (resource != null && resource.IdeaId > 0)
            {
                var isCapsule = false;
                if (bool.TryParse(ServicesIdea.GetExtProp("SYS_IsCapsule", resource.IdeaId), out isCapsule))
                {
                    return ResourceKind.Idea;
                }

                var isModule = false;
                if (bool.TryParse(ServicesIdea.GetExtProp("SYS_IsModule", resource.IdeaId), out isModule))
                {
                    return ResourceKind.Scenario;
                }

                var isSpoc = false;
                if (bool.TryParse(ServicesIdea.GetExtProp("SYS_IsSpoc", resource.IdeaId), out isSpoc))
                {
                    return ResourceKind.Spoc;
                }

                if (BusinessBook.IsBook(resource.IdeaId))
                {
                    return ResourceKind.Book;
                }
            }

            return resourceKind;
        }

        /// <summary>
        /// Récupère le type d'icone de la resource
        /// </summary>
        /// <param name="resource">Resource</param>
        /// <returns>Retourne le type d'icone de la resource</returns>
        public static string GetKindIcon(EntityIdea resource)
        {
            // Reads the props from the entity itself, in the same order and with the same TryParse
            // rule; the capsule icon is also the default.
            if (resource != null && resource.IdeaId > 0)
            {
                var isCapsule = false;
                if (bool.TryParse(resource.GetExtPropKey("SYS_IsCapsule"), out isCapsule))
                {
                    return "fas fa-capsules";
                }

                var isModule = false;
                if (bool.TryParse(resource.GetExtPropKey("SYS_IsModule"), out isModule))
                {
                    return "fas fa-link";
                }

                var isSpoc = false;
                if (bool.TryParse(resource.GetExtPropKey("SYS_IsSpoc"), out isSpoc))
                {
                    return "fas fa-map";
                }

                var isBook = false;
                if (bool.TryParse(resource.GetExtPropKey("SYS_IsBook"), out isBook))
                {
                    return "fas fa-book-open";
                }
            }

            return "fas fa-capsules";
        }

        /// <summary>
        /// Récupère la resource en état Draft
        /// </summary>
        /// <param name="projectMemberId">ID du participant</param>
        /// <returns>Retourne la liste des resources en Draft</returns>
        public static List<EntityIdea> GetDraft(int projectMemberId)
        {
            // Candidate ids come from the member's RESOURCE-DRAFT lists. A draft here is authored
            // by the member, unpublished and in the current project, and only in a Share space.
            List<EntityIdea> draft = new List<EntityIdea>();
            foreach (int ideaId in GetPublishedOrDraftResources(projectMemberId))
            {
                var idea = ServicesIdea.Get(ideaId);
                if (idea != null && projectMemberId == idea.AuthorId && idea.Published == false && idea.ProjectId == BusinessCommon.CurrentProjectId && BusinessCommon.IsShare)
                {
                    draft.Add(idea);
                }
            }

            return draft;
        }

        /// <summary>
        /// Récupère la resource en état publié
        /// </summary>
        /// <param name="projectMemberId">ID du participant</param>
        /// <returns>Retournz la récupération des ressources en état publié</returns>
        public static List<EntityIdea> GetPublished(int projectMemberId)
        {
            List<EntityIdea> published = new List<EntityIdea>();
            foreach (int ideaId in GetPublishedOrDraftResources(projectMemberId))
            {
                var idea = ServicesIdea.Get(ideaId);
                if (idea != null && projectMemberId == idea.AuthorId && idea.Published && idea.ProjectId == BusinessCommon.CurrentProjectId && BusinessCommon.IsShare)
                {
                    published.Add(idea);
                }
            }

            return published;
        }

        /// <summary>
        /// Récupère la liste des resources ou le participant est co-auteur
        /// </summary>
        /// <param name="projectMemberId">ID du participant</param>
        /// <returns>Retourne les ressources ou le participant est co-auteur</returns>
        public static List<EntityIdea> GetPublishedAsCoAuthor(int projectMemberId)
        {
            // Co-author lists use the same draft lists minus resources the member authors, split
            // by published state.
            List<EntityIdea> published = new List<EntityIdea>();
            foreach (int ideaId in GetPublishedOrDraftResources(projectMemberId))
            {
                var idea = ServicesIdea.Get(ideaId);
                //Can't edit my own resources
                if (idea != null && projectMemberId != idea.AuthorId && idea.Published && idea.ProjectId == BusinessCommon.CurrentProjectId && BusinessCommon.IsShare)
                {
                    published.Add(idea);
                }
            }

            return published;
        }

        /// <summary>
        /// Récupère la liste des ressources en état draft ou le participant est co-auteur
        /// </summary>
        /// <param name="projectMemberId">ID du participant</param>
        /// <returns>Retourne les ressources en état draft ou le participant est co-auteur</returns>
        public static List<EntityIdea> GetDraftAsCoAuthor(int projectMemberId)
        {
            List<EntityIdea> draft = new List<EntityIdea>();
            foreach (int ideaId in GetPublishedOrDraftResources(projectMemberId))
            {
                var idea = ServicesIdea.Get(ideaId);
                //Can't edit my own resources
                if (idea != null && projectMemberId != idea.AuthorId && !idea.Published && idea.ProjectId == BusinessCommon.CurrentProjectId && BusinessCommon.IsShare)
                {
                    draft.Add(idea);
                }
            }

            return draft;
        }

        /// <summary>
        /// Récupère les co-auteurs d'une resource
        /// </summary>
        /// <param name="resourceId">ID de la resource</param>
        /// <returns>Retourne une liste des co-auteurs de la resource</returns>
        public static IEnumerable<EntityPMember> GetCoAuthor(int resourceId)
        {
            // Co-authors are members of the RESOURCE-DRAFT-{id} list in the current project other
            // than the author; without a list the result is empty.
            var resource = Get(resourceId);
            string extid = string.Format("RESOURCE-DRAFT-{0}", resourceId);
            EntityList draftlist = BusinessList.GetByExtId(BusinessCommon.CurrentProjectId, extid);
            return draftlist != null && draftlist.ListId > 0 ? BusinessList.GetProjectMembers(draftlist.ListId).Where(x => x.PMemberId != resource.AuthorId) : new List<EntityPMember>();
        }

        /// <summary>
        /// Récupère les ressources en état de publiées ou de DRAFT d'un participant
        /// </summary>
        /// <param name="projectMemberId">ID du participant</param>
        /// <returns>Retourne la liste des IDS resources</returns>
        private static List<int> GetPublishedOrDraftResources(int projectMemberId)
        {
            var lists = ServicesPMember.GetLists(projectMemberId, true);
            var publishedOrDraft = new List<int>();
            foreach (EntityList list in lists)
            {
                // List ext ids are matched case-insensitively, and the id is the third
                // dash-separated part. Example: RESOURCE-DRAFT-17 gives 17; RESOURCE-DELETE-17
                // does not match; extra dashes fail the length check.
                if (list != null && list.ExtId != null && list.ExtId.ToUpper().Contains("RESOURCE-DRAFT"))
                {
                    string[] splitted = list.ExtId.Split('-');
                    int ideaId;
                    if (splitted.Length == 3 && int.TryParse(splitted[2], out ideaId))
                    {
                        publishedOrDraft.Add(ideaId);
                    }
                }
            }

            return publishedOrDraft;
        }

        /// <summary>
        /// Ajoute une nouvelle pièce jointe dans une ressource
        /// </summary>
        /// <param name="upload">Upload sur le serveur</param>
        /// <param name="ideaId">ID de la resource</param>
        /// <param name="projectId">ID de l'espace</param>
        public static void AddAttachment(BusinessFineUpload upload, int ideaId, int projectId)
        {
            try
            {
                // The temp file is used only when its full path stays inside DOC_STORAGE_TEMPDIR;
                // a name that resolves outside that folder, such as one starting with ..\, is
                // ignored.
                if (ideaId > 0 && upload != null && upload.Filename != null && IsInsideFolder(CfgVar.DOC_STORAGE_TEMPDIR, CfgVar.DOC_STORAGE_TEMPDIR + upload.Filename))
                {
                    kernel.Document doc = new kernel.Document();
                    int docSize = 0;
                    // Length is a long; the string round trip leaves docSize at 0 when the size
                    // exceeds the int range.
                    int.TryParse(upload.InputStream.Length.ToString(), out docSize);
                    doc.Create(projectId, Services.Common.CurrentPMember.PMemberId, upload.Filename, docSize, false);
                    doc.LinkTo("idea", ideaId);
                    if (Utils.CreateFolder(doc.StorageLocation))
                    {
                        // The temp file is copied, not moved, and File.Copy fails if the target
                        // exists; any error is logged and ends this attachment.
                        File.Copy(CfgVar.DOC_STORAGE_TEMPDIR + upload.Filename, doc.StorageLocation + doc.StorageFileName);
                    }

                    string ext = upload.Filename.Substring(upload.Filename.LastIndexOf(".") + 1).ToLower();
                    if (Utils.IsImageExtension(ext))
                    {
                        string dir = CfgVar.THUMBNAIL_STORAGE_PATH + "tipi_" + projectId.ToString() + "\\";
                        Utils.CreateFolder(dir);
                        string orig = doc.StorageLocation + doc.StorageFileName;
                        string thumb = dir + "tb_" + doc.StorageFileName + "." + ext;
                        Utils.ResizeImage(orig, thumb, CfgVar.THUMBNAIL_MAX_WIDTH, CfgVar.THUMBNAIL_MAX_HEIGHT);
                        string preview = dir + "pr_" + doc.StorageFileName + "." + ext;
                        Utils.ResizeImage(orig, preview, CfgVar.PREVIEW_MAX_WIDTH, CfgVar.PREVIEW_MAX_HEIGHT);
                    }
                    else if (Utils.IsVideoExtension(ext))
                    {
                        doc.IsVideo = true;
                        doc.VideoService = "Viddler";
                        doc.Update();
                    }
                }
            }

            catch (Exception ex)
            {
                Business.BusinessElmah.Log(ex);
            }
        }

        /// <summary>
        /// Vérifie qu'un chemin reste dans le dossier de base
        /// </summary>
        /// <param name="baseFolder">Dossier de base</param>
        /// <param name="path">Chemin à vérifier</param>
        /// <returns>Retourne vrai si le chemin est dans le dossier de base</returns>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            // Both paths are made absolute, and the base gets exactly one trailing separator so a
            // sibling with the same prefix fails. Example: base C:\tmp becomes C:\tmp\; C:\tmp2\a
            // fails, C:\tmp\..\a resolves to C:\a and fails, C:\tmp\a passes. An empty base means
            // the working folder.
            var root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Récupère les ressources mise en avant
        /// </summary>
        /// <param name="rowCount">Nombre de ressources</param>
        /// <returns>Retourne les ressources mises en avant</returns>
        public static IEnumerable<EntityIdea> GetHighlitedIdeas(int rowCount)
        {
            var result = Enumerable.Empty<EntityIdea>();
            // Members get their own highlighted list and guests the project's. With language
            // filtering the current culture and USE_LNG_FILTERING_NULL_ALLOWED are passed; without
            // it guests pass no culture and true.
            if (Common.CurrentPMember?.PMemberId > 0)
            {
                if (CfgVar.USE_LNG_FILTERING == 1)
                {
                    result = Services.ServicesPMember.GetHighlighedIdeas(0, Common.CurrentCulture, (CfgVar.USE_LNG_FILTERING_NULL_ALLOWED == 1), rowCount, Common.CurrentPMember.PMemberId);
                }
                else
                {
                    result = Services.ServicesPMember.GetHighlighedIdeas(rowCount, Common.CurrentPMember.PMemberId);
                }
            }
            else
            {
                if (CfgVar.USE_LNG_FILTERING == 1)
                {
                    result = Services.ServicesProject.GetHighlighedIdeas(0, Common.CurrentCulture, (CfgVar.USE_LNG_FILTERING_NULL_ALLOWED == 1), rowCount);
                }
                else
                {
                    result = Services.ServicesProject.GetHighlighedIdeas(0, null, true, rowCount);
                }
            }

            return result;
        }

        /// <summary>
        /// Récupère les ressources relatives
        /// </summary>
        /// <param name="resourceId">ID de la resource</param>
        /// <returns>Retourne la liste des ressources relattives avec la resource principale</returns>
        public static List<EntityIdea> GetRelatedIdeas(int resourceId)
        {
            List<EntityIdea> related = new List<EntityIdea>();
            // Books that include the resource come first when books are enabled, then related ids
            // requested with IDEA_RELATEDIDEACOUNT, each loaded and kept when not null.
            if (FeaturesManager.Book.IsBookEnabled)
            {
                related.AddRange(BusinessBook.GetBooksWishResourceAssigned(resourceId).ToList());
            }

            IEnumerable<int> ids = null;
            if (CfgVar.USE_LNG_FILTERING == 1)
            {
                ids = ServicesIdea.GetRelatedIdeas(Services.Common.CurrentPMember.PMemberId, Services.Common.CurrentCulture, (CfgVar.USE_LNG_FILTERING_NULL_ALLOWED == 1), -1, -1, CfgVar.IDEA_RELATEDIDEACOUNT, resourceId);
            }
            else
            {
                ids = ServicesIdea.GetRelatedIdeas(Services.Common.CurrentPMember.PMemberId, string.Empty, true, -1, -1, CfgVar.IDEA_RELATEDIDEACOUNT, resourceId);
            }

            if (ids != null)
            {
                foreach (int ideaId in ids)
                {
                    EntityIdea idea = Get(ideaId);
                    if (idea != null)
                    {
                        related.Add(idea);
                    }
                }
            }

            return related;
        }

        /// <summary>
        /// Récupère toutes les ressources d'un participant d'un espace
        /// </summary>
        /// <param name="projectMemberId">ID du participant</param>
        /// <param name="projectId">ID de l'espace</param>
        /// <returns>Retourne la liste des ressources d'un participant d'un espace</returns>
        public static IEnumerable<int> GetAllForProjectMember(int projectMemberId = 0, int projectId = 0)
        {
            // Zero arguments fall back to the current project and member.
            return ServicesPMember.GetFilteredIdeas(string.Empty, projectId > 0 ? projectId : Services.Common.CurrentProjectId, projectMemberId > 0 ? projectMemberId : Services.Common.CurrentPMember.PMemberId);
        }

        /// <summary>
        /// Récupère toutes les ressources d'un participant par un type de modalité
        /// </summary>
        /// <param name="modalityKind">Type de la modalité</param>
        /// <param name="projectMemberId">ID du participant</param>
        /// <returns>Génère une collection d'idéa ID</returns>
        public static IEnumerable<int> GetAllIdForProjectMemberByModalityKind(int modalityKind, int projectMemberId)
        {
            return ServicesPMember.GetIdeasIdFromModality(modalityKind, "mostviewed", 0, projectMemberId);
        }

        /// <summary>
        /// Récupère toutes les ressources d'un participant par un type de modalité
        /// </summary>
        /// <param name="modalityKind">Type de la modalité</param>
        /// <param name="projectMemberId">ID du participant</param>
        /// <returns>Retourne la liste des ressources</returns>
        public static IEnumerable<EntityIdea> GetAllForProjectMemberByModalityKind(int modalityKind, int projectMemberId)
        {
            return ServicesPMember.GetIdeasFromModality(modalityKind, "mostviewed", 0, projectMemberId);
        }

        /// <summary>
        /// Récupère toutes les ressources d'un participant par thème
        /// </summary>
        /// <param name="themeId">ID du thème</param>
        /// <param name="rowCount">Nombre de ressources</param>
        /// <param name="kind">Type de la ressource</param>
        /// <param name="projectMemberId">ID du participant</param>
        /// <param name="lng">Langue</param>
        /// <param name="projectId">ID de l'espace</param>
        /// <returns>Retourne la liste des ressources</returns>
        public static IEnumerable<EntityIdea> GetAllForProjectMemberByTheme(int themeId, int rowCount, string kind, int projectMemberId = 0, string lng = "", int projectId = 0)
        {
            // Guest sessions read the project's theme list; others read the member's. Only the
            // By_Ideas kind is re-sorted by title, and the kind is passed lower-cased.
            if (projectMemberId == 0 && BusinessCommon.CurrentPMember != null)
            {
                projectMemberId = Services.Common.CurrentPMember.PMemberId;
            }

            var helper = Enumerable.Empty<EntityIdea>();
            if (BusinessCommon.GuestModeSessionEnabled)
            {
                helper = ServicesProject.GetIdeasFromCat(projectId, themeId, lng, true, kind.ToLower(), rowCount);
            }
            else
            {
                helper = ServicesPMember.GetIdeasFromCat(themeId, lng, true, kind.ToLower(), rowCount, projectMemberId);
            }

            if (kind == SearchResourceKind.By_Ideas.ToString().ToLower())
            {
                helper = helper.OrderBy(x => x.Title);
            }

            return helper;
        }

        /// <summary>
        /// Récupère toutes les ressources d'un participant par thème en Headers
        /// </summary>
        /// <param name="themeId">ID du thème</param>
        /// <param name="rowCount">Nombre de ressources</param>
        /// <param name="projectMemberId">ID du participant</param>
        /// <returns>Retourne les ressources mises en avant du thème, complétées jusqu'à 4</returns>
        public static List<EntityIdea> GetAllForProjectMemberHeader(int themeId, int rowCount, int projectMemberId = 0)
        {
            // projectMemberId 0 means the current member.
            if (projectMemberId == 0)
            {
                projectMemberId = Services.Common.CurrentPMember.PMemberId;
            }

            // Highlighted resources come first, then others are added in their original order
            // until there are four. Example: six results with only the third highlighted give
            // third, first, second, fourth. Fewer results leave fewer than four.
            var result = ServicesPMember.GetIdeasFromCat(themeId, string.Empty, true, "mostviewed", rowCount, projectMemberId);
            var resultFiltered = result.Where(x => x.Highlighted).ToList();
            var resultIndex = 0;
            while (resultFiltered.Count < 4 && resultIndex < result.Count)
            {
                if (!resultFiltered.Any(x => x.IdeaId == result[resultIndex].IdeaId))
                {
                    resultFiltered.Add(result[resultIndex]);
                }

                resultIndex++;
            }

            return resultFiltered;
        }

        /// <summary>
        /// Récupère les ressources d'un thème
        /// </summary>
        /// <param name="categoryId">ID du thème</param>
        /// <param name="sortKind">Type de tri</param>
        /// <param name="rowCount">Nombre de ressources</param>
        /// <param name="projectMemberId">ID du participant</param>
        /// <returns>Retourne la liste des ressources d'un thème</returns>
        public static List<EntityIdea> GetResourcesFromCategory(int categoryId, string sortKind, int rowCount, int projectMemberId)
        {
            return ServicesPMember.GetIdeasFromCat(categoryId, sortKind, rowCount, projectMemberId);
        }

        /// <summary>
        /// Récupère les ressources mise en avant
        /// </summary>
        /// <param name="rowCount">Nombre de ressources</param>
        /// <returns>Retourne les ressources mise en avant</returns>
        public static List<EntityIdea> GetAllForProjectMemberHighlighted(int rowCount)
        {
            var resultRaw = ServicesPMember.GetHighlighedIdeas(rowCount, Services.Common.CurrentPMember.PMemberId);
            List<EntityIdea> result = new List<EntityIdea>();
            // Each raw entry is reloaded through ServicesIdea.Get to return full entities.
            foreach (EntityIdea resourceRaw in resultRaw)
            {
                result.Add(ServicesIdea.Get(resourceRaw.IdeaId));
            }

            return result;
        }

        /// <summary>
        /// Récupère les ressources triées
        /// </summary>
        /// <param name="sort">Tri</param>
        /// <param name="tags">Les tags</param>
        /// <param name="extPropKey">Clé de la propriété étendue</param>
        /// <param name="extPropKeyValue">Valeur de la propriété étendue</param>
        /// <param name="rowCount">Nombre de ressources</param>
        /// <param name="projectId">ID de l'espace</param>
        /// <param name="projectMemberId">ID du participant</param>
        /// <param name="guestModeSessionEnabled">Active ou désactive le mode invité</param>
        /// <param name="projectKind">Le type de projet</param>
        /// <returns>Retourne la liste des ressources triées</returns>
        public static List<EntityIdea> GetAllForProjectMemberAndSort(string sort, List<int> tags, string extPropKey = "", string extPropKeyValue = "", int rowCount = 0, int projectId = 0, int projectMemberId = 0, bool? guestModeSessionEnabled = null, ProjectKind projectKind = ProjectKind.Learn)
        {
            // A missing guest flag, project and member fall back to the current context; the
            // member is filled only outside guest mode.
            if (!guestModeSessionEnabled.HasValue)
            {
                guestModeSessionEnabled = BusinessCommon.GuestModeSessionEnabled;
            }

            if (projectId == 0)
            {
                projectId = Services.Common.CurrentProjectId;
            }

            if (projectMemberId == 0 && guestModeSessionEnabled == false)
            {
                projectMemberId = Services.Common.CurrentPMember.PMemberId;
            }

            // tags must be non-null; the ids join into a comma list, empty when there are none.
            var tagsId = string.Empty;
            if (tags.Any())
            {
                tagsId = string.Join(",", tags);
            }

            var searchResult = Enumerable.Empty<int>();
            // Members search through their filtered ideas, with shareProject derived from
            // projectKind; guests search the project. Both id sets are then sorted by
            // SortFoundIdeas and cut to rowCount when it is positive.
            if (guestModeSessionEnabled == false)
            {
                var shareProject = projectKind == ProjectKind.Share;
                searchResult = ServicesPMember.GetFilteredIdeas(tagsId, string.Empty, 0, string.Empty, false, projectMemberId, 0, false, extPropKey, extPropKeyValue, string.Empty, projectId, projectMemberId, shareProject);
            }
            else
            {
                searchResult = ServicesProject.GetFilteredIdeas(new EntityResourceSearch { ProjectId = projectId, TagList = tagsId, Sort = sort, ExtendedPropertyKey = extPropKey, ExtendedPropertyValue = extPropKeyValue, Status = string.Empty, projectKind = projectKind }).Tables[0].AsEnumerable().Select(row => row.Field<int>("idea_id"));
            }

            var sortedResult = Services.ServicesProject.SortFoundIdeas(string.Join(",", searchResult.Select(x => x)), sort, projectId);
            var results = new List<EntityIdea>();

            if (rowCount > 0)
            {
                sortedResult = sortedResult.Take(rowCount);
            }

            sortedResult.ToList().ForEach(x =>
            {
                results.Add(ServicesIdea.Get(x));
            });

            return results;
        }

        /// <summary>
        /// Récupère les ressources paginer
        /// </summary>
        /// <param name="resourceId">ID de la resource</param>
        /// <returns>Retourne une liste de ressource paginées</returns>
        public static NavigationList<int> GetNavigationList(int resourceId)
        {
            NavigationList<int> nvl = new NavigationList<int>();
            // The list holds every resource id visible to the current member; CurrentIndex is -1
            // when resourceId is not among them.
            GetAllForProjectMember().ToList().ForEach(x => nvl.Add(x));
            nvl.CurrentIndex = nvl.FindIndex(x => x.Equals(resourceId));
            return nvl;
        }

        /// <summary>
        /// Générer un certificat
        /// </summary>
        /// <param name="resourceId">ID de la resource</param>
        /// <returns>Retourne vrai pour autoriser la génération du certificat</returns>
        public static bool CanGenerateCertificate(int resourceId)
        {
            // All three must hold: an assignment exists, BusinessScorm counts its status as
            // success, and SYS_CERTIFICATE parses as true.
            EntityIdeaAsgn asgn = Services.IdeaAsgn.Get(Services.Common.CurrentPMember.PMemberId, resourceId, 0);
            bool allowed = false;
            bool.TryParse(ServicesIdea.GetExtProp("SYS_CERTIFICATE", resourceId), out allowed);
            if (asgn != null && BusinessScorm.IsSuccessed(asgn.Status) && allowed)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Récupère une liste de resources recommandées
        /// </summary>
        /// <param name="context">Le context</param>
        /// <param name="allResourceForProjectMember">Le nombre de collections pour un participant donnée</param>
        /// <param name="excludeAssigned">True ou False pour les ressources attribuées</param>
        /// <param name="projectId">ID de l'espace</param>
        /// <param name="projectMemberId">ID du participant</param>
        /// <returns>Retourne la liste des ressources recommandées</returns>
        public static List<EntityIdea> GetRecommended(HttpContextBase context, IEnumerable<int> allResourceForProjectMember = null, bool excludeAssigned = true, int? projectId = null, int? projectMemberId = null)
        {
            // Missing or zero ids fall back to the current context only when a request exists;
            // otherwise they stay 0.
            if (!projectId.HasValue || projectId.Value == 0)
            {
                projectId = HttpContext.Current != null ? BusinessCommon.CurrentProjectId : 0;
            }

            if (!projectMemberId.HasValue || projectMemberId.Value == 0)
            {
                projectMemberId = HttpContext.Current != null ? BusinessCommon.CurrentPMember.PMemberId : 0;
            }

            // A guest without member id gets an empty list when GuestModeEnabled is on for the
            // project.
            if (Features.Instance.IsEnabled("GuestModeEnabled", projectId.Value) && projectMemberId == 0)
            {
                return new List<EntityIdea>();
            }

            var result = new List<EntityIdea>();
            // The list is cached per member in the DashboardIdeas ext prop as JSON pairs of source
            // label and resource id, for example comp and 42.
            var resultsRaw = ServicesPMember.GetExtProp("DashboardIdeas", projectMemberId.Value);
            List<Tuple<string, int>> ideasGenerated = new List<Tuple<string, int>>();
            ideasGenerated = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Tuple<string, int>>>(resultsRaw);
            DateTime generationDate = default(DateTime);
            DateTime.TryParse(ServicesPMember.GetExtProp("generatedIdeaDate", projectMemberId.Value), out generationDate);

            // Regeneration tous les 7 jours
            if (DateTime.Now > generationDate.AddDays(7) || ideasGenerated == null)
            {
                // The cache is rebuilt when generatedIdeaDate is older than seven days, missing or
                // unparseable (default date), or when no JSON is stored; the new date uses the
                // server's short date format.
                ideasGenerated = new List<Tuple<string, int>>();
                ServicesPMember.SetExtProp("generatedIdeaDate", DateTime.Now.ToShortDateString(), projectMemberId.Value);
            }

            if (allResourceForProjectMember == null)
            {
                allResourceForProjectMember = GetAllForProjectMember(projectMemberId.Value, projectId.Value);
            }

            // With excludeAssigned, assigned resources are removed from the cached list and from
            // every source below; trashed resources are removed as well.
            var assginedResourceIds = excludeAssigned ? BusinessAssignedResource.GetAssignedAndNotAssignedResource(projectMemberId.Value, allResourceForProjectMember).Select(x => x.IdeaId).ToList() : new List<int>();
            ideasGenerated.Where(x => BusinessResource.IsInTrashList(x.Item2, projectId.Value, projectMemberId) || assginedResourceIds.Contains(x.Item2)).ToList().ForEach(x => ideasGenerated.Remove(x));

            // On ajoute les ressources si on a moins 12
            if (ideasGenerated.Count < 12)
            {
                // Par comptetences
                if (ideasGenerated.Where(x => x.Item1 == "comp").Count() < 6)
                {
                    // Filling runs only below 12 entries, in a fixed order with caps per source:
                    // comp up to 6, fav up to 6, reco when under 4, bestrate up to 4, highlighted
                    // up to 2, then random until 12. Each source skips ids already present and ids
                    // outside allResourceForProjectMember.
                    List<EntityCompetency> competencies = kernel.PMemberServices.GetCompetencies(projectMemberId.Value);
                    List<int> ideaByCompetencies = new List<int>();
                    foreach (var competency in competencies)
                    {
                        // Ajoute les ressources des competences
                        foreach (var idea in kernel.Competencies.GetIdeas(competency.CompetenciesId))
                        {
                            // Competency ideas are gathered without duplicates and only when
                            // visible to the member.
                            if (!ideaByCompetencies.Contains(idea.IdeaId) && allResourceForProjectMember.Any(x => x == idea.IdeaId))
                            {
                                ideaByCompetencies.Add(idea.IdeaId);
                            }
                        }
                    }

                    foreach (int id in ideaByCompetencies.Where(x => !assginedResourceIds.Contains(x)))
                    {
                        if (ideasGenerated.Where(x => x.Item1 == "comp").Count() < 6 && !ideasGenerated.Exists(x => x.Item2 == id))
                        {
                            ideasGenerated.Add(new Tuple<string, int>("comp", id));
                        }
                    }
                }

                // Favory
                if (ideasGenerated.Where(x => x.Item1 == "fav").Count() < 6)
                {
                    foreach (var resource in GetBookmarked(projectMemberId.Value).Where(x => !assginedResourceIds.Contains(x.IdeaId)))
                    {
                        if (ideasGenerated.Where(x => x.Item1 == "fav").Count() < 6 && !ideasGenerated.Exists(x => x.Item2 == resource.IdeaId))
                        {
                            if (allResourceForProjectMember.Any(x => x == resource.IdeaId))
                            {
                                ideasGenerated.Add(new Tuple<string, int>("fav", resource.IdeaId));
                            }
                        }
                    }
                }

                // Recommandations
                if (ideasGenerated.Where(x => x.Item1 == "reco").Count() < 4)
                {
                    // Only recommendations of type idea with a numeric object id count. The reco
                    // cap is checked once before the loop, so one pass can add more than four.
                    foreach (EntityRecommendation reco in ServicesRecommendationLib.RecommendationReceivedBy(projectMemberId.Value))
                    {
                        int _resourceId;
                        if (!string.IsNullOrWhiteSpace(reco.ObjectType) && reco.ObjectType == "idea" && int.TryParse(reco.ObjectId, out _resourceId) && !ideasGenerated.Exists(x => x.Item2 == _resourceId))
                        {
                            if (allResourceForProjectMember.Any(x => x == _resourceId))
                            {
                                ideasGenerated.Add(new Tuple<string, int>("reco", _resourceId));
                            }
                        }
                    }
                }

                // resourcesIds is rebuilt from the member's visible resources minus assigned ones
                // and feeds the sorted sources below.
                Func<int, bool> fAssignedResource = x => !assginedResourceIds.Contains(x);
                IEnumerable<int> resourcesIds = GetAllForProjectMember(projectMemberId.Value, (int)projectId);
                resourcesIds = resourcesIds.Where(fAssignedResource).ToList();
                // The trash and assignment filter runs again so entries added by the earlier
                // sources meet the same rule.
                ideasGenerated.Where(x => BusinessResource.IsInTrashList(x.Item2, projectId.Value, projectMemberId) || assginedResourceIds.Contains(x.Item2)).ToList().ForEach(x => ideasGenerated.Remove(x));

                // Mieux notées
                if (ideasGenerated.Where(x => x.Item1 == "bestrate").Count() < 4)
                {
                    var bestRatedResources = Services.ServicesProject.SortFoundIdeas(string.Join(",", resourcesIds), "bestrated", (int)projectId);
                    foreach (int id in bestRatedResources)
                    {
                        if (!ideasGenerated.Exists(x => x.Item2 == id))
                        {
                            if (ideasGenerated.Where(x => x.Item1 == "bestrate").Count() < 4)
                            {
                                if (allResourceForProjectMember.Any(x => x == id))
                                {
                                    ideasGenerated.Add(new Tuple<string, int>("bestrate", id));
                                }
                            }
                        }
                    }
                }

                // Mises a la une
                if (ideasGenerated.Where(x => x.Item1 == "highlighted").Count() < 2)
                {
                    var highlightedResourceIds = Services.ServicesProject.SortFoundIdeas(string.Join(",", resourcesIds), "highlighted", (int)projectId);
                    foreach (int id in highlightedResourceIds)
                    {
                        if (!ideasGenerated.Exists(x => x.Item2 == id))
                        {
                            if (ideasGenerated.Where(x => x.Item1 == "highlighted").Count() < 2)
                            {
                                if (allResourceForProjectMember.Any(x => x == id))
                                {
                                    ideasGenerated.Add(new Tuple<string, int>("highlighted", id));
                                }
                            }
                        }
                    }
                }

                // Les dernieres ressources mise à jour
                if (ideasGenerated.Count < 12)
                {
                    // Most recent resources fill the remaining slots up to 12 and are labeled
                    // random.
                    foreach (int id in Services.ServicesProject.SortFoundIdeas(string.Join(",", resourcesIds), "mostrecent", (int)projectId))
                    {
                        if (!ideasGenerated.Exists(x => x.Item2 == id) && ideasGenerated.Count < 12 && allResourceForProjectMember.Any(x => x == id))
                        {
                            ideasGenerated.Add(new Tuple<string, int>("random", id));
                        }
                    }
                }

                // The list is written back only when filling ran, so a full cache is reused as
                // stored.
                var serializedResult = Newtonsoft.Json.JsonConvert.SerializeObject(ideasGenerated);
                Services.ServicesPMember.SetExtProp("DashboardIdeas", serializedResult, projectMemberId.Value);
            }

            // Classroom and conference sessions are kept only when the member has events for them;
            // other resources need a modality, so one without a modality is left out. Entries with
            // an empty title are skipped.
            foreach (Tuple<string, int> ideaTuple in ideasGenerated)
            {
                var idea = Get(ideaTuple.Item2);
                if (!string.IsNullOrEmpty(idea?.Title))
                {
                    if (idea.Modality != null)
                    {
                        if (idea.Modality.Type == SystemTagType.Session_Classe || idea.Modality.Type == SystemTagType.Session_Conference)
                        {
                            if (BusinessEvent.GetResourcesEvents(idea.IdeaId, false, projectMemberId).Any())
                            {
                                result.Add(idea);
                                continue;
                            }
                        }
                    }

                    if (idea.Modality != null && idea.Modality.Type != SystemTagType.Session_Classe && idea.Modality.Type != SystemTagType.Session_Conference)
                    {
                        result.Add(idea);
                    }
                }
            }

            return result;
        }

        public static List<EntityIdea> GetRecommendedWebForm(HttpContext context)
        {
            {
                // Same quotas as GetRecommended for the current member, with two differences: the
                // cache is first filtered to visible, unassigned ids, and each added id must have
                // SYS_Resource_Access set to free access.
                var result = new List<EntityIdea>();
                var resultsRaw = ServicesPMember.GetExtProp("DashboardIdeas", Services.Common.CurrentPMember.PMemberId);
                var ideasGenerated = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Tuple<string, int>>>(resultsRaw);
                IEnumerable<int> resourcesIds = GetAllForProjectMember(BusinessCommon.CurrentPMember.PMemberId);
                DateTime generationDate = default(DateTime);
                DateTime.TryParse(ServicesPMember.GetExtProp("generatedIdeaDate", Services.Common.CurrentPMember.PMemberId), out generationDate);

                // Regeneration tous les 7 jours
                if (DateTime.Now > generationDate.AddDays(7))
                {
                    // An old or unparseable date resets the list; the null check below covers
                    // missing JSON.
                    ideasGenerated = new List<Tuple<string, int>>();
                    ServicesPMember.SetExtProp("generatedIdeaDate", DateTime.Now.ToShortDateString(), Services.Common.CurrentPMember.PMemberId);
                }

                var assginedResourceIds = BusinessAssignedResource.GetAssignedAndNotAssignedResource(Services.Common.CurrentPMember.PMemberId, resourcesIds).Select(x => x.IdeaId).ToList();

                if (ideasGenerated == null)
                {
                    ideasGenerated = new List<Tuple<string, int>>();
                }

                // Remove not valid idea in cache
                ideasGenerated = ideasGenerated.Where(x => resourcesIds.Contains(x.Item2) && !assginedResourceIds.Contains(x.Item2)).ToList();

                // On ajoute les ressources si on en a moins que 12
                if (ideasGenerated.Count < 12)
                {
                    // Par comptetences
                    if (ideasGenerated.Where(x => x.Item1 == "comp").Count() < 6)
                    {
                        List<EntityCompetency> competencies = kernel.PMemberServices.GetCompetencies(Services.Common.CurrentPMember.PMemberId);
                        List<int> ideaByCompetencies = new List<int>();
                        foreach (var competency in competencies)
                        {
                            // Ajoute les ressources des competences
                            foreach (var idea in kernel.Competencies.GetIdeas(competency.CompetenciesId))
                            {
                                if (!ideaByCompetencies.Contains(idea.IdeaId))
                                {
                                    ideaByCompetencies.Add(idea.IdeaId);
                                }
                            }
                        }

                        foreach (int id in ideaByCompetencies.Where(x => !assginedResourceIds.Contains(x) && resourcesIds.Contains(x)))
                        {
                            if (ideasGenerated.Where(x => x.Item1 == "comp").Count() < 6 && !ideasGenerated.Exists(x => x.Item2 == id) && CheckResourceIsFreeAccess(id))
                            {
                                ideasGenerated.Add(new Tuple<string, int>("comp", id));
                            }
                        }
                    }

                    // Favoris
                    if (ideasGenerated.Where(x => x.Item1 == "fav").Count() < 6)
                    {
                        foreach (var resource in GetBookmarked(Services.Common.CurrentPMember.PMemberId).Where(x => !assginedResourceIds.Contains(x.IdeaId)))
                        {
                            if (ideasGenerated.Where(x => x.Item1 == "fav").Count() < 6 && !ideasGenerated.Exists(x => x.Item2 == resource.IdeaId) && CheckResourceIsFreeAccess(resource.IdeaId))
                            {
                                ideasGenerated.Add(new Tuple<string, int>("fav", resource.IdeaId));
                            }
                        }
                    }

                    // Recommandations
                    if (ideasGenerated.Where(x => x.Item1 == "reco").Count() < 4)
                    {
                        foreach (var reco in ServicesRecommendationLib.RecommendationReceivedBy(Services.Common.CurrentPMember.PMemberId))
                        {
                            int _resourceId;
                            if (!string.IsNullOrWhiteSpace(reco.ObjectType) && reco.ObjectType == "idea" && int.TryParse(reco.ObjectId, out _resourceId) && !ideasGenerated.Exists(x => x.Item2 == _resourceId) && CheckResourceIsFreeAccess(_resourceId))
                            {
                                ideasGenerated.Add(new Tuple<string, int>("reco", _resourceId));
                            }
                        }
                    }

                    resourcesIds = resourcesIds.Where(x => !assginedResourceIds.Contains(x)).ToList();
                    // The trash check here uses the current project without a member id.
                    ideasGenerated.Where(x => BusinessResource.IsInTrashList(x.Item2, Services.Common.CurrentProjectId) || assginedResourceIds.Contains(x.Item2)).ToList().ForEach(x => ideasGenerated.Remove(x));

                    // Mieux notées
                    if (ideasGenerated.Where(x => x.Item1 == "bestrate").Count() < 4)
                    {
                        foreach (int id in Services.ServicesProject.SortFoundIdeas(string.Join(",", resourcesIds), "bestrated", (int)Services.Common.CurrentProjectId))
                        {
                            if (!ideasGenerated.Exists(x => x.Item2 == id))
                            {
                                if (ideasGenerated.Where(x => x.Item1 == "bestrate").Count() < 4 && CheckResourceIsFreeAccess(id))
                                {
                                    ideasGenerated.Add(new Tuple<string, int>("bestrate", id));
                                }
                            }
                        }
                    }

                    // Mise a la une
                    if (ideasGenerated.Where(x => x.Item1 == "highlighted").Count() < 2)
                    {
                        var highlightedResourceIds = Services.ServicesProject.SortFoundIdeas(string.Join(",", resourcesIds), "highlighted", (int)Services.Common.CurrentProjectId);
                        foreach (int id in highlightedResourceIds)
                        {
                            if (!ideasGenerated.Exists(x => x.Item2 == id))
                            {
                                if (ideasGenerated.Where(x => x.Item1 == "highlighted").Count() < 2 && CheckResourceIsFreeAccess(id))
                                {
                                    ideasGenerated.Add(new Tuple<string, int>("highlighted", id));
                                }
                            }
                        }
                    }

                    // Les dernieres ressources mise à jour
                    if (ideasGenerated.Count < 12)
                    {
                        foreach (int id in Services.ServicesProject.SortFoundIdeas(string.Join(",", resourcesIds), "mostrecent", (int)Services.Common.CurrentProjectId))
                        {
                            if (!ideasGenerated.Exists(x => x.Item2 == id) && ideasGenerated.Count < 12 && CheckResourceIsFreeAccess(id))
                            {
                                ideasGenerated.Add(new Tuple<string, int>("random", id));
                            }
                        }
                    }

                    var serializedResult = Newtonsoft.Json.JsonConvert.SerializeObject(ideasGenerated);
                    Services.ServicesPMember.SetExtProp("DashboardIdeas", serializedResult, Services.Common.CurrentPMember.PMemberId);
                }

                // Keeps cache order and drops entries with empty titles; no modality filter
                // applies here.
                foreach (Tuple<string, int> ideaTuple in ideasGenerated)
                {
                    var idea = Services.ServicesIdea.Get(ideaTuple.Item2);
                    if (!string.IsNullOrEmpty(idea.Title))
                    {
                        result.Add(idea);
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Supprime une resource en cache
        /// </summary>
        /// <param name="resourceId">ID de la resource</param>
        public static void removeResourceCache(int resourceId)
        {
            // Clears the per-resource keys that both Save methods clear; the project list key is
            // cleared only when the request has a session.
            CacheManager<string>.Remove(string.Format("CachedIdea_{0}", resourceId));
            CacheManager<string>.Remove(string.Format("CachedSpocGetInfo_{0}", resourceId));
            CacheManager<string>.Remove(string.Format("CachedSpocBeanGetInfo_{0}", resourceId));
            CacheManager<string>.Remove(string.Format("CachedIdeaLong_{0}", resourceId));

            if (HttpContext.Current?.Session != null)
            {
                CacheManager<string>.Remove(string.Format("CachedProjectResources_{0}", BusinessCommon.CurrentProjectId));
            }
        }

        /// <summary>
        /// Vérifier si la ressource est en accès libre
        /// </summary>
        /// <param name="resourceId">ID de la resource</param>
        /// <returns>Retourne vrai ou faux</returns>
        private static bool CheckResourceIsFreeAccess(int resourceId)
        {
            // True only for the exact value SYS_Resource_FreeAccess; a missing prop counts as not
            // free.
            if (ServicesIdea.GetExtProp("SYS_Resource_Access", resourceId) == "SYS_Resource_FreeAccess")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Ajoute ou retire un like à une resource
        /// </summary>
        /// <param name="postId">ID de la resource</param>
        /// <param name="projectMember">Participant</param>
        /// <returns>Retourne vrai quand on ajoute un like</returns>
        public static bool LikePost(int postId, EntityPMember projectMember)
        {
            if (postId > 0)
            {
                // A like toggles. Removing it stores a vote of 0, adding it a vote of 1. Returns
                // true only when a like was added; postId 0 or less does nothing.
                if (Services.ServicesIdea.IsLiked(projectMember.MemberId, postId))
                {
                    Services.ServicesIdea.DeleteLike(projectMember.PMemberId, postId);
                    Services.ServicesIdea.AddVote(projectMember.PMemberId, 0, postId);
                    new TraceLogManager("unliked", "idea", postId);
                }
                else
                {
                    Services.ServicesIdea.AddLike(projectMember.PMemberId, postId);
                    Services.ServicesIdea.AddVote(projectMember.PMemberId, 1, postId);
                    new TraceLogManager("liked", "idea", postId);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Récupère toutes les ressources
        /// </summary>
        /// <param name="themId">Itere les ressources par themId</param>
        /// <returns>Retourne une collection d'itere</returns>
        public static List<EntityIdea> GetAllByThemeId(int themId)
        {
            return ServicesIdea.GetAllByThemeId(themId);
        }

        /// <summary>
        /// Récupère les ressources d'un thème ayant une modalité donnée
        /// </summary>
        /// <param name="themId">Itere les ressources par themId</param>
        /// <param name="modality">Modalité de la ressources</param>
        /// <returns>Retourne les ressources du thème ayant cette modalité</returns>
        public static List<EntityIdea> GetAllByThemeIdAndModality(int themId, string modality)
        {
            List<EntityIdea> ideas = new List<EntityIdea>();
            foreach (EntityIdea idea in ServicesIdea.GetAllByThemeId(themId))
            {
                // Each resource is reloaded without cache and kept when its modality ext id equals
                // the argument.
                var i = Get(idea.IdeaId, false);
                if (i.Modality.ExtId == modality)
                {
                    ideas.Add(i);
                }
            }

            return ideas;
        }

        /// <summary>
        /// Récupère le titre et la description traduite
        /// </summary>
        /// <param name="ideaId">ID de la ressource</param>
        /// <param name="projectId">ID de l'espace</param>
        /// <param name="key">Clé de la description de la ressource</param>
        /// <returns>Retourne le titre et la description traduite</returns>
        public static string GetExtendedPropertieValueTranslated(int ideaId, int projectId, string key)
        {
            return Services.ServicesIdea.GetExtendedPropertieValueTranslated(ideaId, projectId, key, BusinessCommon.CurrentCulture);
        }

        /// <summary>
        /// Récupère les rapid links
        /// </summary>
        /// <returns>Retourne une collection avec les rapid links</returns>
        public static IEnumerable<EntityIdea> GetRapidLinks()
        {
            // Ajoute le tag
            var tag = BusinessTag.Create(new EntityTag
            {
                ExtId = "RAPIDLINK",
                Type = SystemTagType.System,
                Label = "Rapid Link",
                IsSystem = true,
                Undeletable = true
            });

            // Create tag in share project
            BusinessTag.Create(new EntityTag
            {
                ExtId = "RAPIDLINK",
                Type = SystemTagType.System,
                Label = "Rapid Link",
                IsSystem = true,
                Undeletable = true,
                ProjectId = CfgVar.SHARE_PROJECTID
            });

            // Récupère les resources liés par le tag
            return ServicesPMember.GetFilteredIdeas(tag.TagId.ToString(), BusinessCommon.CurrentProjectId, BusinessCommon.CurrentPMember.PMemberId).ToList().Select(x => ServicesIdea.GetLongCached(x));
        }

        /// <summary>
        /// Vérifie si la ressource est externe
        /// </summary>
        /// <param name="resource">Resource</param>
        /// <returns>Booleen vrai ou faux</returns>
        public static bool IsThirsPartyServicesResource(EntityIdea resource)
        {
            // La ressource ne doit pas venir de add idea
            return resource != null && !string.IsNullOrWhiteSpace(resource.ExtId) && !resource.ExtId.StartsWith("ETIPI_");
        }

        /// <summary>
        /// Vérifie l'accès à la ressource d'un participant
        /// </summary>
        /// <param name="resourceId">ID de la resource</param>
        /// <param name="projectMemberId">ID du participant</param>
        /// <returns>Returns true si l'utilisateur a bien accès a la ressource</returns>
        public static bool ProjectMemberHasAccess(int resourceId, int projectMemberId)
        {
            // The member's visible ids are cached per current project and member with 5 and false
            // as arguments; the check is a Contains on that list.
            var resources = CacheManager<List<int>>.Get(string.Format("CachedProjectMemberResources_{0}_{1}", BusinessCommon.CurrentProjectId, projectMemberId), () =>
            {
                return GetAllForProjectMember(projectMemberId).ToList();
            }, 5, false);

            if (resources.Contains(resourceId))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Récupère les propriétés spécifiques des ressources
        /// </summary>
        /// <param name="key">Clé de la propriété</param>
        /// <returns>Retourne les valeurs dynamiques des ressources</returns>
        public static List<string> GetDynamicExtPropValues(string key)
        {
            return ServicesIdea.GetDynamicExtPropValues(key);
        }

        /// <summary>
        /// Récupère le texte de lancement
        /// </summary>
        /// <param name="id">ID de la ressource</param>
        /// <returns>Retourne une chaine de caractères vide</returns>
        public static string GetLaunchText(int id)
        {
            // Always returns an empty string, whatever the id.
            return "";
        }

        /// <summary>
        /// Récupère la ressource par son ID de session
        /// </summary>
        /// <param name="sessionId">ID de la session</param>
        /// <returns>Retourne la ressource avec l'ID d'une session</returns>
        public static EntityIdea GetBySessionId(int sessionId)
        {
            // A session without a linked idea gives null.
            var ev = ServicesEvent.GetLinkedIdea(sessionId);
            if (ev == null)
            {
                return null;
            }

            return Get(ev.IdeaId);
        }

        /// <summary>
        /// Récupère la date de la dernière consultation
        /// </summary>
        /// <param name="memberId">ID du membre</param>
        /// <param name="resourceId">ID de la ressource</param>
        /// <returns>Retourne la date de la dernière consultation</returns>
        public static DateTime? GetLastViewed(int memberId, int resourceId)
        {
            return ServicesPMember.GetLastResourceViewed(memberId, resourceId);
        }

        /// <summary>
        /// Récupère la date du dernier lancement
        /// </summary>
        /// <param name="memberId">ID du membre</param>
        /// <param name="resourceId">ID de la ressource</param>
        /// <returns>Retourne la date du dernier lancement</returns>
        public static DateTime? GetLastLaunched(int memberId, int resourceId)
        {
            return ServicesPMember.GetLastResourceLaunched(memberId, resourceId);
        }

        /// <summary>
        /// Vérifie si la ressource est un Scorm
        /// </summary>
        /// <param name="resource">Resource</param>
        /// <returns>Retourne vrai si c'est un SCORM</returns>
        public static bool IsScorm(EntityIdea resource)
        {
            if (resource != null)
            {
                // A resource counts as SCORM if it has a lesson, its parent has one, it carries
                // ScormId, or it links to exactly one resource that has a lesson. With two or more
                // links the last check fails.
                if (Services.ServicesScorm.GetLesson(resource.IdeaId) != null)
                {
                    return true;
                }

                if (resource.ParentIdeaId.HasValue)
                {
                    var parentResource = Get(resource.ParentIdeaId.Value);
                    if (parentResource != null)
                    {
                        if (Services.ServicesScorm.GetLesson(parentResource.IdeaId) != null)
                        {
                            return true;
                        }
                    }
                }

                if (resource.HasExtPropKey("ScormId"))
                {
                    return true;
                }

                var linkedResources = Services.ServicesIdeaLinkedIdea.GetByMainIdeaId(resource.IdeaId, resource.ProjectId).OrderBy(x => x.Position).ToList();
                if (linkedResources.Count == 1)
                {
                    if (Services.ServicesScorm.GetLesson(linkedResources.First().LinkedIdeaId) != null)
                    {
                        return true;
                    }
                }

                return false;
            }

            return false;
        }

        /// <summary>
        /// Incrémente les vues d'une ressource
        /// </summary>
        /// <param name="projectMemberId">ID du participant</param>
        /// <param name="ideaId">ID de la resource</param>
        /// <returns>Retourne le ViewCount d'une ressource</returns>
        public static int IncrementViewCount(int projectMemberId, int ideaId)
        {
            // Views count at most once per ten minutes per resource and session, with the last
            // view kept in the session. A missing value parses to the minimum date, whose year is
            // below 1900, so the first view counts. Inside the window the stored ViewCount is
            // returned.
            DateTime.TryParse(HttpContext.Current.Session[string.Format("SYS_LAST_RESOURCE_VIEW_{0}", ideaId)]?.ToString(), out var lastView);
            if (lastView.Year < 1900 || (DateTime.Now - lastView).TotalMinutes >= 10)
            {
                HttpContext.Current.Session[string.Format("SYS_LAST_RESOURCE_VIEW_{0}", ideaId)] = DateTime.Now;
                return ServicesIdea.IncrementViewCount(projectMemberId, ideaId);
            }

            return BusinessResource.Get(ideaId).ViewCount;
        }

        /// <summary>
        /// Récupère le titre traduite dans la langue de la ressource
        /// </summary>
        /// <param name="ideaId">ID de la resource</param>
        /// <param name="language">La langue de la resourge</param>
        /// <returns>Retourne le titre traduit dans la langue de la ressource</returns>
        public static string GetTranslatedLabel(int ideaId, string language)
        {
            return ServicesIdea.GetTranslatedLabel(ideaId, language);
        }

        /// <summary>
        /// Récupère la description traduite dans la langue de la ressource
        /// </summary>
        /// <param name="ideaId">ID de la ressource</param>
        /// <param name="language">La langue de la ressource</param>
        /// <returns>Retourne la description traduite dans la langue de la ressource</returns>
        public static string GetTranslatedDescription(int ideaId, string language)
        {
            return ServicesIdea.GetTranslatedDescription(ideaId, language);
        }

        /// <summary>
        /// Ajoute un co-auteur par défaut
        /// </summary>
        /// <param name="resource">La resource</param>
        /// <returns>Retourne vrai si un co-auteur est ajouté</returns>
        public static bool AddDefaultCoAuthors(EntityIdea resource)
        {
            string listId = kernel.CfgVar.COAUTHOR_LIST;
            // COAUTHOR_LIST holds emails separated by semicolons; each known member with a
            // membership in the resource's project becomes a co-author. Example: a;;b gives a and
            // b, the empty piece skipped. Returns true only when at least one was added.
            if (!string.IsNullOrEmpty(listId) && listId.Split(';').Length > 0)
            {
                var coauthors = new List<int>();
                foreach (var email in listId.Split(';'))
                {
                    if (!string.IsNullOrEmpty(email))
                    {
                        EntityMember member = ServicesMember.GetByEmail(email);
                        if (member != null)
                        {
                            var pid = BusinessProjectMember.GetProjectMemberId(resource.ProjectId, member.MemberId);
                            if (pid > 0)
                            {
                                coauthors.Add(pid);
                            }
                        }
                    }
                }

                if (coauthors.Any())
                {
                    BusinessStudio.AddUserToDraftList(resource.IdeaId, resource.AuthorId, coauthors, false);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Sauvegarder les proprietés d'une ressource ou les supprimer
        /// </summary>
        /// <param name="key">Clé de la propriété</param>
        /// <param name="value">Valeur de la propriété</param>
        /// <param name="resourceId">ID de la resource</param>
        public static void SetOrDropExtProp(string key, string value, int resourceId)
        {
            // Null, empty or whitespace values drop the property, so callers clear a setting by
            // passing blank text.
            if (string.IsNullOrWhiteSpace(value))
            {
                Services.ServicesIdea.DropExtProp(key, resourceId);
            }
            else
            {
                Services.ServicesIdea.SetExtProp(key, value, resourceId);
            }
        }

        /// <summary>
        /// Importer les ressources du Hub
        /// </summary>
        /// <param name="hubResource">La resource</param>
        public static void ImportHubResource(EntityIdea hubResource)
        {
            // Imports only when no learn copy exists. The copy is sent for the hub author's
            // membership in the current project, or the membership of member 1 when the author has
            // none, with forceUpdate true.
            var _resource = GetLearnResource(hubResource.IdeaId, BusinessCommon.CurrentProject.ProjectId);
            if (_resource == null)
            {
                var currentPMember = BusinessProjectMember.Get(BusinessProjectMember.GetProjectMemberId(BusinessCommon.CurrentProjectId, hubResource.Author.MemberId));
                if (currentPMember == null || currentPMember.PMemberId == 0)
                {
                    currentPMember = BusinessProjectMember.Get(BusinessProjectMember.GetProjectMemberId(BusinessCommon.CurrentProjectId, 1));
                }

                BusinessResource.SendToPortal(hubResource.IdeaId, BusinessCommon.CurrentProjectId, currentPMember, true);
            }
        }

        /// <summary>
        /// Télécharger une image
        /// </summary>
        /// <param name="url">L'url de l'image</param>
        /// <param name="log">Les logs de l'erreur téléchargement</param>
        /// <returns>Retourne une image via l'url</returns>
        public static async Task<Image> DownloadImage(string url, BatchLog log = null)
        {
            try
            {
                // TLS 1.0 to 1.2 are enabled process-wide before the request. The image is built
                // from the bytes of a synchronous DownloadData call made after the awaited
                // download; any failure is logged to the batch log when given and null is
                // returned.
                var client = new WebClient();
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                await client.DownloadDataTaskAsync(url);

                return Image.FromStream(new MemoryStream(client.DownloadData(url)));
            }
            catch (Exception e)
            {
                log?.Catch(e, "cannot download image : " + url);
                return null;
            }
        }

        /// <summary>
        /// Ajoute vers le destination d'une resource
        /// </summary>
        /// <param name="resourceId">ID de la resource</param>
        /// <param name="listId">ID de la list</param>
        public static void AddToDestination(int resourceId, int listId)
        {
            ServicesIdea.AddDestination(listId, resourceId);
        }

        /// <summary>
        /// Envois un mail au référents d'une selon lors de la création d'une resource
        /// </summary>
        /// <param name="referents">Liste des référents</param>
        /// <param name="resource">Resource</param>
        public static void NotifyReferentOnCreate(List<string> referents, EntityIdea resource)
        {
            // A null list does nothing. Ids already among the resource's referents are skipped,
            // and a non-numeric id parses to 0.
            if (referents == null)
            {
                return;
            }

            foreach (var v in referents)
            {
                int id;
                int.TryParse(v, out id);
                if (!resource.Referents.Select(x => x.ProjectMemberId).Contains(id))
                {
                    //send email
                    BusinessEmail.SendToResourceReferent(resource, Services.Common.CurrentPMember, ServicesPMember.Get(id));
                }
            }
        }

        /// <summary>
        /// Vérifie si un référent a déjà été notifié pour une resource et l'enregistre
        /// </summary>
        /// <param name="projectMemberId">ID du participant</param>
        /// <param name="resourceId">ID de la resource</param>
        /// <returns>Retourne vrai si le référent avait déjà été notifié</returns>
        private static bool CheckReferentNotified(int projectMemberId, int resourceId)
        {
            // Reads the member's JSON list, adds the resource if missing, and saves the list back
            // every time. Returns true if it was already there, false on the first notification.
            var notified = true;
            var referentNotifiedResources = new List<int>();
            var referentNotifiedResourcesRaw = BusinessProjectMember.GetExtProp(projectMemberId, "ReferentResource_Notified");
            if (!string.IsNullOrEmpty(referentNotifiedResourcesRaw))
            {
                referentNotifiedResources = Newtonsoft.Json.JsonConvert.DeserializeObject<List<int>>(referentNotifiedResourcesRaw);
            }

            if (!referentNotifiedResources.Contains(resourceId))
            {
                referentNotifiedResources.Add(resourceId);
                notified = false;
            }

            referentNotifiedResourcesRaw = Newtonsoft.Json.JsonConvert.SerializeObject(referentNotifiedResources);
            BusinessProjectMember.SetExtProp("ReferentResource_Notified", referentNotifiedResourcesRaw, projectMemberId);
            return notified;
        }

        /// <summary>
        /// Savoir si une ressource est synchrone
        /// </summary>
        /// <param name="resource">Resource</param>
        /// <returns>Retourne vrai si la resource est synchrone</returns>
        public static bool IsSynchrounous(EntityIdea resource)
        {
            if (resource != null)
            {
                // Live and conference sessions are synchronous; classroom sessions only when
                // IsSessionLibre is set.
                return
                    resource?.Modality?.Type == SystemTagType.Session_Live ||
                    resource?.Modality?.Type == SystemTagType.Session_Conference ||
                    (resource?.Modality?.Type == SystemTagType.Session_Classe && resource.IsSessionLibre) == true;
            }

            return false;
        }

        /// <summary>
        /// Filtrer la liste par un code
        /// </summary>
        /// <param name="resources">La resource</param>
        /// <returns>Retourne une liste des resources filtré par code</returns>
        public static IEnumerable<EntityIdea> FilterByCode(IEnumerable<EntityIdea> resources)
        {
            var localizedResources = new List<EntityIdea>();
            // Resources are grouped by Code; a single entry is kept, otherwise the one in the
            // current culture, or else the first. Example: code A in fr and en with culture en
            // keeps the en one. Null codes form one group.
            var resourcesByCode = resources.GroupBy(x => x.Code);
            foreach (var resourceGroupedByCode in resourcesByCode)
            {
                if (resourceGroupedByCode.Count() == 1)
                {
                    localizedResources.Add(resourceGroupedByCode.First());
                }
                else
                {
                    var inCurrentLanguage = resourceGroupedByCode.Where(x => x.Language == BusinessCommon.CurrentCulture).FirstOrDefault();
                    if (inCurrentLanguage != null)
                    {
                        localizedResources.Add(inCurrentLanguage);
                    }
                    else
                    {
                        localizedResources.Add(resourceGroupedByCode.FirstOrDefault());
                    }
                }
            }

            return localizedResources;
        }

        /// <summary>
        /// Récupére les destinations de la ressource
        /// </summary>
        /// <param name="resourceId">L'ID de la resource</param>
        /// <returns>Retourne les listes de destination de la ressource</returns>
        public static IEnumerable<EntityList> GetDestinations(int resourceId)
        {
            return ServicesIdea.GetDestination(resourceId);
        }

        /// <summary>
        /// Récupère les ressources recommandées par les utilisateurs du portail
        /// </summary>
        /// <param name="projectMemberId">ID du participant</param>
        /// <param name="row">Nombre de collumns</param>
        /// <returns>Retourne les resources recommandées par les utilisateurs du portail</returns>
        public static IEnumerable<int> GetRecommendedByUsers(int projectMemberId, int? row = null)
        {
            // Recommendations of type idea with numeric ids, newest first; Distinct keeps the
            // first occurrence, then row limits the count when given.
            IEnumerable<int> ids = BusinessRecommendations.RecommendationReceivedBy(projectMemberId).Distinct().OrderByDescending(x => x.CreationDate).Where(x => x.ObjectType == "idea" && int.TryParse(x.ObjectId, out _)).Select(x => int.Parse(x.ObjectId));
            ids = ids.Distinct().ToList();
            if (row != null)
            {
                ids = ids.Take<int>(row.Value);
            }

            return ids;
        }

        /// <summary>
        /// Récupère format de la ressource
        /// </summary>
        /// <param name="resource">La resource</param>
        /// <returns>Retourne le libellé traduit du format de la ressource</returns>
        public static string GetFormatText(EntityIdea resource)
        {
            // The format values facetoface and distancing map to three translations; both give the
            // combined text, none or other values give empty.
            if (resource.Format == null || !resource.Format.Any())
            {
                return string.Empty;
            }
            else if (resource.Format.Contains("distancing") && resource.Format.Contains("facetoface"))
            {
                return BusinessResourceManager.GetStaticTranslation("tResourcePresentialAnddistancing");
            }
            else if (resource.Format.Contains("facetoface"))
            {
                return BusinessResourceManager.GetStaticTranslation("tResourcePresential");
            }
            else if (resource.Format.Contains("distancing"))
            {
                return BusinessResourceManager.GetStaticTranslation("tResourceDistancing");
            }

            return string.Empty;
        }

        /// <summary>
        /// Ajoute un compétence à une resource
        /// </summary>
        /// <param name="comptencyId">ID de la compétence</param>
        /// <param name="resourceId">ID de la resource</param>
        public static void AddCompetencies(int comptencyId, int resourceId)
        {
            Services.ServicesIdea.AddCompetencies(comptencyId, resourceId);
        }

        /// <summary>
        /// Retirer une compétence d'une resource
        /// </summary>
        /// <param name="comptencyId">ID de la compétence</param>
        /// <param name="resourceId">ID de la resource</param>
        public static void RemoveCompetencies(int comptencyId, int resourceId)
        {
            Services.ServicesIdea.RemoveCompetencies(comptencyId, resourceId);
        }

        /// <summary>
        /// Récupère la liste des ressources à venir
        /// </summary>
        /// <param name="projectId">ID de l'espace</param>
        /// <param name="rowCount">Nombre de lignes</param>
        /// <returns>Retourne la liste des ressources à venir</returns>
        public static List<EntityIdea> GetComingResourceEvents(int projectId, int rowCount)
        {
            return Services.ServicesIdea.GetComingResourceEvents(projectId, rowCount);
        }

        /// <summary>
        /// Récupère la liste des espaces portail appartenant à la ressource
        /// </summary>
        /// <param name="resourceId">ID de la resource</param>
        /// <param name="projectId">ID de l'espace</param>
        /// <returns>Retourne la liste des espaces portail appartenant à la ressource</returns>
        public static List<EntityProject> GetPortalProjects(int resourceId, int projectId)
        {
            List<EntityProject> projects = new List<EntityProject>();
            // Each copy's project is listed once when it is a Learn project and the copy is not in
            // its trash.
            foreach (EntityIdea idea in ServicesIdea.GetByParentId(resourceId))
            {
                EntityProject _project = BusinessProject.Get(idea.ProjectId);
                if (
                    _project != null &&
                    _project.ProjectId > 0 &&
                    _project.Kind == ProjectKind.Learn &&
                    projects.Any(x => x.ProjectId == _project.ProjectId) == false
                    )
                {
                    if (!IsInTrashList(idea.IdeaId, idea.ProjectId))
                    {
                        projects.Add(_project);
                    }
                }
            }

            return projects;
        }

        /// <summary>
        /// Compte les quiz dans une ressource
        /// </summary>
        /// <param name="resourceId">ID de la ressource</param>
        /// <returns>Retourne le nombre de quiz</returns>
        public static int IdeaCountQuizs(int resourceId)
        {
            return ServicesIdea.IdeaCountQuizs(resourceId);
        }
    }
}
