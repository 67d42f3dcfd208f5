/*
 * Back-office business layer for articles. It passes simple reads through to ServicesArticle, and
 * its listing queries choose a member, project or guest source from the session mode and the
 * language-filtering config. It also selects popups, and its Save method maps an EditorForArticle
 * onto an article. Save creates or reloads the article, rewrites its tags, themes, destinations,
 * extended properties and media, persists it through ServicesMessage.Save, and then links staged
 * attachments. Popup state lives in extended properties: Save writes isPopup and frequency (in
 * hours) on the message, and DisplayPopup stamps the member's last-shown time, which GetPopup
 * compares against. File names from the editor and from uploads are joined to storage folders
 * through PathUnder.
 */
using Entities;
using kernel;
using kernel.Enums;
using mltctrl;
using Models.Areas.BackOffice.EditorFor;
using Models.Areas.Shared;
using Services;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace Business
{
    public static class BusinessArticle
    {
        /// <summary>
        /// Writes the 'deleted' trace entry with the title before calling article.Delete, so the
        /// log entry exists even when the delete then returns false.
        /// </summary>
        public static bool Delete(Article article)
        {
            new TraceLogManager("deleted", "article", (int?)article.ArticleId, new { article.Title, Bo = "BackOffice" });
            return article.Delete();
        }

        public static IEnumerable<EntityArticle> GetAll(int projectId)
        {
            return ServicesArticle.GetAll(projectId);
        }

        /// <summary>
        /// Resolves each message listed for the current member (up to rowCount) to its full
        /// article, one ServicesArticle.Get call per item, keeping the service's order.
        /// </summary>
        public static ICollection<EntityMessage> GetAllForProjectMember(int rowCount)
        {
            var r = new List<EntityMessage>();
            foreach (var m in ServicesPMember.GetAllArticles(rowCount, Common.CurrentPMember.PMemberId))
            {
                r.Add(ServicesArticle.Get(m.MessageId));
            }
            return r;
        }

        /// <summary>
        /// Guest sessions read project-wide articles; otherwise the current member's article list
        /// is used.
        /// </summary>
        public static List<EntityMessage> GetAllForProjectMemberHighlighted(int rowCount)
        {
            if (BusinessCommon.GuestModeSessionEnabled)
            {
                return ServicesProject.GetArticles(string.Empty, true, rowCount, true);
            }

            return ServicesPMember.GetAllArticles(string.Empty, true, true, rowCount, Common.CurrentPMember.PMemberId).ToList();
        }

        /// <summary>
        /// Returns the first article flagged isPopup that is due for the current member, after
        /// recording the display time through DisplayPopup; returns null when none is due.
        /// </summary>
        public static EntityMessage GetPopup()
        {
            var articles = new List<EntityMessage>();
            // Language filtering takes precedence over guest mode, and in that branch the member
            // id passed is 0.
            if(CfgVar.USE_LNG_FILTERING == 1)
            {
                articles = ServicesPMember.GetAllArticles(Common.CurrentCulture, (CfgVar.USE_LNG_FILTERING_NULL_ALLOWED == 1), false, 0, 0).ToList();
            }
            else if (BusinessCommon.GuestModeSessionEnabled)
            {
                articles = ServicesProject.GetArticles(string.Empty, true, 0, true);
            }
            else
            {
                articles = ServicesPMember.GetAllArticles(string.Empty, true, false, 0, Common.CurrentPMember.PMemberId).ToList();
            }

            if (Common.CurrentPMember == null)
                return null;

            foreach (var message in articles)
            {
                // Per-member time this article was last shown as a popup, stored in round-trip
                // ('O') format by DisplayPopup; an empty value means it was never shown.
                string value =
                    ServicesPMember.GetExtProp("popup_" + message.MessageId, Common.CurrentPMember.PMemberId);

                bool isPopup;
                // A missing or non-boolean isPopup value leaves isPopup false, so the article is
                // skipped.
                bool.TryParse(ServicesMessage.GetExtProp("isPopup", message.MessageId).ToLower(), out isPopup);
                if (isPopup)
                {
                    if (!string.IsNullOrEmpty(value))
                    {

                        // If the stored timestamp cannot be parsed, the error is logged and now is
                        // used instead, which with a positive frequency keeps the popup hidden for
                        // that period.
                        var date = DateTime.Now;
                        try
                        {
                            date = DateTime.Parse(value);
                        }
                        catch (Exception ex)
                        {
                            BusinessElmah.Log(ex);
                        }

                        // frequency is in hours, because Save converts months, weeks and days to
                        // hours; an unparsable value stays 0, which makes the popup due
                        // immediately.
                        double frequency;
                        double.TryParse(ServicesMessage.GetExtProp("frequency", message.MessageId),
                            out frequency);
                        date = date.AddHours(frequency);

                        // Example: last shown at 10:00 with frequency 24 gives 10:00 the next day,
                        // and before then the article is skipped. A local request bypasses the
                        // wait and shows it every time.
                        if ((date - DateTime.Now).TotalMilliseconds > 0 &&
                            !HttpContext.Current.Request.IsLocal)
                            continue;

                        return DisplayPopup(message);
                    }
                    // Never shown to this member before, so it is due right away.
                    return DisplayPopup(message);
                }
            }

            return null;
        }

        /// <summary>
        /// Stamps the current time as this member's last display of the article, then reloads the
        /// message; GetPopup reads this stamp to space out repeats.
        /// </summary>
        public static EntityMessage DisplayPopup(EntityMessage article)
        {
            ServicesPMember.SetExtProp("popup_" + article.MessageId, DateTime.Now.ToString("O"),
                Common.CurrentPMember.PMemberId);
            return ServicesMessage.Get(article.MessageId);
        }

        /// <summary>
        /// Keeps the theme's highlighted messages whose window includes now. A null or
        /// DateTime.MinValue bound counts as open, and both bounds are inclusive. Example: From set
        /// to yesterday with To null keeps the message, while To set to yesterday drops it.
        /// </summary>
        public static IEnumerable<EntityMessage> GetHighlightedArticlesByThemeId(int themeId)
        {
            return ServicesMessage.GetMessageByTheme(themeId).Where(entityMessage => entityMessage.IsHighlighted 
                && (entityMessage.HighlightedFrom == null 
                    || entityMessage.HighlightedFrom == DateTime.MinValue
                        || DateTime.Compare(DateTime.Now, entityMessage.HighlightedFrom.Value) >= 0 )
                && (entityMessage.HighlightedTo == null
                    || entityMessage.HighlightedTo == DateTime.MinValue
                        || DateTime.Compare(DateTime.Now, entityMessage.HighlightedTo.Value) <= 0));
        }

        public static EntityArticle Get(int articleId)
        {
            return ServicesArticle.Get(articleId);
        }

        /// <summary>
        /// Applies the editor to a new or existing article and persists it; returns null when
        /// editor is null. System tags, themes and organizations are cleared and then rebuilt from
        /// the editor, so values not posted are removed.
        /// </summary>
        public static EntityArticle Save(EditorForArticle editor, HttpRequestBase request, TempDataDictionary tempData)
        {
            if (editor != null)
            {
                // An id of 0 means a new article. It is created with the editor's main values and
                // with the member and project from the session, and the steps below then run on it
                // as on an existing article.
                if (editor.Article == null || editor.Article.ArticleId == 0)
                {
                    editor.Article = ServicesArticle.Create(Common.CurrentProjectId, Common.CurrentPMember.PMemberId,
                        editor.Title.Value.Trim(), editor.Content.Value?.Trim(), editor.Comment.Value, editor.Destinations?.SelectedDestination, 0, highlighted: editor.Highlighted.Value);

                    new TraceLogManager("created", "article", (int?)editor.Article.ArticleId, new
                    {
                        editor.Article.Title,
                        Bo = "BackOffice"
                    });
                }
                else
                {
                    // Existing articles are reloaded from storage, so the edits below start from
                    // the saved state rather than from the posted object.
                    editor.Article = ServicesArticle.Get(editor.Article.ArticleId);

                    new TraceLogManager("updated", "article", (int?)editor.Article.ArticleId, new
                    {
                        editor.Article.Title,
                        Bo = "BackOffice"
                    });
                }

                EntityPMember pMember = BusinessCommon.CurrentPMember;

                editor.Article.Title = editor.Title?.Value.Trim();
                editor.Article.Content = editor.Content?.Value?.Trim();

                // The language property is written only when a value is posted; an empty value
                // leaves the previous language in place.
                if (editor.Languages != null && !string.IsNullOrEmpty(editor.Languages.Value))
                {
                    ServicesMessage.SetExtProp("lng", editor.Languages.Value, editor.Article.ArticleId);
                }

                // All existing system tags are removed, then at most one is added back from the
                // posted id; a non-numeric value leaves the article without a system tag.
                editor.Article.SystemTags.ForEach(x => { ServicesMessage.RemoveTag(x.TagId, editor.Article.ArticleId); });

                int sysTagId;
                if (int.TryParse(editor.SystemTags?.Value, out sysTagId))
                {
                    ServicesMessage.AddTag(sysTagId, editor.Article.ArticleId);
                }

                // Themes follow the same clear-then-add pattern: each posted value that parses as
                // an int becomes a category, and other values are ignored.
                editor.Article.Themes?.ForEach(x => { ServicesMessage.RemoveCategory(x.TagId, editor.Article.ArticleId); });

                int tagId;
                if (editor.Themes != null)
                {
                    if (editor.Themes?.Values != null)
                    {
                        foreach (var id in editor.Themes?.Values)
                        {
                            if (int.TryParse(id, out tagId))
                            {
                                ServicesMessage.AddCategory(tagId, editor.Article.ArticleId);
                            }
                        }
                    }
                }

                if (editor.Comment != null)
                {
                    editor.Article.AllowComments = editor.Comment.Value;
                }

                // Organization destinations are always cleared; they are saved again below only
                // when 'L' is selected with organizations.
                ServicesMessage.DeleteOrganizations(editor.Article.ArticleId);

                if (editor.Article.Destinations != null && editor.Article.Destinations.Any())
                {
                    var myList = ServicesPMember.GetLists(pMember.PMemberId, false);

                    // For 'L' without the all-destination admin feature, only the lists returned
                    // for the current member are removed, so other lists stay attached; in every
                    // other case all list destinations are removed.
                    if (editor.Destinations?.SelectedDestination == "L" && !FeaturesManager.Admin.HasAccessToAllDestinationInEventAdmin)
                    {
                        foreach (var l in editor.Article.Destinations.Where(x => myList.Any(y => y.ListId == x.ListId)))
                        {
                            ServicesMessage.RemoveDestination(l.ListId, editor.Article.ArticleId);
                        }
                    }
                    else
                    {
                        foreach (var l in editor.Article.Destinations)
                        {
                            ServicesMessage.RemoveDestination(l.ListId, editor.Article.ArticleId);
                        }
                    }
                }

                // Guest access is dropped first and set back to 'true' only when 'G' is selected,
                // so switching to another destination removes it.
                ServicesMessage.DropExtProp("guestaccess", editor.Article.ArticleId);

                if (editor.Destinations?.SelectedDestination == "L")
                {
                    if (editor.Destinations.Organizations != null &&
                        !string.IsNullOrWhiteSpace(editor.Destinations.Organizations.SelectedOrganizations))
                    {
                        List<int> organizationIds = new List<int>();

                        // Comma-separated ids are parsed one by one: '4,x,9' gives [4, 9], and
                        // unparsable entries are skipped.
                        var items = editor.Destinations.Organizations.SelectedOrganizations.Split(',');

                        foreach (string item in items)
                        {
                            int oId;

                            if (int.TryParse(item, out oId))
                                organizationIds.Add(oId);
                        }

                        BusinessEvent.SaveEventOrganizationsDestination(editor.Article.ArticleId, organizationIds);
                    }

                    if (editor.Destinations.List != null)
                    {
                        if (editor.Destinations?.List?.Values != null)
                        {
                            foreach (var id in editor.Destinations?.List?.Values)
                            {
                                if (int.TryParse(id, out tagId))
                                {
                                    ServicesMessage.AddDestination(tagId, editor.Article.ArticleId);
                                }
                            }
                        }
                    }
                }
                else if (editor.Destinations?.SelectedDestination == "G")
                {
                    ServicesMessage.SetExtProp("guestaccess", "true", editor.Article.ArticleId);
                }

                try
                {
                    // Only a path that is not a thumbnail and contains no 'http' is copied into
                    // storage. Its last segment ('a.jpg' from '/tmp/up/a.jpg') is resolved under
                    // the media folder through PathUnder, which throws if the name leaves that
                    // folder.
                    if (!string.IsNullOrWhiteSpace(editor.Illustration?.Path) &&
                        !editor.Illustration.Path.Contains("/thumbnails/") &&
                        !editor.Illustration.Path.ToLower().Contains("http"))
                    {
                        var filename = editor.Illustration.Path.Split('/')[
                            editor.Illustration.Path.Split('/').Length - 1];
                        editor.Article.Illustration = ServicesArticle.SaveIllustration(editor.Article,
                            PathUnder(CfgVar.MEDIA_STORAGE_PATH + 2 + "\\", filename));
                    }
                    else if (editor.Illustration != null && string.IsNullOrEmpty(editor.Illustration.Path))
                    {
                        // Reached when an illustration is posted with an empty path; a null
                        // Illustration leaves the current one unchanged.
                        editor.Article.Illustration = null;
                    }
                }
                catch (Exception ex)
                {
                    // Illustration failures, including a PathUnder rejection, are logged and the
                    // save continues.
                    BusinessElmah.Log(ex);
                }

                try
                {

                    // The video type is written before the path branch, so it is updated even when
                    // the video copy below fails.
                    ServicesMessage.SetOrDropExtProp("SYS_Article_VideoType", editor.Video?.PathType,
                        editor.Article.ArticleId);
                    if (!string.IsNullOrWhiteSpace(editor.Video?.Path) && !editor.Video.Path.Contains("/thumbnails/") &&
                        !editor.Video.Path.ToLower().Contains("http"))
                    {
                        // Local uploads go through BusinessCommon.SaveVideo and its result is
                        // stored; remote paths, thumbnail paths and null are stored as given.
                        var filename = editor.Video.Path.Split('/')[editor.Video.Path.Split('/').Length - 1];
                        ServicesMessage.SetOrDropExtProp("SYS_Article_Video",
                            BusinessCommon.SaveVideo(editor.Article.ArticleId, editor.Article.ProjectId,
                                PathUnder(CfgVar.MEDIA_STORAGE_PATH + 1 + "\\", filename), "Article"), editor.Article.ArticleId);
                    }
                    else
                    {
                        ServicesMessage.SetOrDropExtProp("SYS_Article_Video", editor.Video?.Path,
                            editor.Article.ArticleId);
                    }
                }
                catch (Exception ex)
                {
                    BusinessElmah.Log(ex);
                }

                // Stored as bool.ToString ('True' or 'False'); GetPopup lowercases the value
                // before parsing it.
                ServicesMessage.SetExtProp("isPopup", editor.IsPopup.Value.ToString(),
                    editor.Article.ArticleId);

                int frequency;
                // Duration is converted to hours for GetPopup, with a month counted as 30 days.
                // Example: Duration '2' with unit 'W' gives 2 * 24 * 7 = 336, and an unknown unit
                // is treated as days.
                if (editor.IsPopup.Value && int.TryParse(editor.IsPopup.Duration, out frequency))
                {
                    double value = -1;
                    switch (editor.IsPopup.DurationUnit)
                    {
                        case "M":
                            value = frequency * 24 * 30;
                            break;
                        case "W":
                            value = frequency * 24 * 7;
                            break;
                        case "D":
                            value = frequency * 24;
                            break;
                        case "H":
                            value = frequency;
                            break;
                        default:
                            value = frequency * 24;
                            break;
                    }

                    ServicesMessage.SetExtProp("frequency", value.ToString(), editor.Article.ArticleId);

                    // An empty redirect link leaves any stored redirectUrl in place while the
                    // popup stays on.
                    if (!string.IsNullOrEmpty(editor.IsPopup.RedirectLink))
                    {
                        ServicesMessage.SetExtProp("redirectUrl", editor.IsPopup.RedirectLink, editor.Article.ArticleId);
                    }
                }
                else
                {
                    // Turning the popup off, or posting a non-numeric duration, removes both
                    // frequency and redirectUrl.
                    ServicesMessage.DropExtProp("frequency", editor.Article.ArticleId);
                    ServicesMessage.DropExtProp("redirectUrl", editor.Article.ArticleId);
                }

                // An autocomplete posted with no values drops the associated resources, while a
                // null autocomplete leaves them untouched. GetAssociatedResources reads the stored
                // value back by splitting it on commas.
                if (editor.ResourceAutoComplete != null)
                {
                    if (editor.ResourceAutoComplete?.Values == null)
                    {
                        ServicesMessage.DropExtProp("Article_AssociatedResources", editor.Article.ArticleId);
                    }
                    else
                    {
                        ServicesMessage.SetExtProp("Article_AssociatedResources", editor.ResourceAutoComplete.Values, editor.Article.ArticleId);
                    }
                }

                // Dates are converted from the member's culture to yyyyMMdd and parsed with the
                // invariant culture; a blank or unparsable date leaves that bound as it was.
                // Turning highlighting off clears both bounds.
                if (editor.Highlighted != null && editor.Highlighted.Value)
                {
                    editor.Article.IsHighlighted = editor.Highlighted.Value;
                    DateTime stDate;
                    if (!string.IsNullOrWhiteSpace(editor.Highlighted.StartDate) &&
                        DateTime.TryParseExact(Utils.GetStringDateFromSpecificCulture(editor.Highlighted.StartDate, Common.CurrentPMember.Culture), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None,
                            out stDate))
                    {
                        editor.Article.HighlightedFrom = stDate;
                    }

                    DateTime edDate;
                    if (!string.IsNullOrWhiteSpace(editor.Highlighted.EndDate) &&
                        DateTime.TryParseExact(Utils.GetStringDateFromSpecificCulture(editor.Highlighted.EndDate, Common.CurrentPMember.Culture), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None,
                            out edDate))
                    {
                        editor.Article.HighlightedTo = edDate;
                    }
                }
                else if (editor.Highlighted != null && !editor.Highlighted.Value)
                {
                    editor.Article.IsHighlighted = false;
                    editor.Article.HighlightedFrom = null;
                    editor.Article.HighlightedTo = null;
                }
                ServicesMessage.Save(editor.Article);

                BusinessExtPropDef.Save("dynamicalExtProp.", editor.Article.ArticleId, ExtPropDefKind.Articles,
                    request, editor.Article.ProjectId);

                // Uploads staged in TempData under 'Attachments' are linked to the saved article
                // and then cleared, so a later save does not attach them twice.
                if (tempData != null && tempData["Attachments"] != null)
                {
                    foreach (var file in (IEnumerable<BusinessFineUpload>)tempData["Attachments"])
                    {
                        AddAttachment(file, editor.Article.ArticleId, editor.Article.ProjectId);
                    }

                    tempData["Attachments"] = null;
                }
            }

            return editor?.Article;
        }

        /// <summary>
        /// Creates a document record for an upload staged in the temp folder, links it to the
        /// article and copies the file into the document's storage. Images also get a thumbnail and
        /// a preview, and videos are flagged. Nothing happens when articleId is not positive or the
        /// upload has no file name, and any error is logged rather than thrown.
        /// </summary>
        public static void AddAttachment(BusinessFineUpload upload, int articleId, int projectId)
        {
            try
            {
                if (articleId > 0 && upload != null && upload.Filename != null)
                {
                    var attachment = new Document();

                    int size;
                    // The stream length is a long; if it exceeds the int range, TryParse fails and
                    // the size is recorded as 0.
                    int.TryParse(upload.InputStream.Length.ToString(), out size);

                    attachment.Create(projectId, Common.CurrentPMember.PMemberId,
                        upload.Filename, size);

                    attachment.LinkTo("article", articleId);

                    if (Utils.CreateFolder(attachment.StorageLocation))
                    {
                        // The copy runs only when the storage folder exists or was created, and
                        // PathUnder checks the source name against the temp folder.
                        System.IO.File.Copy(PathUnder(CfgVar.DOC_STORAGE_TEMPDIR, upload.Filename),
                            attachment.StorageLocation + attachment.StorageFileName);
                    }

                    // The extension is the text after the last dot, lowercased: 'Photo.JPG' gives
                    // 'jpg', and a name without a dot yields the whole name.
                    var extension = upload.Filename.Substring(upload.Filename.LastIndexOf(".") + 1).ToLower();

                    if (Utils.IsImageExtension(extension))
                    {
                        // Per-project thumbnail folder. The 'tb_' copy uses the thumbnail limits
                        // and the 'pr_' copy uses the preview limits, and both are named from the
                        // stored file name plus the extension.
                        var thumbnails_path = CfgVar.THUMBNAIL_STORAGE_PATH + "tipi_" + projectId + "\\";
                        Utils.CreateFolder(thumbnails_path);

                        var full_path = attachment.StorageLocation + attachment.StorageFileName;

                        var thumbnailPath = thumbnails_path + "tb_" + attachment.StorageFileName + "." + extension;
                        Utils.ResizeImage(full_path, thumbnailPath, CfgVar.THUMBNAIL_MAX_WIDTH, CfgVar.THUMBNAIL_MAX_HEIGHT);

                        var thumbnailPath2 = thumbnails_path + "pr_" + attachment.StorageFileName + "." + extension;
                        Utils.ResizeImage(full_path, thumbnailPath2, CfgVar.PREVIEW_MAX_WIDTH, CfgVar.PREVIEW_MAX_HEIGHT);
                    }
                    else if (Utils.IsVideoExtension(extension))
                    {
                        // Videos are only flagged and updated; no thumbnail is generated for them.
                        attachment.IsVideo = true;
                        attachment.VideoService = "Viddler";
                        attachment.Update();
                    }
                }
            }
            catch (Exception ex)
            {
                BusinessElmah.Log(ex);
            }
        }

        /// <summary>
        /// Returns baseFolder + fileName unchanged, but only after checking, case-insensitively,
        /// that its full path starts with the full path of baseFolder; an empty baseFolder uses the
        /// current directory as the root. Example: base 'C:\media\' with '..\x.txt' resolves to
        /// 'C:\x.txt' and throws UnauthorizedAccessException.
        /// </summary>
        private static string PathUnder(string baseFolder, string fileName)
        {
            var path = baseFolder + fileName;
            var root = string.IsNullOrEmpty(baseFolder)
                ? Directory.GetCurrentDirectory().TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar
                : Path.GetFullPath(baseFolder);
            if (!Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase))
            {
                throw new UnauthorizedAccessException("File name points outside its storage folder: " + fileName);
            }
            return path;
        }

        /// <summary>
        /// Chooses the query by mode, then by filter: tagId wins over themeId, and with neither
        /// set, all articles are read. Language filtering passes the current culture, otherwise an
        /// empty string, and duplicates are removed with EntityMessageComparer. projectMemberId and
        /// highlightedOnly are used only in guest mode with no tag or theme.
        /// </summary>
        public static IEnumerable<EntityMessage> GetAllArticles(bool guestMode, int tagId = 0, int themeId = 0, int projectMemberId = 0, bool highlightedOnly = false)
        {
            var Articles = new List<EntityMessage>();

            if (guestMode)
            {
                if (tagId > 0)
                {
                    Articles = ServicesProject.GetArticlesFromTag(BusinessCommon.CurrentProjectId, tagId, CfgVar.USE_LNG_FILTERING == 1 ? BusinessCommon.CurrentCulture : string.Empty, CfgVar.USE_LNG_FILTERING_NULL_ALLOWED == 1, 0, false);
                }
                else if (themeId > 0)
                {
                    // Guest-mode theme results are reloaded one at a time through Get, so each
                    // entry is a full article.
                    ServicesProject.GetArticlesFromCat(themeId, CfgVar.USE_LNG_FILTERING == 1 ? BusinessCommon.CurrentCulture : string.Empty, CfgVar.USE_LNG_FILTERING_NULL_ALLOWED == 1, false).ForEach(x =>
                    {
                        Articles.Add(Get(x.MessageId));
                    });
                }
                else
                {
                    Articles = ServicesProject.GetArticles(CfgVar.USE_LNG_FILTERING == 1 ? BusinessCommon.CurrentCulture : string.Empty, CfgVar.USE_LNG_FILTERING_NULL_ALLOWED == 1, projectMemberId,highlightedOnly);
                }
            }
            else
            {
                if (tagId > 0)
                {
                    Articles = ServicesPMember.GetAllMessagesFromTag(tagId, 0, "A", string.Empty,
                        CfgVar.USE_LNG_FILTERING == 1 ? BusinessCommon.CurrentCulture : string.Empty,
                        CfgVar.USE_LNG_FILTERING_NULL_ALLOWED == 1, false, BusinessCommon.CurrentPMember.PMemberId, false);
                }
                else if (themeId > 0)
                {
                    Articles = ServicesPMember.GetMessagesFromCat(themeId, 0, "A", string.Empty,
                        CfgVar.USE_LNG_FILTERING == 1 ? BusinessCommon.CurrentCulture : string.Empty,
                        CfgVar.USE_LNG_FILTERING_NULL_ALLOWED == 1, false, BusinessCommon.CurrentPMember.PMemberId);
                }
                else
                {
                    // Uses member id 0 when no member is in session.
                    Articles = ServicesPMember.GetAllMessages(0, "A", string.Empty,
                        CfgVar.USE_LNG_FILTERING == 1 ? BusinessCommon.CurrentCulture : string.Empty,
                        CfgVar.USE_LNG_FILTERING_NULL_ALLOWED == 1, false, BusinessCommon.CurrentPMember?.PMemberId ?? 0).ToList();
                }
            }

            return Articles.Distinct(new EntityMessageComparer());
        }

        /// <summary>
        /// Copies the article for the current member with the 'copy_' prefix and the current
        /// culture, and returns whatever ServicesArticle.Clone returns.
        /// </summary>
        public static int Clone(int id)
        {
            return ServicesArticle.Clone(id, BusinessCommon.CurrentPMember.PMemberId, "copy_", true,
                BusinessCommon.CurrentCulture);
        }

        /// <summary>
        /// Returns the resources whose ids are stored comma-separated in
        /// Article_AssociatedResources, skipping those in the project's trash; guest sessions get
        /// only resources that carry guestaccess. Example: '12,15' yields up to two resources, and
        /// a non-integer entry makes Int32.Parse throw.
        /// </summary>
        public static List<EntityIdea> GetAssociatedResources(int id)
        {
            List<EntityIdea> resources = new List<EntityIdea>();
            string extProp = Get(id).GetExtPropKey("Article_AssociatedResources");
            if (!String.IsNullOrWhiteSpace(extProp))
            {
                var ideaList = extProp.Split(',').Select(x => Int32.Parse(x)).ToList();

                foreach (var ideaId in ideaList)
                {
                    if (!BusinessResource.IsInTrashList(ideaId, BusinessCommon.CurrentProjectId))
                    {
                        var res = BusinessResource.Get(ideaId, true);
                        if ((BusinessCommon.GuestModeSessionEnabled && res.HasExtPropKey("guestaccess")) ||
                            !BusinessCommon.GuestModeSessionEnabled)
                            resources.Add(res);
                    }
                }
            }

            return resources;
        }
    }
}
