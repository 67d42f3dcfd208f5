/*
 * Exercises the resource business layer against stored data. Each test signs in a member through
 * TestData, builds resources and categories with the ResourcesData helpers, calls BusinessResource
 * or BusinessResourceComment, then reads the state back through the same layer. The tests cover
 * creation, update and trash; voting, bookmark toggling and view counting; comments, publishing
 * and pinning; duplication into drafts; and the back-office editor save path. Within a test the
 * order of calls matters, because later asserts read state left by earlier writes.
 */
using System.Collections.Generic;
using System.Linq;
using kernel.Enums;
using Models.Areas.BackOffice.EditorFor;
using Models.Areas.Shared;
using Xunit;
using static Business.Tests.ResourcesData;

namespace Business.Tests
{
    public class ResourcesTests
    {
        /// <summary>
        /// BusinessResource.Bookmarked returns an object whose type is not named here, so its
        /// Bookmarked property is read by reflection and cast to bool. A missing property or a
        /// non-bool value throws, which fails the calling test.
        /// </summary>
        static bool Bookmarked(object result) => (bool)result.GetType().GetProperty("Bookmarked").GetValue(result);

        [Fact]
        public void CreateGetSaveAndDelete()
        {
            var member = TestData.SignedIn();
            // Resource comes from ResourcesData through the using static import. The new resource
            // must carry the signed-in member's PMemberId as its author.
            var resource = Resource(member, "first title");
            Assert.Equal(member.PMemberId, resource.AuthorId);
            resource.Title = "second title";
            BusinessResource.Save(resource);
            // The title is checked through a fresh Get rather than the in-memory object, so the
            // assertion shows that Save reached storage.
            Assert.Equal("second title", BusinessResource.Get(resource.IdeaId, false).Title);
            Assert.Contains(BusinessResource.GetAll(member.ProjectId), r => r.IdeaId == resource.IdeaId);
            Assert.False(BusinessResource.IsInTrashList(resource.IdeaId, member.ProjectId));
            // Delete moves the resource to the trash instead of erasing it. IsInTrashList is false
            // before the call and true after, and Delete reports success with true.
            Assert.True(BusinessResource.Delete(resource.IdeaId, member.ProjectId));
            Assert.True(BusinessResource.IsInTrashList(resource.IdeaId, member.ProjectId));
        }

        [Fact]
        public void VoteBookmarkAndViewCount()
        {
            var member = TestData.SignedIn();
            var resource = Resource(member, "r", true);
            // With a single vote of 4 on a fresh resource, Vote returns 4.
            Assert.Equal(4, BusinessResource.Vote(resource, 4));
            // Bookmarked toggles. The first call sets the bookmark, reported as true, and the
            // resource shows in the member's list. The second call clears it, reported as false,
            // and leaves the list empty.
            Assert.True(Bookmarked(BusinessResource.Bookmarked(resource)));
            Assert.Contains(BusinessResource.GetBookmarked(member.PMemberId), r => r.IdeaId == resource.IdeaId);
            Assert.False(Bookmarked(BusinessResource.Bookmarked(resource)));
            Assert.Empty(BusinessResource.GetBookmarked(member.PMemberId));
            // The first view of the resource is counted, so the count is 1.
            Assert.Equal(1, BusinessResource.IncrementViewCount(member.PMemberId, resource.IdeaId));
            // A second view within ten minutes is not counted.
            Assert.Equal(1, BusinessResource.IncrementViewCount(member.PMemberId, resource.IdeaId));
        }

        [Fact]
        public void CommentPostPinAndDelete()
        {
            var member = TestData.SignedIn();
            var resource = Resource(member, "r");
            // The comment text is posted as HTML markup.
            BusinessResource.Comment(resource, "<b>nice</b>");
            // Only published resources are listed.
            Assert.Empty(BusinessResource.GetCommented(member.PMemberId));
            // Once the resource is published, the earlier comment makes it show up exactly once in
            // the member's commented list.
            BusinessResource.PublishOrUnpublish(resource.IdeaId, true);
            Assert.Single(BusinessResource.GetCommented(member.PMemberId));
            // A second comment is posted through BusinessResourceComment, with null as the last
            // argument. The returned comment must point back at the resource.
            var comment = BusinessResourceComment.Post(resource.IdeaId, "second", member.ProjectId, null);
            Assert.Equal(resource.IdeaId, comment.IdeaId);
            // PinUnpin flips the pinned flag. Called once on a new comment it pins it, and a fresh
            // Get confirms that.
            Assert.True(BusinessResourceComment.PinUnpin(comment.CommentId));
            Assert.True(BusinessResourceComment.Get(comment.CommentId).Pinned);
            Assert.True(BusinessResourceComment.Delete(comment.CommentId));
        }

