/*
 * Covers several smaller business services for a signed-in member. It checks resource referents,
 * recommendations between members, and simple pages with their code and extended properties. It
 * also checks templates and studio media saved from back-office editors with a posted form. The
 * rest turns web form controls into id lists and checks the flag a mission deletion leaves on its
 * event.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.WebControls;
using Entities;
using Models.Areas.BackOffice.EditorFor;
using Models.Areas.Shared;
using Xunit;
using static Business.Tests.ResourcesData;

namespace Business.Tests
{
    public class ResourcesPagesTests
    {
        [Fact]
        public void ReferentsOfAResource()
        {
            var member = TestData.SignedIn();
            var other = Colleague(member);
            var resource = Resource(member, "referred");
            // The list holds the same id twice and the non-numeric "x". The single referent read
            // back shows the duplicate collapses and "x" is skipped.
            BusinessResourceReferents.SaveList(new List<string> { other.PMemberId.ToString(), "x", other.PMemberId.ToString() }, resource.IdeaId);
            Assert.Equal(other.PMemberId, BusinessResourceReferents.GetAllReferentsByResourceId(resource.IdeaId).Single().ProjectMemberId);
            Assert.True(BusinessResourceReferents.IsReferentResource(resource.IdeaId, other.PMemberId));
            Assert.False(BusinessResourceReferents.IsReferentResource(resource.IdeaId, member.PMemberId));
            // Empty strings are passed for the last two arguments; the referent sees exactly this
            // one resource.
            Assert.Single(BusinessResourceReferents.GetAllResourcesByReferentId(other.PMemberId, true, "", ""));
            BusinessResource.Delete(resource.IdeaId, member.ProjectId);
            // Deleting the resource also removes it from the referent's list.
            Assert.Empty(BusinessResourceReferents.GetAllResourcesByReferentId(other.PMemberId, true, "", ""));
        }

        [Fact]
        public void RecommendationSentToAnotherMember()
        {
            var member = TestData.SignedIn();
            var other = Colleague(member);
            var resource = Resource(member, "worth reading", true);
            // Not to oneself.
            BusinessRecommendations.SendResourceRecommendation(new List<int> { other.PMemberId, member.PMemberId }, " lis-le ", resource.IdeaId);
            Assert.Single(BusinessRecommendations.GetForResourceByMe(resource.IdeaId));
            // The signed-in member is the sender, so nothing is recommended to them.
            Assert.Empty(BusinessRecommendations.GetForResourceToMe(resource.IdeaId));
            // GetRecommendedTo returns resource ids, here the one recommended to the colleague.
            Assert.Equal(new[] { resource.IdeaId }, BusinessRecommendations.GetRecommendedTo(other.PMemberId));
            Assert.Single(BusinessRecommendations.RecommendationReceivedBy(other.PMemberId));
        }

        [Fact]
        public void SimplePageSavedWithItsCodeAndProperties()
        {
            var member = TestData.SignedIn();
            // Title keeps its case and loses its outer spaces. Code is slugged, so "Mentions
            // Légales" becomes mentions-legales: lower case, accent removed, space to hyphen.
            var page = BusinessSimplePage.Save(new EditorForSimplePage
            {
                Title = new VMTextBox(" Mentions légales "), Code = new VMTextBox("Mentions Légales"), Layout = new VMTextBox("full"),
                Description = new VMTextArea("texte"), ConnectedMode = new VMBool { Value = true }
            }, member.ProjectId, null);
            Assert.Equal("Mentions légales", page.Title);
            Assert.Equal("mentions-legales", page.Code);
            // Exist leaves out the page whose id is given. Checking a page against its own code
            // gives false, while a null id finds the code taken.
            Assert.False(BusinessSimplePage.Exist(page.Id, page.Code, member.ProjectId));
            Assert.True(BusinessSimplePage.Exist(null, page.Code, member.ProjectId));
            BusinessSimplePage.SetExtProp("color", "red", page.Id.Value);
            Assert.Equal("red", BusinessSimplePage.GetExtProp(page.Id.Value, "color"));
            BusinessSimplePage.DropExtProp("color", page.Id.Value);
            // After DropExtProp the value may read back null or empty, and the test accepts
            // either.
            Assert.True(string.IsNullOrEmpty(BusinessSimplePage.GetExtProp(page.Id.Value, "color")));
            Assert.True(BusinessSimplePage.GetAll(member.ProjectId).Single().ConnectedMode);
            Assert.True(BusinessSimplePage.Delete(page.Id.Value));
            // Once deleted, the page is no longer found by its code.
            Assert.Null(BusinessSimplePage.Get(page.Code, member.ProjectId));
        }

        [Fact]
        public void TemplatesAndStudioMedia()
        {
            TestData.SignedIn();
            string ext = TestData.Unique("TPL");
            var template = BusinessTemplate.Save(new EditorForTemplate
            {
                Label = new VMTextBox(" Deux colonnes "), View = new VMTextArea("two-columns"), Kind = new VMDropDownList("3"), Position = new VMTextBox("2"),
                Thumbnail = new VMTextBox("t.png"), ExternalId = new VMTextBox(ext), Enabled = new VMCheckbox(true)
            }, Form());
            // Form() with no pairs posts an empty form, so the first save sends no translations.
            Assert.Equal("Deux colonnes", BusinessTemplate.TemplateGet(template.Id).Name);
            Assert.Equal(template.Id, BusinessTemplate.GetByExtId(ext).Id);
            Assert.True(BusinessTemplate.AddTitleTranslation("en-US", "Two columns", template.Id));
            Assert.Equal("Two columns", BusinessTemplate.GetTranslatedTitle(template.Id, "en-US"));
            // Saved again without the enabled box: it stays enabled; a posted description leaves the title translation alone.
            BusinessTemplate.Save(new EditorForTemplate
            {
                Template = template, Label = new VMTextBox("Deux colonnes"), View = new VMTextArea("two-columns"), Kind = new VMDropDownList("3"),
                Thumbnail = new VMTextBox("t.png"), ExternalId = new VMTextBox(ext)
            }, Form("translations.item.en-US.title", "Two cols", "translations.item.en-US.content", "Side by side"));
            // The second editor leaves Enabled unset, and the stored flag stays 1, so a missing
            // checkbox does not disable the template.
            Assert.Equal(1, BusinessTemplate.TemplateGet(template.Id).Enabled);
            // The title translation now comes from the translations.item.en-US.title field of the
            // posted form.
            Assert.Equal("Two cols", BusinessTemplate.GetTranslatedTitle(template.Id, "en-US"));
            Assert.True(BusinessTemplate.Delete(template.Id));
            Assert.Null(BusinessTemplate.TemplateGet(template.Id));

            string mediaExt = TestData.Unique("SM");
            var media = BusinessStudioMedia.Save(new EditorForStudioMedia
            {
                Name = new VMTextBox("Vidéo"), Kind = new VMDropDownList("1"), View = new VMTextArea("video"), Enabled = new VMCheckbox(true),
                DisplayAsMedia = new VMCheckbox(true), ExternalId = new VMTextBox(mediaExt), Url = new VMTextBox("http://127.0.0.1/v"), Position = new VMTextBox("4")
            }, Form());
            var stored = BusinessStudioMedia.GetByExtId(mediaExt);
            Assert.True(stored.DisplayAsMedia);
            // Position was posted as the text "4" and is stored as the number 4.
            Assert.Equal((4, "http://127.0.0.1/v"), (stored.Position, stored.Url));
            Assert.True(BusinessStudioMedia.Exist(0, mediaExt));
            // As with pages, Exist skips the record whose id is given. With 0 the external id
            // counts as taken, and with the media's own id it does not.
            Assert.False(BusinessStudioMedia.Exist(media.Id, mediaExt));
            // Deleting id 0 reports false.
            Assert.False(BusinessStudioMedia.Delete(0));
            Assert.True(BusinessStudioMedia.Delete(media.Id));
            Assert.Null(BusinessStudioMedia.Get(media.Id));
        }

        [Fact]
        public void WebFormValuesToDistinctIds()
        {
            // From "3,x,1,3" the non-numeric x is dropped and the repeated 3 removed, keeping
            // first-seen order: 3, 1.
            Assert.Equal(new List<int> { 3, 1 }, BusinessWebForm.ConvertHiddenFieldValuesToIntList(new HiddenField { Value = "3,x,1,3" }));
            // A null field yields an empty list rather than an exception.
            Assert.Empty(BusinessWebForm.ConvertHiddenFieldValuesToIntList(null));
            var list = new ListBox();
            list.Items.Add(new ListItem("a", "5") { Selected = true });
            list.Items.Add(new ListItem("b", "6"));
            list.Items.Add(new ListItem("c", "5") { Selected = true });
            list.Items.Add(new ListItem("d", "z") { Selected = true });
            // Only selected items count. b is unselected, z is not a number and the second 5
            // repeats, leaving 5.
            Assert.Equal(new List<int> { 5 }, BusinessWebForm.ConvertListBoxValuesToIntList(list));
        }

        [Fact]
        public void MissionDeletionIsFlaggedOnItsEvent()
        {
            var member = TestData.SignedIn();
            // The event is created directly through kernel.Event as a conversation event, so
            // BusinessMission.Delete has an event to act on.
            int eventId = new kernel.Event().Create(member.ProjectId, member.PMemberId, "Mission", "", false, "", 0, kernel.Enums.MessageType.ConversationEvent);
            BusinessMission.Delete(eventId);
            // Deleting the mission is expected to set the event's "delete" extended property to
            // "true".
            Assert.Equal("true", BusinessEvent.GetExtProp("delete", eventId));
        }
    }
}
