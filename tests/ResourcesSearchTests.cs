/*
 * Checks resource search. Published resources are found by words in their title or body once the
 * project's Lucene index is rebuilt, with results returned as id strings, and both call forms are
 * tried. Keyword search over the resources assigned to a member is checked separately.
 */
using System.Linq;
using Entities;
using kernel.Enums;
using Xunit;
using static Business.Tests.ResourcesData;

namespace Business.Tests
{
    public class ResourcesSearchTests
    {
        [Fact]
        public void SearchFindsPublishedResourcesByWordAfterTheIndexIsRebuilt()
        {
            var member = TestData.SignedIn();
            var plant = BusinessResource.Create(member.ProjectId, member.PMemberId, "La photosynthèse des plantes", "<p>chlorophylle et lumière</p>");
            BusinessResource.PublishOrUnpublish(plant.IdeaId, true);
            var other = Resource(member, "Comptabilité", true);
            // An unpublished draft with the same word is created and is never found.
            Resource(member, "Photosynthèse, brouillon");
            // The index is rebuilt after the resources are created and before any search.
            BusinessProject.RebuildLuceneIndex(BusinessProject.Get(member.ProjectId));
            // Local helper returning the found resource ids as strings.
            string[] Search(string words) => BusinessSearch.Search(new EntityResourceSearch { ProjectId = member.ProjectId, MemberId = member.MemberId, Keywords = words });

            // A word from the title and a word from the body html both find the published
            // resource.
            Assert.Equal(new[] { plant.IdeaId.ToString() }, Search("photosynthèse"));
            Assert.Equal(new[] { plant.IdeaId.ToString() }, Search("chlorophylle"));
            Assert.Empty(Search("introuvable"));
            // Without words: every published resource the member sees, most viewed first.
            BusinessResource.IncrementViewCount(member.PMemberId, other.IdeaId);
            // One view makes the other resource come first in the list without words.
            Assert.Equal(new[] { other.IdeaId.ToString(), plant.IdeaId.ToString() }, Search(null));
            // The older form of the call, on the same index.
            Assert.Equal(new[] { plant.IdeaId.ToString() },
                BusinessSearch.Search(member.MemberId, member.ProjectId, "", "photosynthèse", "", "", "", 0, "", false, false, false, "", "", "", "relevance"));
        }

        [Fact]
        public void DigitalAssignationsOfKeywords()
        {
            var member = TestData.SignedIn(ProjectKind.Learn);
            var resource = Resource(member, "Excel", true);
            // The keyword is created as a project tag and added to the resource before the
            // assignment.
            BusinessResource.AddKeyword(BusinessTag.Create(new EntityTag { Label = "tableur", ProjectId = member.ProjectId }, member.ProjectId, true).TagId, resource.IdeaId);
            Assert.True(BusinessAssignedResource.AssignToProjectMember(resource.IdeaId, member.PMemberId));
            // "Tableur" finds the keyword saved as "tableur", so the match ignores case. The
            // result pairs the resource with the member it is assigned to.
            var found = BusinessSearch.SearchDigitalAssignations(member.ProjectId, member.PMemberId, "Tableur").Single();
            Assert.Equal((resource.IdeaId, member.PMemberId), (found.IdeaId, found.ProjectMemberId));
            Assert.Empty(BusinessSearch.SearchDigitalAssignations(member.ProjectId, member.PMemberId, "autre"));
        }
    }
}