        [Fact]
        public void DuplicateMakesADraftCopyOfTheAuthor()
        {
            // Drafts are listed on a hub (Share) project.
            var member = TestData.SignedIn(ProjectKind.Share);
            var resource = Resource(member, "original");
            // Copied also when the project has no theme with an external id.
            Assert.Equal("original - Duplicated", BusinessResource.Get(BusinessResource.Duplicate(resource.IdeaId), false).Title);
            // The copy keeps the categories the project shares with itself (with an external id).
            var theme = Category(member, TestData.Unique("TH"));
            // The category is attached before the second Duplicate so the copy can be checked for
            // carrying it over.
            BusinessResource.AddCategory(theme.TagId, resource.IdeaId);
            int copyId = BusinessResource.Duplicate(resource.IdeaId);
            var copy = BusinessResource.Get(copyId, false);
            // The copy's title is the original's with " - Duplicated" appended. The copy starts
            // unpublished and is listed among the author's drafts.
            Assert.Equal("original - Duplicated", copy.Title);
            Assert.False(copy.Published);
            Assert.Contains(copy.Themes, t => t.TagId == theme.TagId);
            Assert.Contains(BusinessResource.GetDraft(member.PMemberId), r => r.IdeaId == copyId);
        }

        [Fact]
        public void SaveFromTheBackOfficeEditorThenUpdate()
        {
            var member = TestData.SignedIn();
            var theme = Category(member, TestData.Unique("TH"));
            var modality = Tag(member, "Vidéo", SystemTagType.System);
            // The destination list is created or fetched by a unique name, with false as the third
            // argument, and is then offered to the editor as the chosen list.
            var list = BusinessList.GetOrCreateList(member.ProjectId, TestData.Unique("dest"), false);
            // Each editor field is wrapped in its view-model type. The posted form carries
            // publishValue=true, which the asserts below show publishes the resource.
            // SelectedDestination "L" sends the resource to the lists named in List.
            var saved = BusinessResource.Save(new EditorForResource
            {
                Title = new VMTextBox(" Les gestes "), Content = new VMCkeditor("<p>texte</p>"), ExternalId = new VMTextBox("EXT-1"), Keywords = new VMTextBox("feu,alarme"),
                Themes = new VMListBox(new List<string> { theme.TagId.ToString() }), SystemTags = new VMDropDownList(modality.TagId.ToString()),
                ShortDescription = new VMTextArea("court"), Comment = new VMCheckbox(true),
                Destinations = new VMDestinations { SelectedDestination = "L", List = new VMListBox(new List<string> { list.ListId.ToString() }) }
            }, Form("publishValue", "true"), null, ExtPropDefKind.Idea);

            var resource = BusinessResource.Get(saved.IdeaId, false);
            // The title was posted with surrounding spaces and is stored trimmed.
            Assert.Equal("Les gestes", resource.Title);
            Assert.True(resource.Published);
            Assert.Equal("EXT-1", resource.ExtId);
            // The comma-separated keyword string becomes separate keywords. Labels are lower-cased
            // and sorted so the check depends on neither stored case nor order.
            Assert.Equal(new[] { "alarme", "feu" }, resource.Keywords.Select(k => k.Label.ToLower()).OrderBy(x => x));
            Assert.Equal(theme.TagId, resource.Themes.Single().TagId);
            Assert.Equal(modality.TagId, resource.Modality.TagId);
            Assert.Equal(list.ListId, BusinessResource.GetDestinations(resource.IdeaId).Single().ListId);
            // The short description and the comment checkbox are stored as extended properties. A
            // checked box is stored as the string "true".
            Assert.Equal("court", BusinessResource.GetExtProp("SYS_ShortDescription", resource.IdeaId));
            Assert.Equal("true", BusinessResource.GetExtProp("allow_comment", resource.IdeaId));

            // Saved again as a draft with other keywords and a guest destination.
            BusinessResource.Save(new EditorForResource
            {
                Resource = resource, Title = new VMTextBox("Les gestes"), Keywords = new VMTextBox("alarme"), Comment = new VMCheckbox(false),
                Destinations = new VMDestinations { SelectedDestination = "G" }
            }, Form("publishValue", "false"), null, ExtPropDefKind.Idea);
            // Saving again with publishValue=false unpublishes the resource. The keyword set is
            // replaced, not merged, so only "alarme" remains.
            resource = BusinessResource.Get(saved.IdeaId, false);
            Assert.False(resource.Published);
            Assert.Single(resource.Keywords);
            // Destination "G" removes the list destinations and sets the guestaccess property. The
            // unchecked comment box leaves allow_comment null or empty.
            Assert.Empty(resource.Destinations);
            Assert.Equal("true", BusinessResource.GetExtProp("guestaccess", resource.IdeaId));
            Assert.True(string.IsNullOrEmpty(BusinessResource.GetExtProp("allow_comment", resource.IdeaId)));
        }
    }
}
