/*
 * Manages books: resources flagged with the SYS_IsBook extended property, whose structure is held
 * in linked-idea rows keyed by the book id. A row with LinkedIdeaId 0 is a chapter (SectionIdeaId
 * is the chapter resource, SectionPosition its order). A row with a nonzero LinkedIdeaId places
 * that resource inside a chapter, ordered by Position. Listing merges a flag search with, for
 * members whose PMROLE is TMN, books they are referents of. Saving tags and flags the book, stores
 * its referents and grants them the BOK/MNG permission that CanEdit checks. Ordering methods
 * rewrite positions from a given id list, and adding a resource copies the book's visibility
 * settings onto it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Entities;
using kernel.Enums;
using Models.Areas.BackOffice;
using Models.Areas.BackOffice.EditorFor;
using Models.Areas.Shared;
using mltctrl;
using Services;

namespace Business
{
    public static class BusinessBook
    {
        /// <summary>
        /// Return book at project level
        /// </summary>
        /// <param name="checkAuthor">Does current user must be author of book ?</param>
        public static IEnumerable<EntityIdea> GetAll(bool checkAuthor = false)
        {
            // A nonzero value is the current member's id and is returned only when checkAuthor is
            // set and CheckBookAuthor sees the TMN role; it is passed to the search and also
            // decides whether referenced books are appended below.
            var filterByAuthor = checkAuthor ? CheckBookAuthor() : 0;
            // Searches the current project for resources whose SYS_IsBook property is "true". The
            // results come back as strings that must be parsed into ids.
            var ideasSearched = BusinessSearch.Search(BusinessCommon.CurrentMember.MemberId, BusinessCommon.CurrentProjectId, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, filterByAuthor, "", false, false, true, "SYS_IsBook", "true", language: null, sSort: "mostrecent");
            var ideas = new List<EntityIdea>();
            foreach (var searched in ideasSearched)
            {
                int ideaId;
                // TryParse leaves 0 on failure, so a non-numeric entry is skipped by the check
                // below just like a zero or negative id.
                int.TryParse(searched, out ideaId);
                if (ideaId <= 0) continue;
                AddResources(ref ideas, ideaId);
            }
            if (filterByAuthor > 0)
                AddBookReferencedForCurrentUser(ref ideas);  
            // Sorting by creation date runs after the merge, because referenced books are appended
            // after the searched ones.
            return ideas.OrderByDescending(x => x.CreationDate).ToList();
        }

        /// <summary>
        /// Loads the full resource and keeps only its title, thumbnail preview URL, id and creation
        /// date in a lightweight EntityIdea.
        /// </summary>
        private static void AddResources(ref List<EntityIdea> ideas, int ideaId)
        {
            var idea = BusinessResource.Get(ideaId, true);
            ideas.Add(new EntityIdea { Title = idea.Title, Illustration = idea.ThumbnailPreviewUrl, IdeaId = ideaId, CreationDate = idea.CreationDate });
        }

        private static void AddBookReferencedForCurrentUser(ref List<EntityIdea> ideas)
        {
            // Lists resources where the current member is a referent, restricted to those with
            // SYS_IsBook set to "true".
            foreach (var resourceId in BusinessResourceReferents.GetAllResourcesByReferentId(BusinessCommon.CurrentPMember.PMemberId, true, "SYS_IsBook", "true").Select(x => x.ResourceId))
            {
                // Skips ids already in the list so a book found by both the search and the
                // referent lookup appears once.
                if (!ideas.Any(x => x.IdeaId == resourceId))
                {
                    AddResources(ref ideas, resourceId);
                }
            }
        }
        private static int CheckBookAuthor()
        {
            // Plain string equality, so the role must be exactly "TMN"; any other value, including
            // a missing one, gives 0.
            return BusinessProjectMember.GetExtProp(BusinessCommon.CurrentPMember.PMemberId, "PMROLE") == "TMN" ? BusinessCommon.CurrentPMember.PMemberId : 0;
        }

        /// <summary>
        /// Determine if the given resource is a book
        /// </summary>
        /// <param name="resourceId">The resource to check</param>
        public static bool IsBook(int resourceId)
        {
            bool isBook;
            // bool.TryParse accepts "true" in any letter case; a missing or unparsable value
            // leaves isBook false.
            bool.TryParse(Services.ServicesIdea.GetExtProp("SYS_IsBook", resourceId), out isBook);
            return isBook;
        }

        public static void Save(HttpRequestBase request, EntityIdea resource, EditorForResource resourceEdit)
        {

            // Stores the per-language titles and descriptions from the request against the edited
            // resource's id.
            BusinessTranslations.Save(request, (lng, value) => Services.ServicesIdea.AddTranslation(lng, value, resourceEdit.Resource.IdeaId), (lng, value) => Services.ServicesIdea.AddDescriptionTranslation(lng, value, resourceEdit.Resource.IdeaId));
            var bookTag = ServicesTag.GetByExtId(Common.CurrentProjectId, "ETIPI_BOOK");
            // The ETIPI_BOOK system tag is looked up per project and created as undeletable when
            // absent or when it has id 0, so the first book saved in a project creates it.
            if (bookTag == null || bookTag.TagId == 0)
            {
                bookTag = BusinessTag.Create(new EntityTag { ExtId = "ETIPI_BOOK", Label = "ETIPI_BOOK", IsSystem = true, Undeletable = true, Type = SystemTagType.SYS_BOOK });
            }
            ServicesIdea.AddTag(bookTag.TagId, resourceEdit.Resource.IdeaId, true);
            // This flag is what GetAll searches on and what IsBook reads back.
            Services.ServicesIdea.SetExtProp("SYS_IsBook", "true", resourceEdit.Resource.IdeaId);
            // Referents may arrive null. They are normalised so the author id can always be
            // appended, which keeps the author a referent of their own book.
            if (resourceEdit.Referents == null)
                resourceEdit.Referents = new VMListBox();
            if (resourceEdit.Referents.Values == null)
                resourceEdit.Referents.Values = new List<string>();
           resourceEdit.Referents.Values.Add(resource.AuthorId.ToString());
           // Referents are stored before notification and permission granting, which both read the
           // same value list.
           BusinessResourceReferents.SaveList(resourceEdit.Referents.Values, resource.IdeaId);
            BusinessResource.NotifyReferentOnCreate(resourceEdit.Referents.Values, resource);
            // Grants each referent the BOK/MNG permission, which CanEdit accepts as edit rights on
            // any book.
            AddManageBookPermission(resourceEdit.Referents.Values);
        }

        public static VMBookDashboard LoadKpiDashboardModel(int bookId)
        {
            var chapters = GetByBookId(bookId);
            var book = BusinessResource.Get(bookId, true);
            return new VMBookDashboard
            {

                CountChapters = chapters.Count(x=>x.LinkedIdeaId == 0),
                CountBookViews = ServicesTracelog.GetCountByVerbsAndObject(BusinessCommon.CurrentProjectId, "viewed", "idea", bookId),
                CountBookVisitors = ServicesIdea.IdeaCountVisitor(bookId, BusinessCommon.CurrentProjectId),
                BookTitle  = book.Title,
                VisitsByMonth = VisitsByMonth(bookId),
                TopThreeCurrentWeekResources = TopThreeCurrentWeekResources(bookId),
                TopThreeCurrentYearResources = TopThreeCurrentYearResources(bookId),
                TopThreeCurrentMonthResources = TopThreeCurrentMonthResources(bookId),
            };
        }

        private static List<EntityIdea> TopThreeCurrentMonthResources(int bookId)
        {
            return ServicesIdeaLinkedIdea.TopThreeCurrentMonthResources(bookId, BusinessCommon.CurrentProjectId);
        }

        private static List<EntityIdea> TopThreeCurrentYearResources(int bookId)
        {
            return ServicesIdeaLinkedIdea.TopThreeCurrentYearResources(bookId, BusinessCommon.CurrentProjectId);
        }

        private static List<EntityIdea> TopThreeCurrentWeekResources(int bookId)
        {
            return ServicesIdeaLinkedIdea.TopThreeCurrentWeekResources(bookId, BusinessCommon.CurrentProjectId);
        }

        /// <summary>
        /// Builds a two-dataset bar chart. Month labels come only from the visit dictionary, so
        /// view counts line up with them by position; for example, key 3 gives the label translated
        /// from "tMonth3".
        /// </summary>
        private static VMChartReport VisitsByMonth(int bookId)
        {
            var resultDictionaryCountVisit = ServicesIdea.IdeaCountVisitorByMonth(bookId, BusinessCommon.CurrentProjectId);
            var resultDictionaryCountView = ServicesIdea.IdeaCountViewByMonth(bookId, BusinessCommon.CurrentProjectId);
            // Dataset and chart titles are translation keys, not display text.
            var viewsDataset = new VMChartReportData { BackgroundColor = "#e76732", Title = "tViewsCount" };
            var visitsDataset = new VMChartReportData { BackgroundColor = "#36A2EB", Title = "tVisitorCount" };
            var model = new VMChartReport { Title = "tVisitPerMonth", Height = 170, Type = "bar" };
            foreach (var items in resultDictionaryCountVisit)
            {
                model.Labels.Add(BusinessResourceManager.GetStaticTranslation(string.Format("tMonth{0}", items.Key)));
                visitsDataset.Datas.Add(items.Value.ToString());
            }
            foreach (var items in resultDictionaryCountView)
            {
                viewsDataset.Datas.Add(items.Value.ToString());
            }
            model.Graphics.Add(visitsDataset);
            model.Graphics.Add(viewsDataset);
            return model;
        }

        private static void AddManageBookPermission(List<string> referents)
        {
            // Entries that are not numeric or equal 0 are skipped, since TryParse leaves 0 on
            // failure.
            if (referents == null) return;
            foreach (var item in referents)
            {
                int authorId;
                int.TryParse(item, out authorId);
                if (authorId == 0) continue;
                Services.ServicesPMember.SetPermission("BOK", "MNG", true, authorId, false, BusinessCommon.CurrentProjectId);
                // Drops the cached permission entry so the new grant is seen at once; for member
                // 42 in project 7 the key is CachedPermission_BOK_MNG_42_7.
                CacheManager<int>.Remove(string.Format("CachedPermission_{0}_{1}_{2}_{3}", "BOK", "MNG", authorId, BusinessCommon.CurrentProjectId));
            }
        }

        private static void NotifyReferentOnCreate(List<string> referents, EntityIdea resource)
        {
            if (referents == null) return;
            foreach (var item in referents)
            {
                int authorId;
                int.TryParse(item, out authorId);
                if (authorId == 0) continue;

            }
        }
         
        /// <summary>
        /// Returns every link row of the book, both chapter rows and rows placing resources inside
        /// chapters.
        /// </summary>
        public static List<EntityLinkedIdea> GetByBookId(int bookId)
        {
            return ServicesIdeaLinkedIdea.GetAllByMainIdeaId(bookId);
        }

        public static EntityIdea SaveBookChapter(EditorForBookChapter bookChapterEdit, HttpRequestBase request)
        {
            EntityIdea _chapter = null;
            // Chapters are placed in the project's ETIPI_Hidden list, which is created on first
            // use.
            var hiddenList = BusinessList.GetOrCreateList(BusinessCommon.CurrentProjectId, "ETIPI_Hidden", true, BusinessCommon.CurrentPMember.PMemberId);
            var isNew = false;
            var title = string.Empty;
            var currentLanguages = BusinessCommon.GetTranslationsLanguagesFromConfig(true);
            if (currentLanguages.Any())
            {

                // The title is taken from the first configured language and falls back to the last
                // one; with languages fr and en and an empty fr title, the en title is used.
                var language = currentLanguages.FirstOrDefault().Key;
                var titles = request.Unvalidated.Form.GetValues(string.Format("translations.item.{0}.title", language));
                if (titles.Any())
                    title = titles[0];

                language = currentLanguages.LastOrDefault().Key;
                titles = request.Unvalidated.Form.GetValues(string.Format("translations.item.{0}.title", language));
                if (string.IsNullOrEmpty(title))
                    title = titles[0];
            }

            // A ChapterId of 0 means a new chapter resource is created; otherwise the existing one
            // is loaded and renamed.
            if (bookChapterEdit.ChapterId == 0)
            {
                _chapter = ServicesIdea.Create(Common.CurrentProjectId, Common.CurrentPMember.PMemberId, title);
                isNew = true;
            }
            else
            {
                _chapter = BusinessResource.Get(bookChapterEdit.ChapterId);
            }

            if (hiddenList != null)
            {
                // The hidden destination is added on every save, not only on creation.
                ServicesIdea.AddDestination(hiddenList.ListId, _chapter.IdeaId); // create it as a Hidden
            }
            _chapter.Title = title;
            ServicesIdea.Save(_chapter);

            // Only titles are translated for chapters; no description callback is passed.
            BusinessTranslations.Save(request, (lng, value) => Services.ServicesIdea.AddTranslation(lng, value, _chapter.IdeaId));

            if (isNew)
            {
                // add chapter
                var lastLink = 0;
                var links = ServicesIdeaLinkedIdea.GetByMainIdeaId(bookChapterEdit.BookId);
                if (links.Any())
                    lastLink = links.Max(x => x.SectionPosition) + 1;


                // Passing 0 where AddResourceToChapter passes a resource id creates the chapter
                // row itself.
                ServicesIdeaLinkedIdea.Save(new EntityLinkedIdea(bookChapterEdit.BookId, 0, 1, BusinessCommon.CurrentProjectId, _chapter.IdeaId, lastLink));
            }


            // Clears the chapter's cached resource so later reads see the new title and
            // translations.
            BusinessCacheManager.ResetCacheResource(_chapter.IdeaId);
            return _chapter;
        }

        public static bool DeleteResource(int bookId, int chapterId, int resourceId)
        {
            var  allLinks = ServicesIdeaLinkedIdea.GetByLinkedIdeaId(resourceId);
            // Only the link tying the resource to this book and chapter is removed; the resource
            // and its links to other books remain.
            var  link = allLinks.FirstOrDefault(x => x.SectionIdeaId == chapterId && x.MainIdeaId == bookId);

            if (link != null  && link.Id > 0)
                ServicesIdeaLinkedIdea.Delete(link.Id.Value);

            // Returns true whether or not a matching link existed.
            return true;
        }

        public static void UpdateChaptersSortOrder(int bookId, List<int> chapters)
        {
            // Every row sharing a chapter's SectionIdeaId, meaning the chapter row and its
            // resource rows, gets the same SectionPosition, so resources move with their chapter.
            var links = ServicesIdeaLinkedIdea.GetByMainIdeaId(bookId).Where(x => chapters.Contains(x.SectionIdeaId)).ToList();
            var position = 0;
            foreach (var chapterId in chapters)
            {
                foreach (var link in links.Where(x=>x.SectionIdeaId == chapterId))
                {
                    link.SectionPosition = position;
                    ServicesIdeaLinkedIdea.Save(link);
                }
                // Position follows the index in the list even for ids with no rows; for [12, 99,
                // 5] with 99 unknown, chapter 5 gets 2.
                position++;
            }
        }

        /// <summary>
        /// Remove a chapter from a book
        /// </summary>
        public static bool DeleteBookChapter(int bookId, int chapterId)
        {
            // Only the chapter row is deleted; resource rows with the same SectionIdeaId are left
            // in place.
            var link = ServicesIdeaLinkedIdea.GetByMainIdeaId(bookId).FirstOrDefault(x => x.SectionIdeaId == chapterId && x.LinkedIdeaId == 0);
            if (link != null && link.Id != 0)
            {
                ServicesIdeaLinkedIdea.Delete(link.Id.GetValueOrDefault());
                return true;
            }
            return false;
        }
        /// <summary>
        /// Check if the current resource is already assigned to the given book and chapter
        /// </summary>
        /// <param name="resourceId">The current resource</param>
        /// <param name="bookId">The book to search</param>
        /// <param name="chapterId">The chapter to search</param>
        public static bool CheckAssignedToChapterBook(int resourceId, int bookId, int chapterId)
        {
            return GetByBookId(bookId).Any(x => x.LinkedIdeaId == resourceId && x.SectionIdeaId == chapterId);
        }

        public static int AddResourceToChapter(EditorForSendToBook sendToBookEdit)
        {
            int chapterId;
            int book;
            // Unparsable selections leave 0, which makes the method return 0 instead of saving a
            // link.
            int.TryParse(sendToBookEdit.Books.Value, out book);
            int.TryParse(sendToBookEdit.Chapters.Value, out chapterId);
            //select value
            if (sendToBookEdit.ResourceId == 0 || book == 0 || chapterId == 0)
                return 0;

            //add link         
            var existingLink = ServicesIdeaLinkedIdea.GetByMainIdeaId(book);
            var resourcePosition = 0;
            var sectionPosition = 0;
            if (existingLink.Any())
            {
                // Position is one past the highest in the whole book, so it is unique across
                // chapters. The section position is copied from the chapter's first row so the new
                // row sorts with its chapter; it is 0 if the chapter has no row.
                resourcePosition = existingLink.Max(x => x.Position) + 1;
                sectionPosition = existingLink.FirstOrDefault(x => x.SectionIdeaId == chapterId)?.SectionPosition ?? 0;
            }

            ServicesIdeaLinkedIdea.Save(new EntityLinkedIdea (book, sendToBookEdit.ResourceId, resourcePosition, BusinessCommon.CurrentProjectId, chapterId, sectionPosition));

            // The added resource inherits the book's visibility settings.
            UpdateDestinationOfAddedResource(book, sendToBookEdit.ResourceId);
            return 1;
        }

        private static void UpdateDestinationOfAddedResource(int bookId, int resourceId)
        {
            // Each of the resource's destinations is removed and the book's are added, so
            // afterwards it is in exactly the book's lists.
            var bookDestinations = ServicesIdea.GetDestination(bookId);
            var resourceDestinations = ServicesIdea.GetDestination(resourceId);
            // remove destination
            if (resourceDestinations.Any())
            {
                resourceDestinations.ForEach(x => ServicesIdea.RemoveDestination(x.ListId, resourceId));
            }
            // re-add destination
            if (bookDestinations.Any())
            {
                bookDestinations.ForEach(x => ServicesIdea.AddDestination(x.ListId, resourceId));
            }
            // Guest access mirrors the book: copied when set, dropped from the resource when the
            // book has none.
            var guestAccess = BusinessResource.GetExtProp("guestaccess", bookId);
            if (!string.IsNullOrEmpty(guestAccess))
            {         
                ServicesIdea.SetExtProp("guestaccess", guestAccess, resourceId);
            }
            else
            {
                ServicesIdea.DropExtProp("guestaccess", resourceId);
            }
            var myIdOrg = ServicesIdea.GetOrganizations(bookId).Select(x => x.OrganizationId).ToList();
            // Organizations are replaced, not merged; a book with none leaves the resource with
            // none.
            ServicesIdea.DeleteOrganizations(resourceId);
            if (myIdOrg.Any())
                ServicesIdea.AddOrganizations(myIdOrg, resourceId,true);

        }

        public static void UpdateResourceChaptersSortOrder(int chapterId, int bookId, List<int> resources)
        {
            // Only rows in the given chapter are considered, and each listed resource gets its
            // index as Position; ids without a row still use up an index.
            var links = ServicesIdeaLinkedIdea.GetByMainIdeaId(bookId).Where(x => x.SectionIdeaId == chapterId).ToList();
            var position = 0;
            foreach (var resourceId in resources)
            {
                var currentLink = links.FirstOrDefault(x => x.LinkedIdeaId == resourceId);
                if (currentLink != null && currentLink.Id != 0)
                {
                    currentLink.Position = position;
                    ServicesIdeaLinkedIdea.Save(currentLink);
                }
                position++;
            }
        }

        public static bool CanEdit(int resourceId)
        {
            // Editing is allowed to referents of the resource or to holders of the BOK/MNG
            // permission granted when a book is saved.
            return BusinessResourceReferents.IsReferentResource(resourceId, BusinessCommon.CurrentPMember.PMemberId) || BusinessPermission.HasPermission("BOK", "MNG");
        }

        public static IEnumerable<EntityIdea> GetBooksWishResourceAssigned(int resourceId)
        {
            // GetAll is called without the author check, so every book in the project is
            // considered. Each distinct book linked to the resource is then reloaded in full.
            var allBooksId = GetAll().Select(x => x.IdeaId);
            return ServicesIdeaLinkedIdea.GetByLinkedIdeaId(resourceId).Select(x => x.MainIdeaId).Distinct().Where(x => allBooksId.Contains(x)).Select(x => BusinessResource.Get(x)).ToList();
        }
    }
}
