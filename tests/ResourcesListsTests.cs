/*
 * Checks the resource lists a member sees: likes, highlighted and most-viewed lists, related
 * resources, co-authors of drafts, hub imports and recommendations. Resources, categories, tags
 * and colleagues come from ResourcesData helpers, and order is checked by comparing id sequences.
 * View counts, bookmarks, assignments and co-author lists are set through the business classes
 * before each list is read, so each assertion depends on the steps before it.
 */
using System.Collections.Generic;
using System.Linq;
using kernel.Enums;
using Xunit;
using static Business.Tests.ResourcesData;

namespace Business.Tests
{
    public class ResourcesListsTests
    {
        [Fact]
        public void LikeTogglesAndVotes()
        {
            var member = TestData.SignedIn();
            var resource = Resource(member, "liked", true);
            // Id 0 is refused. After that LikePost toggles: it returns true when the like is added
            // and false when it is removed, and Rate follows from 1 back to 0.
            Assert.False(BusinessResource.LikePost(0, member));
            Assert.True(BusinessResource.LikePost(resource.IdeaId, member));
            Assert.Equal(1, BusinessResource.Get(resource.IdeaId, false).Rate);
            Assert.False(BusinessResource.LikePost(resource.IdeaId, member));
            Assert.Equal(0, BusinessResource.Get(resource.IdeaId, false).Rate);
        }

        [Fact]
        public void HighlightedThemeMostViewedAndRelatedLists()
        {
            var member = TestData.SignedIn();
            string ext = TestData.Unique("T");
            var theme = Category(member, ext);
            var first = Resource(member, "first", true);
            var second = Resource(member, "second", true);
            var alone = Resource(member, "alone", true);
            // Only the first resource is highlighted, and the highlight is saved before the lists
            // are read.
            first.Highlighted = true;
            BusinessResource.Save(first);
            BusinessResource.AddCategory(theme.TagId, first.IdeaId);
            BusinessResource.AddCategory(theme.TagId, second.IdeaId);
            // One view each for the second and the lone resource, so within the theme the second
            // outranks the first.
            BusinessResource.IncrementViewCount(member.PMemberId, second.IdeaId);
            BusinessResource.IncrementViewCount(member.PMemberId, alone.IdeaId);
            IEnumerable<int> Ids(IEnumerable<Entities.EntityIdea> list) => list.Select(r => r.IdeaId);

            // Both highlighted lists hold only the first resource.
            Assert.Equal(new[] { first.IdeaId }, Ids(BusinessResource.GetAllForProjectMemberHighlighted(10)));
            Assert.Equal(new[] { first.IdeaId }, Ids(BusinessResource.GetHighlitedIdeas(10)));
            // Most viewed within the theme: second (1 view) before first (0). The lone resource is
            // viewed but left out because it is not in the theme.
            Assert.Equal(new[] { second.IdeaId, first.IdeaId }, Ids(BusinessResource.GetResourcesFromCategory(theme.TagId, "mostviewed", 10, member.PMemberId)));
            Assert.Equal(new[] { second.IdeaId, first.IdeaId }, Ids(BusinessResource.GetAllForProjectMemberByTheme(theme.TagId, 10, "mostviewed")));
            Assert.Equal(new[] { second.IdeaId, first.IdeaId }, Ids(BusinessResource.GetTopViewLastMonthByTagExternalId(member.PMemberId, ext, 10)));
            // With a limit of 1 only the most viewed one remains; an unknown external id gives an
            // empty list.
            Assert.Equal(new[] { second.IdeaId }, Ids(BusinessResource.GetTopViewLastMonthByTagExternalId(member.PMemberId, ext, 1)));
            Assert.Empty(BusinessResource.GetTopViewLastMonthByTagExternalId(member.PMemberId, "unknown", 10));
            // The header of a theme: its highlighted resources first, completed up to four.
            Assert.Equal(new[] { first.IdeaId, second.IdeaId }, Ids(BusinessResource.GetAllForProjectMemberHeader(theme.TagId, 10)));
            // Related resources are found through a shared category, so the lone resource has
            // none.
            Assert.Equal(new[] { second.IdeaId }, Ids(BusinessResource.GetRelatedIdeas(first.IdeaId)));
            Assert.Empty(BusinessResource.GetRelatedIdeas(alone.IdeaId));
            // Alphabetical order over all three titles, with an empty id list as the second
            // argument.
            Assert.Equal(new[] { alone.IdeaId, first.IdeaId, second.IdeaId }, Ids(BusinessResource.GetAllForProjectMemberAndSort("alphabetical", new List<int>())));
        }

