/*
 * Checks modalities, keywords and categories and how they attach to resources. Editor view models
 * are saved with an empty Form from ResourcesData, and the tests check trimming, lookups,
 * versioned modality content, refused deletions and removal from resources.
 */
using System.Collections.Generic;
using System.Linq;
using Entities;
using kernel.Enums;
using Models.Areas.BackOffice.EditorFor;
using Models.Areas.Shared;
using Xunit;
using static Business.Tests.ResourcesData;

namespace Business.Tests
{
    public class ResourcesTagsTests
    {
        [Fact]
        public void ModalitySavedAndGivenToAResource()
        {
            var member = TestData.SignedIn();
            // Title and description are stored trimmed, and the type list selects the Session
            // system tag type.
            var modality = BusinessModality.Save(new EditorForModality
            {
                Title = new VMTextBox(" Classe "), ExternalId = new VMTextBox("MOD1"), Description = new VMTextArea(" En salle "), Types = new VMDropDownList(((int)SystemTagType.Session).ToString())
            }, Form());
            Assert.Equal("Classe", modality.Label);
            // The external id lookup ignores the spaces around " MOD1 ".
            Assert.Equal(modality.TagId, BusinessModality.GetByExtId(member.ProjectId, " MOD1 ").TagId);
            Assert.Contains(BusinessModality.GetAll(member.ProjectId, "fr-FR"), t => t.TagId == modality.TagId && t.Description == "En salle");
            // Only one Session system tag exists in the new project, and an empty type list
            // returns nothing.
            Assert.Single(BusinessSystemTag.GetAll(member.ProjectId, new List<SystemTagType> { SystemTagType.Session }, "fr-FR"));
            Assert.Empty(BusinessSystemTag.GetAll(member.ProjectId, new List<SystemTagType>(), "fr-FR"));

            var resource = Resource(member, "with modality");
            BusinessResource.AddKeyword(modality.TagId, resource.IdeaId);
            Assert.Equal(modality.TagId, BusinessResource.GetModalities(resource.IdeaId).Single().TagId);
            // The resource's modality content is kept version by version, the newest first.
            BusinessModality.IdeaModalitySave(new EntityIdeaModality(resource.IdeaId, "{v:1}", "<p>1</p>", 0, member.PMemberId));
            BusinessModality.IdeaModalitySave(new EntityIdeaModality(resource.IdeaId, "{v:2}", "<p>2</p>", 0, member.PMemberId));
            var versions = BusinessModality.IdeaModalityGetAll(resource.IdeaId).ToList();
            // All versions come back newest first.
            Assert.Equal(new[] { "{v:2}", "{v:1}" }, versions.Select(v => v.RawData));
            // With true, only the newest version is returned.
            Assert.Equal("<p>2</p>", BusinessModality.IdeaModalityGetAll(resource.IdeaId, true).Single().GeneratedHtml);
            Assert.Equal("{v:1}", BusinessModality.IdeaModalityGet(versions[1].VersionId).RawData);

            // A system tag of another project, or an unknown one, is not deleted.
            Assert.False(BusinessSystemTag.Delete(member.ProjectId + 1000, modality.TagId));
            Assert.False(BusinessSystemTag.Delete(member.ProjectId, 0));
            Assert.True(BusinessSystemTag.Delete(member.ProjectId, modality.TagId));
            Assert.Null(BusinessModality.GetByExtId(member.ProjectId, "MOD1"));
        }

        [Fact]
        public void KeywordSavedOnceByLabelAndDeleted()
        {
            var member = TestData.SignedIn();
            // Saving the same label again, here with a null form, returns the existing keyword and
            // stores the new external id on it.
            var keyword = BusinessKeyword.Save(new EditorForKeyword { Label = new VMTextBox("lecture"), ExternalId = new VMTextBox("") }, Form());
            var same = BusinessKeyword.Save(new EditorForKeyword { Label = new VMTextBox("lecture"), ExternalId = new VMTextBox("K1") }, null);
            Assert.Equal(keyword.TagId, same.TagId);
            Assert.Equal("K1", BusinessKeyword.Get(keyword.TagId).ExtId);
            Assert.Contains(BusinessKeyword.GetAll(member.ProjectId), t => t.TagId == keyword.TagId);

            var resource = Resource(member, "with keyword");
            BusinessResource.AddKeyword(keyword.TagId, resource.IdeaId);
            Assert.Single(BusinessResource.Get(resource.IdeaId, false).Keywords);
            // Removing the keyword leaves the resource with no keywords.
            BusinessResource.RemoveKeyword(keyword.TagId, resource.IdeaId, false);
            Assert.Empty(BusinessResource.Get(resource.IdeaId, false).Keywords);

            // Id 0 is refused; the real keyword is deleted and Get then returns null.
            Assert.False(BusinessKeyword.Delete(0));
            Assert.True(BusinessKeyword.Delete(keyword.TagId));
            Assert.Null(BusinessKeyword.Get(keyword.TagId));
        }

        [Fact]
        public void CategoryOfAResourceAndItsDeletion()
        {
            var member = TestData.SignedIn();
            var category = Category(member, TestData.Unique("CAT"));
            var resource = Resource(member, "in category");
            BusinessResource.AddCategory(category.TagId, resource.IdeaId);
            Assert.Equal(category.TagId, BusinessResource.GetCategories(resource.IdeaId).Single().TagId);
            Assert.Equal(category.Label, BusinessCategory.Get(category.TagId).Label);
            // Id 0 is refused. Deleting the real category also removes it from the resource's
            // categories.
            Assert.False(BusinessCategory.Delete(0, 0));
            Assert.True(BusinessCategory.Delete(category.TagId, 0));
            Assert.Empty(BusinessResource.GetCategories(resource.IdeaId));
            Assert.Null(BusinessCategory.Get(category.TagId));
        }
    }
}
