/*
 * Covers resources assigned to members of a Learn project: individual assignment and unassignment,
 * and the rules Update and UpdateWithBestStatus apply to status and score. It also covers the
 * current, done and to-do lists those records feed, resources reached through a destination list,
 * and the organisation report built from completed trainings. Some links are set up with direct
 * inserts through Db.Execute before the business calls are checked.
 */
using System;
using System.Linq;
using Entities;
using kernel.Enums;
using Services;
using Xunit;

namespace Business.Tests
{
    /// <summary>Assigned resources (resource trainings): assign, statuses, scores, current / done / to do lists, unassign.</summary>
    public class SessionsAssignmentTests
    {
        [Fact]
        public void ResourceIsAssignedFollowedAndUnassigned()
        {
            var member = TestData.SignedIn(ProjectKind.Learn);
            var resource = SessionsEventTests.Resource(member);
            // The learner is created with a known first and last name, so FullName can be checked
            // below.
            var learner = TestData.Member(BusinessProject.Get(member.ProjectId), "Alan", "Turing");

            Assert.True(BusinessAssignedResource.AssignToProjectMember(resource.IdeaId, learner.PMemberId, true));
            // A second assignment of the same member to the same resource is refused with false.
            Assert.False(BusinessAssignedResource.AssignToProjectMember(resource.IdeaId, learner.PMemberId, true));
            // With false, AssignedProjectMembers lists direct assignments only. Compare
            // ResourceOfADestinationIsToDoUntilAssigned, where true also lists members reached
            // through a destination.
            var assigned = BusinessAssignedResource.AssignedProjectMembers(resource.IdeaId, false).Single();
            Assert.Equal(learner.PMemberId, assigned.ProjectMemberId);
            Assert.Equal("Alan Turing", assigned.FullName);
            Assert.Equal(member.PMemberId, assigned.AssignerId);
            // The signed-in member is the assigner, and the assignment is recorded as individual.
            Assert.Equal((int)ResourceTrainingAssignerKind.Individual, assigned.AssignerKind);

            // Never started: it can be unassigned, once.
            Assert.True(BusinessAssignedResource.UnAssignProjectMember(resource.IdeaId, learner.PMemberId));
            // The second unassign finds nothing left and returns false.
            Assert.False(BusinessAssignedResource.UnAssignProjectMember(resource.IdeaId, learner.PMemberId));
            Assert.Empty(BusinessAssignedResource.AssignedProjectMembers(resource.IdeaId, false));
            // The member ids are given as a string. A non-numeric entry throws FormatException
            // rather than being skipped.
            Assert.Throws<FormatException>(() => BusinessAssignedResource.AssignToProjectMembers(resource.IdeaId, "x"));
        }

        [Fact]
        public void StatusAndScoreMoveTheResourceBetweenLists()
        {
            var member = TestData.SignedIn(ProjectKind.Learn);
            var resource = SessionsEventTests.Resource(member);

            // The signed-in member starts the resource: it is current, not done.
            BusinessAssignedResource.Save(member.PMemberId, resource.IdeaId, null, "I", null, 30);
            var training = BusinessAssignedResource.Get(member.PMemberId, resource.IdeaId);
            Assert.Equal("I", training.Status);
            Assert.Equal(30, training.Elapsedtime);
            Assert.Contains(BusinessAssignedResource.GetAssignedResourceTrainingCurrent(member.PMemberId), x => x.IdeaId == resource.IdeaId);
            Assert.DoesNotContain(BusinessAssignedResource.GetAssignedResourceTrainingDone(member.PMemberId), x => x.IdeaId == resource.IdeaId);

            // The score only goes up; a blank status keeps the stored one.
            BusinessAssignedResource.Update(training.IdeaAsgnId, "", 60);
            BusinessAssignedResource.Update(training.IdeaAsgnId, null, 40);
            Assert.Equal(60, BusinessAssignedResource.Get(member.PMemberId, resource.IdeaId).Score);
            Assert.Equal("I", BusinessAssignedResource.Get(member.PMemberId, resource.IdeaId).Status);

            // Status "C" moves the resource from the current list to the done list and stores the
            // higher score, 75.
            BusinessAssignedResource.Update(training.IdeaAsgnId, "C", 75);
            training = BusinessAssignedResource.Get(member.PMemberId, resource.IdeaId);
            Assert.Equal("C", training.Status);
            Assert.Equal(75, training.Score);
            Assert.Contains(BusinessAssignedResource.GetAssignedResourceTrainingDone(member.PMemberId), x => x.IdeaId == resource.IdeaId);
            Assert.DoesNotContain(BusinessAssignedResource.GetAssignedResourceTrainingCurrent(member.PMemberId), x => x.IdeaId == resource.IdeaId);
            Assert.Contains(resource.IdeaId, BusinessAssignedResource.GetAssignedResourceTrainingIds(member.PMemberId));
            // Once completed, the best-status update leaves it as it is.
            BusinessAssignedResource.UpdateWithBestStatus(training.IdeaAsgnId, "I");
            Assert.Equal("C", BusinessAssignedResource.Get(member.PMemberId, resource.IdeaId).Status);
            // Started: it can no longer be unassigned.
            Assert.False(BusinessAssignedResource.UnAssignProjectMember(resource.IdeaId, member.PMemberId));
        }

