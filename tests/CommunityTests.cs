/*
 * Drives the article and community layers end to end against a live database, the way the web
 * front end calls them. Each test signs a member in through TestData, saves entities through the
 * business classes, then reads them back through getters, extended properties or direct SQL via
 * Db.Scalar. The article tests build their input with NewArticle and write it with SaveArticle.
 * Some tests switch the static Common.GuestModeEnabled flag on to check the guest view, then
 * switch it back for the rest of the test.
 */
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Entities;
using kernel;
using kernel.Enums;
using Models.Areas.BackOffice.EditorFor;
using Models.Areas.Shared;
using Services;
using Xunit;

namespace Business.Tests
{
    /// <summary>Articles, their comments and community posts, as the web front end calls them.</summary>
    public class CommunityTests
    {
        /// <summary>
        /// Passes only the editor; Save's two further arguments are null. A null editor makes Save
        /// return null, which ArticleSaveGetCloneDelete checks.
        /// </summary>
        private static EntityArticle SaveArticle(EditorForArticle editor) => BusinessArticle.Save(editor, null, null);

        /// <summary>
        /// Fills every section the article form posts, so one save exercises them all. The title is
        /// padded with spaces so readers of the saved article can check that Save trims it.
        /// </summary>
        private static EditorForArticle NewArticle(string title) => new EditorForArticle
        {
            Title = new VMTextBox(" " + title + " "),
            Content = new VMCkeditor("<p>Body</p>"),
            Comment = new VMCheckbox(true),
            Highlighted = new VMCheckboxAndDate { Value = false },
            IsPopup = new VMPopup { Value = true, Duration = "2", DurationUnit = "W" },
            Destinations = new VMDestinations { SelectedDestination = "G" },
        };

        [Fact]
        public void ArticleSaveGetCloneDelete()
        {
            var member = TestData.SignedIn();
            var title = TestData.Unique("article ");
            var saved = SaveArticle(NewArticle(title));
            // Save returns the stored entity, and a positive id shows the row was inserted.
            Assert.True(saved.ArticleId > 0);

            var article = BusinessArticle.Get(saved.ArticleId);
            // The title passed to NewArticle had a space on each side; it comes back without them.
            Assert.Equal(title, article.Title);
            Assert.Equal("<p>Body</p>", article.Content);
            Assert.True(article.AllowComments);
            // The popup flag is read back as the text True, not as a boolean.
            Assert.Equal("True", ServicesMessage.GetExtProp("isPopup", article.ArticleId));
            // 336 matches the posted duration of 2 with unit W counted in hours: 2 × 7 × 24 = 336.
            Assert.Equal("336", ServicesMessage.GetExtProp("frequency", article.ArticleId));
            // Destination G is the choice that gives guestaccess the value true, as this assertion
            // shows.
            Assert.Equal("true", ServicesMessage.GetExtProp("guestaccess", article.ArticleId));
            Assert.Contains(BusinessArticle.GetAll(member.ProjectId), a => a.ArticleId == article.ArticleId);

            // An existing article is reloaded and rewritten; a popup off drops its frequency.
            var edit = NewArticle(title + " v2");
            // An editor carrying an Article with just the id makes the save rewrite that article
            // rather than insert a new one.
            edit.Article = new EntityArticle { ArticleId = article.ArticleId };
            edit.IsPopup = new VMPopup { Value = false };
            edit.Destinations = new VMDestinations { SelectedDestination = "A" };
            SaveArticle(edit);
            Assert.Equal(title + " v2", BusinessArticle.Get(article.ArticleId).Title);
            // A removed property may read as null, so ?? "" lets both null and empty pass.
            // Destination A removes guestaccess.
            Assert.Equal("", ServicesMessage.GetExtProp("frequency", article.ArticleId) ?? "");
            Assert.Equal("", ServicesMessage.GetExtProp("guestaccess", article.ArticleId) ?? "");
            // A null editor stores nothing.
            Assert.Null(SaveArticle(null));

            // Clone returns the new id; the copy's title is the current title with copy_ in front.
            var cloneId = BusinessArticle.Clone(article.ArticleId);
            Assert.Equal("copy_" + title + " v2", BusinessArticle.Get(cloneId).Title);

            // Delete takes an Article built from the id and reports whether a row went away; an
            // Article without an id removes nothing and gives false.
            Assert.True(BusinessArticle.Delete(new Article(cloneId)));
            Assert.Null(BusinessArticle.Get(cloneId));
            Assert.False(BusinessArticle.Delete(new Article()));
        }

