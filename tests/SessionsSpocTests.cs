/*
 * Drives the learning-path (spoc) features on a Learn project through BusinessSpoc, ServicesSpoc
 * and BusinessSpocSession. A resource is turned into a path, given sections and beans, and opened
 * as a promotion session. A member's progress is then validated and reported. Setup order matters:
 * the path must exist before its sections, a section before its beans, and a promotion before
 * registration, validation or instructors. The quiz test writes straight into SpocQuiz, SpocBean
 * and SpocBeanStatus to set a pass mark and a member's score.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataProviders.Spoc;
using Entities;
using kernel.Enums;
using Services;
using Xunit;

namespace Business.Tests
{
    /// <summary>Learning paths (spocs): creation from a resource, sections, beans, promotion sessions, validation, instructors.</summary>
    public class SessionsSpocTests
    {
        [Fact]
        public void LearningPathIsMadeFromAResourceAndFollowed()
        {
            var member = TestData.SignedIn(ProjectKind.Learn);
            var resource = SessionsEventTests.Resource(member);
            Assert.False(BusinessSpoc.IsSpoc(resource.IdeaId));

            // The path reuses the resource's id, so later calls pass IdeaId wherever a spoc id is
            // wanted.
            BusinessSpoc.CreateFromIdea(resource.IdeaId);
            Assert.True(BusinessSpoc.IsSpoc(resource.IdeaId));
            var spoc = BusinessSpoc.Get(resource.IdeaId);
            Assert.Equal(resource.Title, spoc.Title);

            var section = ServicesSpocSection.Create(resource.IdeaId, "Part 1", member.PMemberId);
            var bean = ServicesSpocBean.Create(section.SectionId, member.PMemberId, "Step 1");
            Assert.Equal(new[] { section.SectionId }, BusinessSpoc.GetSections(resource.IdeaId).Select(x => x.SectionId));
            Assert.Equal("Part 1", BusinessSpoc.GetSection(section.SectionId).Title);
            Assert.Equal(resource.IdeaId, BusinessSpoc.GetSpocId(section.SectionId));

            // A promotion (session of the path) with the member accepted in it.
            var promotion = ServicesSpoc.AddSession(DateTime.Today, DateTime.Today.AddDays(10), "OPEN", 0, spoc, true);
            Assert.Equal(promotion, BusinessSpoc.GetDefaultFreePromotion(resource.IdeaId));
            Assert.True(BusinessSpoc.AddProjectMemberToSession(member.PMemberId, promotion));
            // Adding the member to the promotion records an ACCEPTED event registration, the same
            // row BusinessEvent reads.
            Assert.Equal("ACCEPTED", BusinessEvent.GetEventRegistrationByEvent(member.PMemberId, promotion).Status);
            Assert.True(BusinessEvent.Get(promotion).Resource.IdeaId == resource.IdeaId);

            // Validation: the bean becomes Completed and its section is validated.
            Assert.True(BusinessSpoc.ValidateBean(member.PMemberId, bean.BeanId, promotion));
            Assert.Equal("Completed", new SpocBean(bean.BeanId).GetPMStatus(member.PMemberId, promotion));
            Assert.Equal(new[] { section.SectionId }, BusinessSpoc.GetValidatedSections(member.PMemberId, resource.IdeaId));
            // Validating the same bean again still returns true and is not counted twice, as the
            // dashboard's 1 of 1 shows.
            Assert.True(BusinessSpoc.ValidateBean(member.PMemberId, bean.BeanId, promotion));
            var progress = BusinessSpoc.GetInstructorDashboard(promotion).Tables[0].Rows[0];
            // First table, first row of the dashboard: member id, completed beans, total beans.
            Assert.Equal(new object[] { member.PMemberId, 1, 1 }, new[] { progress["pm_id"], progress["completed_beans"], progress["total_beans"] });

            // Instructors of the promotion.
            var instructor = TestData.Member(BusinessProject.Get(member.ProjectId));
            BusinessSpocSession.AddInstructor(instructor.PMemberId, promotion);
            // Instructors are held in a list owned by the promotion. BusinessSpocSession checks
            // that list by its id, while BusinessSpoc.IsInstructor checks by path.
            var listId = BusinessSpocSession.Get(promotion).InstructorListId;
            Assert.True(BusinessSpocSession.IsInstructor(listId, instructor.PMemberId));
            Assert.True(BusinessSpoc.IsInstructor(resource.IdeaId, instructor.PMemberId));
            Assert.Equal(new[] { instructor.PMemberId }, BusinessSpocSession.GetInstructor(listId, promotion).Select(x => x.PMemberId));
            Assert.True(BusinessSpocSession.DeleteInstructor(instructor.PMemberId, promotion));
            Assert.False(BusinessSpocSession.IsInstructor(listId, instructor.PMemberId));
            // Deleting an instructor who is no longer listed returns false.
            Assert.False(BusinessSpocSession.DeleteInstructor(instructor.PMemberId, promotion));
        }

        [Fact]
        public void QuizBeanNeedsTheMinimumScore()
        {
            var member = TestData.SignedIn(ProjectKind.Learn);
            var resource = SessionsEventTests.Resource(member);
            BusinessSpoc.CreateFromIdea(resource.IdeaId);
            var section = ServicesSpocSection.Create(resource.IdeaId, "Quiz part", member.PMemberId);
            var bean = ServicesSpocBean.Create(section.SectionId, member.PMemberId, "Quiz");
            // Quiz with a pass mark of 70; the returning clause yields the new quiz_id, which is
            // then linked to the bean.
            var quizId = Db.Scalar<int>("insert into SpocQuiz (project_id, min_completion_score) values (@ProjectId, 70) returning quiz_id", new { member.ProjectId });
            Db.Execute("update SpocBean set quiz_id = @quizId where bean_id = @BeanId", new { quizId, bean.BeanId });
            var promotion = ServicesSpoc.AddSession(DateTime.Today, DateTime.Today.AddDays(10), "OPEN", 0, BusinessSpoc.Get(resource.IdeaId), false);

            // A status row must exist before its score can be set, and Started alone does not
            // validate the bean.
            new SpocBean(bean.BeanId).UpdatePMStat(member.PMemberId, promotion, "Started");
            // A score of 65 is below the pass mark of 70, so validation is refused.
            Db.Execute("update SpocBeanStatus set score = 65 where bean_id = @BeanId", new { bean.BeanId });
            Assert.False(BusinessSpoc.ValidateBean(member.PMemberId, bean.BeanId, promotion));
            Assert.NotEqual("Completed", new SpocBean(bean.BeanId).GetPMStatus(member.PMemberId, promotion));

            // A score of exactly 70 passes, so the minimum is inclusive.
            Db.Execute("update SpocBeanStatus set score = 70 where bean_id = @BeanId", new { bean.BeanId });
            Assert.True(BusinessSpoc.ValidateBean(member.PMemberId, bean.BeanId, promotion));
            Assert.Equal("Completed", new SpocBean(bean.BeanId).GetPMStatus(member.PMemberId, promotion));
        }
    }
}