        [Fact]
        public void ResourceOfADestinationIsToDoUntilAssigned()
        {
            var member = TestData.SignedIn(ProjectKind.Learn);
            var resource = SessionsEventTests.Resource(member);
            var list = BusinessList.GetOrCreateList(member.ProjectId, TestData.Unique("team"), true, member.PMemberId);
            // The member joins the list and the resource is bound to the list by direct inserts.
            // The resource is thus reached through a destination, with no individual assignment.
            Db.Execute("insert into PMList (list_id, pm_id) values (@ListId, @PMemberId)", new { list.ListId, member.PMemberId });
            Db.Execute("insert into DestinationResource (list_id, idea_id, assigner_id) values (@ListId, @IdeaId, @PMemberId)",
                new { list.ListId, resource.IdeaId, member.PMemberId });

            // A resource reached through a destination shows in the member's to-do list.
            Assert.Contains(BusinessAssignedResource.GetAssignedResourceTrainingToDo(member.PMemberId), x => x.IdeaId == resource.IdeaId);
            // With true, the destination member is listed. With false, the list of direct
            // assignments stays empty.
            Assert.Equal(member.PMemberId, BusinessAssignedResource.AssignedProjectMembers(resource.IdeaId, true).Single().ProjectMemberId);
            Assert.Empty(BusinessAssignedResource.AssignedProjectMembers(resource.IdeaId, false));

            // Removing the destination binding takes the resource out of the to-do list.
            Assert.True(BusinessAssignedResource.RemoveResourceTraining(BusinessEnums.ResourceTrainingKind.Destination, list.ListId, resource.IdeaId));
            Assert.DoesNotContain(BusinessAssignedResource.GetAssignedResourceTrainingToDo(member.PMemberId), x => x.IdeaId == resource.IdeaId);
            // Resource id 0 matches no binding, so the call returns false.
            Assert.False(BusinessAssignedResource.RemoveResourceTraining(BusinessEnums.ResourceTrainingKind.Destination, list.ListId, 0));
        }

        [Fact]
        public void OrganizationReportListsTheFinishedScormTrainingsOfItsMembers()
        {
            var member = TestData.SignedIn(ProjectKind.Learn);
            var scorm = SessionsEventTests.Resource(member);
            var other = SessionsEventTests.Resource(member);
            // A ScormLesson row is added for the first resource only.
            Db.Execute("insert into ScormLesson (idea_id, title) values (@IdeaId, 'lesson')", new { scorm.IdeaId });
            var organization = BusinessOrganization.Create(member.ProjectId, TestData.Unique("Team "), member.PMemberId, 0, 0);
            // The signed-in member joins the new organisation as a plain member.
            BusinessProjectMemberOrganisation.AddOrganization(organization.OrganizationId, OrganizationMemberRole.Member, member.PMemberId);

            BusinessAssignedResource.Save(member.PMemberId, scorm.IdeaId, null, "C", 80, 3725);
            // Both trainings are completed, but only the one with a ScormLesson row appears in the
            // report, which is why Single holds.
            BusinessAssignedResource.Save(member.PMemberId, other.IdeaId, null, "C", 50, 10);

            var row = BusinessOrganizationReport.LoadReportOrganization(organization.OrganizationId).Single();
            Assert.Equal(member.PMemberId, row.ProjectMemberId);
            // FullName is the default name TestData gives the signed-in member.
            Assert.Equal("Ada Lovelace", row.FullName);
            Assert.Equal(scorm.IdeaId, row.ModuleId);
            Assert.Equal(scorm.Title, row.Module);
            Assert.Equal(organization.Label, row.OrganizationName);
            Assert.Equal(80, row.Score);
            // An elapsed time of 3725 is 3600 + 120 + 5, so the report shows 1 hour, 2 minutes and
            // 5 seconds as 01:02:05.
            Assert.Equal("01:02:05", row.TimeSpent);
        }
    }
}