        [Fact]
        public void ArticleListsForMemberAndHighlighted()
        {
            var member = TestData.SignedIn();
            var editor = NewArticle(TestData.Unique("highlighted "));
            // Only this article is highlighted, so it alone should show in the highlighted list.
            editor.Highlighted = new VMCheckboxAndDate { Value = true };
            var article = SaveArticle(editor);
            var plain = SaveArticle(NewArticle(TestData.Unique("plain ")));

            // The lists hold messages, so article ids are compared with MessageId.
            var all = BusinessArticle.GetAllArticles(false).Select(a => a.MessageId).ToList();
            Assert.Contains(article.ArticleId, all);
            Assert.Contains(plain.ArticleId, all);

            var highlighted = BusinessArticle.GetAllForProjectMemberHighlighted(10).Select(a => a.MessageId).ToList();
            Assert.Contains(article.ArticleId, highlighted);
            Assert.DoesNotContain(plain.ArticleId, highlighted);

            Assert.Contains(article.ArticleId, BusinessArticle.GetAllForProjectMember(10).Select(a => a.MessageId));

            // Guests get the project-wide lists.
            Common.GuestModeEnabled = true;
            // The exact match relies on the signed-in project holding no other highlighted
            // article.
            Assert.Equal(new[] { article.ArticleId }, BusinessArticle.GetAllForProjectMemberHighlighted(10).Select(a => a.MessageId));
            // Ordering by id makes the comparison independent of list order; it also relies on the
            // project holding just these two articles.
            Assert.Equal(new[] { article.ArticleId, plain.ArticleId }, BusinessArticle.GetAllArticles(true).Select(a => a.MessageId).OrderBy(x => x));
            // The flag is static, so it is set back before the rest of the test runs as the
            // signed-in member.
            Common.GuestModeEnabled = false;

            // The popup article is shown once, then postponed by its frequency (local requests skip the wait).
            var popup = BusinessArticle.GetPopup();
            Assert.NotNull(popup);
            // Showing the popup leaves a popup_ extended property on the project member, keyed by
            // the message id.
            Assert.False(string.IsNullOrEmpty(ServicesPMember.GetExtProp("popup_" + popup.MessageId, member.PMemberId)));
            // Within its frequency a popup waits, except for local requests (as here), which see it again.
            Assert.Equal(popup.MessageId, BusinessArticle.GetPopup().MessageId);
        }

