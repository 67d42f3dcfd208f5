/*
 * Checks thematic pages and themes. A published resource becomes the page of a category when the
 * editor's fields are posted as a form to BusinessThematic.Save; other resources are then attached
 * to and removed from that page. Themes are saved with a parent, a translation and referents, then
 * duplicated inside their own project and into a second one. Each write is followed by reads
 * through the business getters, so the asserts depend on the order of the calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Entities;
using Models.Areas.BackOffice.EditorFor;
using Models.Areas.Shared;
using Xunit;
using static Business.Tests.ResourcesData;

namespace Business.Tests
{
    public class ResourcesThematicTests
    {
        [Fact]
        public void ThematicPageSavedWithReferentsResourcesAndDeleted()
        {
            var member = TestData.SignedIn();
            // Colleague gives a second member of the same project, used as the page's referent.
            var referent = Colleague(member);
            var theme = Category(member, TestData.Unique("TH"));
            var page = Resource(member, "Page sécurité", true);
            // Every field of the editor is posted; a new thematic has the id 0.
            const string e = "ResourceEdit.";
            // The keys repeat the editor's field names under the ResourceEdit. prefix. The publish
            // window runs from a day before now to a day after, so it covers the present. The
            // colour and Template.Value "2" come back through LoadDisplay.
            BusinessThematic.Save(Form(e + "ThematicId", "0", e + "ThemeId", theme.TagId.ToString(), e + "Community.Value", "", e + "CommunityName.Value", "",
                e + "EnableNews.Value", "false", e + "VideoThematic.Path", "", e + "Color.Value", "#ff0000", e + "Publish.Value", "true",
                e + "Publish.StartDate", DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd"), e + "Publish.EndDate", DateTime.Now.AddDays(1).ToString("yyyy-MM-dd"),
                e + "Template.Value", "2", e + "Referents.Values", referent.PMemberId.ToString()), page);

            Assert.True(BusinessThematic.IsThematic(page.IdeaId));
            Assert.Equal(theme.TagId, BusinessThematic.GetCurrentThemeIdByRessource(page.IdeaId));
            // A null resource id yields theme id 0 rather than an exception.
            Assert.Equal(0, BusinessThematic.GetCurrentThemeIdByRessource(null));
            var thematic = BusinessThematic.GetByTagId(theme.TagId);
            Assert.Equal(page.IdeaId, thematic.ResourceId);
            // An unknown tag id returns an empty thematic whose id is 0, not null.
            Assert.Equal(0, BusinessThematic.GetByTagId(-1).ThematicId);
            var display = BusinessThematic.LoadDisplay(thematic.ThematicId);
            Assert.Equal(("#ff0000", 2), (display.Color, display.Template));
            Assert.Equal(referent.PMemberId, display.EntitiesReferents.Single().PMemberId);
            Assert.Contains(BusinessThematic.GetAllByProjectForDashBoard(), t => t.ThematicId == thematic.ThematicId);

            var shown = Resource(member, "Consignes", true);
            // Attaching a resource is a plain save of the link entity holding both ids.
            BusinessThematicResource.Save(new EntityThematicResource { ThematicId = thematic.ThematicId, ResourceId = shown.IdeaId });
            Assert.Equal(new[] { shown.IdeaId }, BusinessThematicResource.GetAllByThematic(thematic.ThematicId).Select(r => r.IdeaId));
            // ResourceThematicUsedByResource goes the other way: from an attached resource back to
            // the page resource of each thematic using it.
            Assert.Equal(page.IdeaId, BusinessThematicResource.ResourceThematicUsedByResource(shown.IdeaId).Single().IdeaId);
            Assert.True(BusinessThematicResource.DeleteResourceFromThematic(shown.IdeaId, thematic.ThematicId, 0));
            // The arguments here are resource id first, then thematic id, the same order as
            // DeleteResourceFromThematic.
            Assert.Null(BusinessThematicResource.GetByThematicAndResource(shown.IdeaId, thematic.ThematicId));

            // Deleting the thematic removes the page mark and also sends the page resource to the
            // trash.
            Assert.True(BusinessThematic.Delete(thematic.ThematicId));
            Assert.False(BusinessThematic.IsThematic(page.IdeaId));
            Assert.True(BusinessResource.IsInTrashList(page.IdeaId, member.ProjectId));
        }

        [Fact]
        public void ThemesSavedUnderTheirParentTranslatedAndDuplicated()
        {
            var member = TestData.SignedIn();
            var referent = Colleague(member);
            string ext = TestData.Unique("TH");
            // The en-US title travels as the form key translations.item.en-US.title, which
            // GetTranslatedLabel reads back. The referent is passed as a member id string.
            var parent = BusinessThemes.Save(new EditorForTheme
            {
                CanSaveParameters = true, CanSaveTranslation = true, Title = new VMTextBox(" Management "), ExternalId = new VMTextBox(ext),
                Content = new VMCkeditor("<p>piloter</p>"), Referents = new VMListBox(new List<string> { referent.PMemberId.ToString() })
            }, Form("translations.item.en-US.title", "Leadership"));
            // The child names its parent through the Parents drop-down, holding the parent's tag
            // id as a string.
            var child = BusinessThemes.Save(new EditorForTheme { CanSaveParameters = true, Title = new VMTextBox("Réunions"), Parents = new VMDropDownList(parent.TagId.ToString()) });

            var stored = BusinessThemes.Get(parent.TagId);
            // The label is stored trimmed, the external id is kept, and this save sets
            // DisplayOnHomePage to true.
            Assert.Equal(("Management", ext, true), (stored.Label, stored.ExtId, stored.DisplayOnHomePage.Value));
            Assert.Equal("Leadership", BusinessThemes.GetTranslatedLabel(parent.TagId, "en-US"));
            Assert.Equal(parent.TagId, BusinessThemes.Get(child.TagId).ParentCategoryId);
            // The lookup key has a leading space yet finds the parent, so the external id is
            // trimmed before the search.
            Assert.Equal(parent.TagId, BusinessThemes.GetByExtId(member.ProjectId, " " + ext).TagId);
            // The count of 2 is the parent and the child, so the project must hold no other
            // themes.
            Assert.Equal(2, BusinessThemes.GetAll(member.ProjectId).Count());
            // The referents hang on a trashed resource of the theme.
            int holder = stored.ResourceId.Value;
            Assert.True(BusinessResourceReferents.IsReferentResource(holder, referent.PMemberId));
            Assert.True(BusinessResource.IsInTrashList(holder, member.ProjectId));

            // A copy in the same project gets a free label; in another it keeps the external id, under the matching parent.
            Assert.Equal("_Management", BusinessThemes.Duplicate(parent.TagId, member.ProjectId).Label);
            // A second project is made and a member signed in again. The duplicates below name
            // that project's id as their target.
            var portal = TestData.Project();
            TestData.SignedIn();
            var copiedParent = BusinessThemes.Duplicate(parent.TagId, portal.ProjectId);
            // The child is duplicated after its parent, so the copy finds the matching parent
            // already in the target project and hangs under it.
            var copiedChild = BusinessThemes.Duplicate(child.TagId, portal.ProjectId);
            Assert.Equal(ext, copiedParent.ExtId);
            Assert.Equal("Leadership", BusinessThemes.GetTranslatedLabel(copiedParent.TagId, "en-US"));
            Assert.Equal(copiedParent.TagId, BusinessThemes.Get(copiedChild.TagId).ParentCategoryId);
            // An unknown tag id makes Duplicate return null.
            Assert.Null(BusinessThemes.Duplicate(-1, portal.ProjectId));
        }
    }
}
