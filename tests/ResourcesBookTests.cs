/*
 * Exercises the book feature from creation to deletion: a book resource with referents, chapters
 * created from posted translations, resources attached to chapters, reordering, detaching and
 * deleting. Chapter posts an empty fr-FR title and the given en-US title, and Send wraps
 * AddResourceToChapter with dropdown values for the book and the chapter. Each step relies on
 * earlier ones: chapter ids from Chapter feed Send and the sort calls, and the final chapter count
 * reflects the deletions.
 */
using System.Collections.Generic;
using System.Linq;
using Entities;
using Models.Areas.BackOffice.EditorFor;
using Models.Areas.Shared;
using Xunit;
using static Business.Tests.ResourcesData;

namespace Business.Tests
{
    public class ResourcesBookTests
    {
        /// <summary>
        /// Creates a chapter in the given book from a form whose only non-empty title is the en-US
        /// one.
        /// </summary>
        static EntityIdea Chapter(int bookId, string title) =>
            BusinessBook.SaveBookChapter(new EditorForBookChapter { BookId = bookId },
                Form("translations.item.fr-FR.title", "", "translations.item.en-US.title", title));

        [Fact]
        public void BookWithChaptersAndResources()
        {
            var member = TestData.SignedIn();
            var referent = Colleague(member);
            var book = Resource(member, "Guide", true);
            BusinessBook.Save(Form(), book,
                new EditorForResource { Resource = book, Referents = new VMListBox(new List<string> { referent.PMemberId.ToString() }) });
            Assert.True(BusinessBook.IsBook(book.IdeaId));
            // IsBook is false for id 0.
            Assert.False(BusinessBook.IsBook(0));
            // The author is a referent too.
            Assert.Equal(new[] { member.PMemberId, referent.PMemberId }.OrderBy(x => x),
                BusinessResourceReferents.GetAllReferentsByResourceId(book.IdeaId).Select(r => r.ProjectMemberId).OrderBy(x => x));
            Assert.True(BusinessBook.CanEdit(book.IdeaId));
            Assert.Equal(new[] { book.IdeaId }, BusinessBook.GetAll().Select(b => b.IdeaId));

            // A chapter's title falls back to the last language when the first is empty.
            var one = Chapter(book.IdeaId, "Chapter one");
            var two = Chapter(book.IdeaId, "Chapter two");
            Assert.Equal("Chapter one", BusinessResource.Get(one.IdeaId, false).Title);

            var page = Resource(member, "Page");
            var other = Resource(member, "Other page");
            int Send(EntityIdea r, int chapter) => BusinessBook.AddResourceToChapter(new EditorForSendToBook
            {
                ResourceId = r.IdeaId, Books = new VMDropDownList(book.IdeaId.ToString()), Chapters = new VMDropDownList(chapter.ToString())
            });
            // Sending to chapter 0 returns 0 and attaches nothing, while a real chapter returns 1.
            Assert.Equal(0, Send(page, 0));
            Assert.Equal(1, Send(page, two.IdeaId));
            Assert.Equal(1, Send(other, two.IdeaId));
            Assert.True(BusinessBook.CheckAssignedToChapterBook(page.IdeaId, book.IdeaId, two.IdeaId));
            Assert.False(BusinessBook.CheckAssignedToChapterBook(page.IdeaId, book.IdeaId, one.IdeaId));
            Assert.Equal(new[] { book.IdeaId }, BusinessBook.GetBooksWishResourceAssigned(page.IdeaId).Select(b => b.IdeaId));

            // Positions are zero-based in list order, so chapter two, listed first, gets
            // SectionPosition 0. The chapter's own row is its link with LinkedIdeaId 0.
            BusinessBook.UpdateChaptersSortOrder(book.IdeaId, new List<int> { two.IdeaId, one.IdeaId });
            BusinessBook.UpdateResourceChaptersSortOrder(two.IdeaId, book.IdeaId, new List<int> { other.IdeaId, page.IdeaId });
            var links = BusinessBook.GetByBookId(book.IdeaId);
            Assert.Equal(0, links.Single(l => l.SectionIdeaId == two.IdeaId && l.LinkedIdeaId == 0).SectionPosition);
            Assert.Equal(1, links.Single(l => l.SectionIdeaId == one.IdeaId).SectionPosition);
            Assert.Equal(0, links.Single(l => l.LinkedIdeaId == other.IdeaId).Position);
            Assert.Equal(1, links.Single(l => l.LinkedIdeaId == page.IdeaId).Position);

            Assert.True(BusinessBook.DeleteResource(book.IdeaId, two.IdeaId, page.IdeaId));
            Assert.False(BusinessBook.CheckAssignedToChapterBook(page.IdeaId, book.IdeaId, two.IdeaId));
            Assert.True(BusinessBook.DeleteBookChapter(book.IdeaId, one.IdeaId));
            // A chapter that is already deleted gives false, and one chapter remains in the
            // dashboard count.
            Assert.False(BusinessBook.DeleteBookChapter(book.IdeaId, one.IdeaId));
            Assert.Equal(1, BusinessBook.LoadKpiDashboardModel(book.IdeaId).CountChapters);
        }
    }
}