        [Fact]
        public void ArticleThemesDestinationsResourcesAttachments()
        {
            var member = TestData.SignedIn();
            var theme = ServicesCategory.Create(member.ProjectId, TestData.Unique("theme "));
            var group = BusinessList.GetOrCreateList(member.ProjectId, TestData.Unique("grp"), false);
            var unit = BusinessOrganization.Create(member.ProjectId, "Unit", member.PMemberId, 0, 0);
            var resource = ServicesIdea.Create(member.ProjectId, member.PMemberId, "Linked resource");
            var editor = NewArticle(TestData.Unique("themed "));
            // The non-numeric entry x is dropped, so only the real theme id is stored.
            editor.Themes = new VMListBox(new List<string> { theme.CategoryId.ToString(), "x" });
            // With destination L the posted list and the organisation tree are both read; the x
            // after the organisation id is ignored.
            editor.Destinations = new VMDestinations
            {
                SelectedDestination = "L", List = new VMListBox(new List<string> { group.ListId.ToString() }),
                Organizations = new VMOrganizationTree { SelectedOrganizations = unit.OrganizationId + ",x" }
            };
            // StartDate is read day first, so its first field becomes the day; an unparsable
            // EndDate leaves HighlightedTo null rather than failing the save.
            editor.Highlighted = new VMCheckboxAndDate { Value = true, StartDate = "01/02/2020", EndDate = "nonsense" };
            editor.ResourceAutoComplete = new VMAutoComplete { Values = resource.IdeaId.ToString() };
            var article = SaveArticle(editor);

            var saved = BusinessArticle.Get(article.ArticleId);
            Assert.Equal(new[] { theme.CategoryId }, saved.Themes.Select(t => t.TagId));
            // The list and the organisation's own destination list.
            Assert.Contains(saved.Destinations, l => l.ListId == group.ListId);
            // Picking an organisation adds its own list, found through BusinessOrganization, next
            // to the chosen group list.
            Assert.Contains(saved.Destinations, l => l.ListId == BusinessOrganization.Get(unit.OrganizationId).ListId);
            Assert.Equal(new System.DateTime(2020, 2, 1), saved.HighlightedFrom);
            Assert.Null(saved.HighlightedTo);
            Assert.Equal(new[] { article.ArticleId }, BusinessArticle.GetHighlightedArticlesByThemeId(theme.CategoryId).Select(m => m.MessageId));
            Assert.Equal(new[] { resource.IdeaId }, BusinessArticle.GetAssociatedResources(article.ArticleId).Select(r => r.IdeaId));
            // Guests only see the resources open to guests.
            Common.GuestModeEnabled = true;
            // In guest mode a resource without guestaccess set to true is filtered out; setting
            // the property brings it back.
            Assert.Empty(BusinessArticle.GetAssociatedResources(article.ArticleId));
            ServicesIdea.SetExtProp("guestaccess", "true", resource.IdeaId);
            Assert.Single(BusinessArticle.GetAssociatedResources(article.ArticleId));
            Common.GuestModeEnabled = false;
            // The theme filter finds the article whichever boolean is passed.
            Assert.Contains(article.ArticleId, BusinessArticle.GetAllArticles(false, themeId: theme.CategoryId).Select(m => m.MessageId));
            Assert.Contains(article.ArticleId, BusinessArticle.GetAllArticles(true, themeId: theme.CategoryId).Select(m => m.MessageId));

            // An upload kept in the temporary folder is stored as a document linked to the article.
            var name = TestData.Unique("notes") + ".txt";
            // Backslashes become slashes so the configured folder path also works where / is the
            // separator.
            Directory.CreateDirectory(CfgVar.DOC_STORAGE_TEMPDIR.Replace('\\', '/'));
            File.WriteAllText((CfgVar.DOC_STORAGE_TEMPDIR + name).Replace('\\', '/'), "hello");
            // The stream holds five zero bytes while the temporary file holds hello; the content
            // check below shows the stored document comes from the file named in the upload.
            BusinessArticle.AddAttachment(new BusinessFineUpload { Filename = name, InputStream = new MemoryStream(new byte[5]) }, article.ArticleId, member.ProjectId);
            // The document is reached through its DocumentLink row, whose object type article and
            // object id tie it to this article.
            var documentId = Db.Scalar<int>("select d.document_id from Document d join DocumentLink l on l.document_id = d.document_id where l.object_type = 'article' and l.object_id = @ArticleId", new { article.ArticleId });
            var document = new Document(documentId);
            Assert.Equal(name, document.OriginalFileName);
            Assert.Equal("hello", File.ReadAllText((document.StorageLocation + document.StorageFileName).Replace('\\', '/')));
            // Nothing happens for an article without id.
            BusinessArticle.AddAttachment(new BusinessFineUpload { Filename = name, InputStream = new MemoryStream() }, 0, member.ProjectId);

            // Saved again by an editor that posts no destination section: the save goes through and drops the destinations.
            var edit = NewArticle("no destination");
            edit.Article = new EntityArticle { ArticleId = article.ArticleId };
            // Null Destinations stands for a form posted without the destination section.
            edit.Destinations = null;
            SaveArticle(edit);
            Assert.Equal("no destination", BusinessArticle.Get(article.ArticleId).Title);
            Assert.Empty(BusinessArticle.Get(article.ArticleId).Destinations);

            // Theme 0 matches no highlighted article.
            Assert.Empty(BusinessArticle.GetHighlightedArticlesByThemeId(0));
        }