        [Fact]
        public void CoAuthorsOfADraft()
        {
            var member = TestData.SignedIn(ProjectKind.Share);
            var coAuthor = Colleague(member);
            var resource = Resource(member, "shared draft");
            // The last argument is false here and true in the contest case below, where a mail is
            // expected.
            BusinessStudio.AddUserToDraftList(resource.IdeaId, member.PMemberId, new List<int> { coAuthor.PMemberId }, false);
            Assert.Equal(new[] { coAuthor.PMemberId }, BusinessResource.GetCoAuthor(resource.IdeaId).Select(p => p.PMemberId));
            // The draft list counts two members, the author and the co-author, while GetCoAuthor
            // returns only the co-author.
            Assert.Equal(2, BusinessStudio.GetProjectMembersFromDraftList(resource.IdeaId).Count);
            Assert.Single(BusinessResource.GetDraftAsCoAuthor(coAuthor.PMemberId));
            // The draft shows under the co-author's drafts but not under his published resources
            // until it is published.
            Assert.Empty(BusinessResource.GetPublishedAsCoAuthor(coAuthor.PMemberId));
            BusinessResource.PublishOrUnpublish(resource.IdeaId, true);
            Assert.Single(BusinessResource.GetPublished(member.PMemberId));
            Assert.Single(BusinessResource.GetPublishedAsCoAuthor(coAuthor.PMemberId));
            // Dropped from the list when the author saves it without him.
            BusinessStudio.AddUserToDraftList(resource.IdeaId, member.PMemberId, new List<int>(), false);
            Assert.Empty(BusinessResource.GetCoAuthor(resource.IdeaId));

            // In a contest, a new co-author gets a mail.
            var contestant = TestData.SignedIn(ProjectKind.Contest);
            var partner = Colleague(contestant);
            // Mails go out only with these project settings on and a template for the code.
            CommunityEmailTests.On(contestant.ProjectId, "EmailsEnabled", "EmailSendEmailRecommendationEnabled");
            CommunityEmailTests.Template(contestant.ProjectId, "RESOURCE_COAUTHOR_ADDED");
            BusinessStudio.AddUserToDraftList(Resource(contestant, "entry").IdeaId, contestant.PMemberId, new List<int> { partner.PMemberId }, true);
            // Waits up to 10000 for a mail to the partner whose subject holds the template code
            // and the resource title.
            Assert.NotNull(CommunityEmailTests.Mail(partner.Email, 10000, "S-RESOURCE_COAUTHOR_ADDED [entry]"));
        }

        [Fact]
        public void HubResourceImportedIntoTheCurrentProject()
        {
            var hubAuthor = TestData.SignedIn(ProjectKind.Share);
            string themeExt = TestData.Unique("HT");
            var hubResource = Resource(hubAuthor, "from the hub", true);
            BusinessResource.AddCategory(Category(hubAuthor, themeExt).TagId, hubResource.IdeaId);
            // A theme and a property on the hub resource, to check that both are carried into the
            // copy.
            BusinessResource.SetOrDropExtProp("duration", "2h", hubResource.IdeaId);

            var learner = TestData.SignedIn(ProjectKind.Learn);
            // The hub author is a member of the portal too: the copy is his there.
            var authorThere = BusinessMember.Create(hubAuthor.Email, "Ada", "Lovelace", "", "fr-FR", BusinessProject.Get(learner.ProjectId));
            // A theme with the same external id exists in the learning project, and the copy is
            // filed under it.
            var learnTheme = Category(learner, themeExt);
            BusinessResource.ImportHubResource(BusinessResource.Get(hubResource.IdeaId, false));
            var imported = BusinessResource.GetLearnResource(hubResource.IdeaId, learner.ProjectId);
            Assert.Equal("from the hub", imported.Title);
            Assert.Equal(authorThere.PMemberId, imported.AuthorId);
            Assert.Equal(new[] { learnTheme.TagId }, BusinessResource.GetCategories(imported.IdeaId).Select(t => t.TagId));
            Assert.Equal("2h", BusinessResource.GetExtProp("duration", imported.IdeaId));
            // The copy is placed in the destination with external id "ETIPI_WaitingRoomResource".
            Assert.Contains(BusinessResource.GetDestinations(imported.IdeaId), l => l.ExtId == "ETIPI_WaitingRoomResource");

            // A second import finds it there and makes no copy.
            BusinessResource.ImportHubResource(BusinessResource.Get(hubResource.IdeaId, false));
            // The learning project still holds one resource after the second import.
            Assert.Single(BusinessResource.GetAll(learner.ProjectId));

            // The member's themes in use are those of his project only, not the hub's.
            BusinessResource.AddCategory(learnTheme.TagId, Resource(learner, "own", true).IdeaId);
            Assert.Equal(new[] { learnTheme.TagId }, BusinessThemes.GetUsedForProjectMember(learner.ProjectId).Select(t => t.TagId));
        }

        [Fact]
        public void RecommendedFromBookmarksAndRecommendationsOfOthers()
        {
            var member = TestData.SignedIn();
            var other = Colleague(member);
            var bookmarked = Resource(member, "bookmarked", true);
            var recommended = Resource(member, "recommended", true);
            var plain = Resource(member, "plain", true);
            // Only resources with a modality are recommended.
            var modality = Tag(member, "E-learning", SystemTagType.System);
            foreach (var resource in new[] { bookmarked, recommended, plain })
            {
                BusinessResource.AddKeyword(modality.TagId, resource.IdeaId, false);
            }
            // InitializeSessions returns the string "true". The recommendation is sent after it
            // runs for the colleague, and the bookmark and the lists come after it runs for the
            // member.
            Assert.Equal("true", BusinessProject.InitializeSessions(other));
            BusinessRecommendations.SendResourceRecommendation(new List<int> { member.PMemberId }, "à voir", recommended.IdeaId);
            Assert.Equal("true", BusinessProject.InitializeSessions(member));
            BusinessResource.Bookmarked(bookmarked);

            // Bookmarks first, then recommendations, then the others up to twelve.
            Assert.Equal(new[] { bookmarked.IdeaId, recommended.IdeaId, plain.IdeaId }, BusinessResource.GetRecommended(null).Select(r => r.IdeaId));
            // An assigned resource is not recommended any more.
            Assert.True(BusinessAssignedResource.AssignToProjectMember(bookmarked.IdeaId, member.PMemberId));
            Assert.DoesNotContain(bookmarked.IdeaId, BusinessResource.GetRecommended(null).Select(r => r.IdeaId));
        }
    }
}