        [Fact]
        public void ArticleCommentPostPinDelete()
        {
            TestData.SignedIn();
            var article = SaveArticle(NewArticle(TestData.Unique("commented ")));

            // Post returns the comment tied to the article through MessageId; its HTML is stored
            // as given, unlike community posts, which lose their tags.
            var comment = BusinessArticleComment.Post(article.ArticleId, "<b>Nice</b> read", article.ProjectId, null);
            Assert.Equal(article.ArticleId, comment.MessageId);
            Assert.Equal("<b>Nice</b> read", BusinessArticleComment.Get(comment.CommentId).Content);

            // PinUnpin flips the pinned state and returns the new one: true after the first call,
            // false after the second.
            Assert.True(BusinessArticleComment.PinUnpin(comment.CommentId));
            Assert.True(BusinessArticleComment.Get(comment.CommentId).Pinned);
            Assert.False(BusinessArticleComment.PinUnpin(comment.CommentId));

            Assert.True(BusinessArticleComment.Delete(comment.CommentId));
            Assert.Null(BusinessArticleComment.Get(comment.CommentId));
            // Deleting an already deleted comment reports false.
            Assert.False(BusinessArticleComment.Delete(comment.CommentId));
        }

        [Fact]
        public void CommunityPostsCommentsLikesCounts()
        {
            var community = TestData.Project(ProjectKind.Community);
            var member = TestData.SignedIn();
            // InitCommunity makes this project the current community and gives the signed-in
            // member a project member there with a positive id.
            BusinessCommunity.InitCommunity(community.ProjectId);
            Assert.Equal(community.ProjectId, BusinessCommon.CurrentCommunityProject.ProjectId);
            var pm = BusinessCommon.CurrentCommunityPMember;
            Assert.True(pm.PMemberId > 0);

            // Whitespace-only content creates no post.
            Assert.Null(BusinessCommunity.CreatePost(new EntityIdea { Content = "  " }));
            // Tags are stripped: <p>Hello <b>all</b></p> is stored as the text Hello all, compared
            // after Trim.
            var post = BusinessCommunity.CreatePost(new EntityIdea { Content = "<p>Hello <b>all</b></p>" });
            Assert.Equal("Hello all", post.Content.Trim());
            // The counts are read for pm, the member's place in the community project.
            Assert.Equal(1, BusinessCommunity.GetProjectMemberPostCount(pm.PMemberId));
            Assert.Equal("Hello all", BusinessCommunity.GetPost(post.IdeaId).Content.Trim());

            // A comment on post id 0 is refused with null.
            Assert.Null(BusinessCommunity.CreateComment(0, "x"));
            var comment = BusinessCommunity.CreateComment(post.IdeaId, "<i>Agreed</i>");
            Assert.Equal("Agreed", BusinessCommunity.GetComment(comment.CommentId).Content.Trim());
            Assert.Equal(1, BusinessCommunity.GetCommentCount(pm.PMemberId));

            // LikePost toggles: the first call adds a like and returns true, the second takes it
            // back and returns false, so the count goes from 1 to 0.
            Assert.True(BusinessCommunity.LikePost(post.IdeaId));
            Assert.Equal(1, BusinessCommunity.GetLikesCount(pm.PMemberId));
            Assert.False(BusinessCommunity.LikePost(post.IdeaId));
            Assert.Equal(0, BusinessCommunity.GetLikesCount(pm.PMemberId));

            // GetPosts loads each post together with its comments.
            Assert.Equal("Agreed", BusinessCommunity.GetPosts().Single(i => i.IdeaId == post.IdeaId).Comments.Single().Content.Trim());
            Assert.Equal(1, BusinessCommunity.GetPostCount());
            // The id list names posts to leave out; leaving out the only post leaves nothing.
            Assert.Empty(BusinessCommunity.GetPosts(new List<string> { post.IdeaId.ToString() }));
            // The search text is matched in posts and their comments without regard to case:
            // agreed finds the post through its comment Agreed, zebra finds nothing.
            Assert.Contains(post.IdeaId, BusinessCommunity.GetPosts(null, "Hello").Select(i => i.IdeaId));
            Assert.Empty(BusinessCommunity.GetPosts(null, "zebra"));
            Assert.Contains(post.IdeaId, BusinessCommunity.GetPosts(null, "agreed").Select(i => i.IdeaId));
            // A member id with no posts filters every post out.
            Assert.Empty(BusinessCommunity.GetPosts(null, null, member.PMemberId + 100000));

            // Member ids become project member ids of the current project.
            BusinessCommunity.NotifyMembers(post.IdeaId, member.MemberId + ",");
            // The trailing comma in the id list adds no second notification: exactly one row is
            // expected for the member.
            Assert.Equal(1, Db.Scalar<int>("select count(*) from Notification where object_id = @IdeaId and pm_id = @PMemberId and kind = 'community'",
                new { post.IdeaId, member.PMemberId }));
        }
    }
}
