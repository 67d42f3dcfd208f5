/*
 * Drives animation plans through the business layer. Plans are saved, found by id and by external
 * id, updated and deleted. Actions are saved under a plan by NewAction and then copied onto a
 * resource's own plan. E-mail templates are saved, translated and dropped. A planned mail is
 * prepared for a member, counted and marked sent. CountRemaining is compared with a figure taken
 * earlier in the same test, so mails already in storage do not affect that check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Business.Structure.AnimationPlan;
using Entities;
using kernel.Enums;
using Models.Areas.BackOffice.EditorFor;
using Models.Areas.Shared;
using Xunit;

namespace Business.Tests
{
    /// <summary>Animation plans, their actions and e-mail templates, and the planned-mail log.</summary>
    public class SessionsAnimationPlanTests
    {
        /// <summary>
        /// Saves an action with fixed values and returns what BusinessAction.Save gives back. As
        /// the asserts in ActionIsSavedAndCopiedToAResourcePlan show, CondDelta "5" with
        /// tActionBeforeAfter "0" is stored as -5, the destination kinds "1" and "8" as kind 9, and
        /// status "4" as Completed. dateOrder picks the date the action is timed on, and lists
        /// gives the destination list ids.
        /// </summary>
        private static EntityEmpAction NewAction(int planId, string dateOrder, params string[] lists)
        {
            return BusinessAction.Save(new EditorForAction
            {
                PlannificationId = planId, Label = new VMTextBox("Reminder"), Subject = new VMTextBox("Hello [FNAME]"),
                Body = new VMCkeditor("Body"), Description = new VMTextArea("d"), ExternalId = new VMTextBox(""), CondDelta = new VMTextBox("5"),
                tActionBeforeAfter = new VMDropDownList("0"), DateOrder = new VMDropDownList(dateOrder),
                DestinationKind = new VMListBox(new List<string> { "1", "8" }), DestinationStatus = new VMListBox(new List<string> { "4" }),
                tActionDest = new VMListBox(lists.ToList()), tActionDestExtra = new VMTextBox("")
            }, null);
        }

        [Fact]
        public void PlanIsSavedFoundAndDeleted()
        {
            var member = TestData.SignedIn();
            var ext = TestData.Unique("plan");
            // The label and external id are posted with spaces around them, and the description as
            // null.
            var plan = BusinessAnimationPlan.Save(new EditorForPlannification
            {
                Label = new VMTextBox(" Welcome plan "), Description = new VMTextArea(null), ExternalId = new VMTextBox(" " + ext + " ")
            }, null);

            Assert.Equal("Welcome plan", BusinessAnimationPlan.Get(plan.PlannificationId).Label);
            // The label is stored trimmed, and a null description is stored as an empty string.
            Assert.Equal("", BusinessAnimationPlan.Get(plan.PlannificationId).Description);
            // The lookup key has a leading space and still matches, so the external id is trimmed
            // before the search.
            Assert.Equal(plan.PlannificationId, BusinessAnimationPlan.GetByExtId(member.ProjectId, " " + ext).PlannificationId);
            Assert.Contains(BusinessAnimationPlan.GetAllPlannifications(member.ProjectId), x => x.PlannificationId == plan.PlannificationId);
            // Exist checks whether another plan holds the external id. It is false when asked with
            // the plan's own id and true when asked with id 0.
            Assert.False(BusinessAnimationPlan.Exist(plan.PlannificationId, ext));
            Assert.True(BusinessAnimationPlan.Exist(0, ext));

            // Update: a blank external id keeps the stored one.
            BusinessAnimationPlan.Save(new EditorForPlannification { Plannification = plan, Label = new VMTextBox("Renamed"), ExternalId = new VMTextBox(" ") }, null);
            Assert.Equal("Renamed", BusinessAnimationPlan.Get(plan.PlannificationId).Label);
            Assert.Equal(ext, BusinessAnimationPlan.Get(plan.PlannificationId).ExtId);

            Assert.True(BusinessAnimationPlan.Delete(plan.PlannificationId));
            // After Delete, Get returns null rather than an empty plan.
            Assert.Null(BusinessAnimationPlan.Get(plan.PlannificationId));
        }

        [Fact]
        public void ActionIsSavedAndCopiedToAResourcePlan()
        {
            var member = TestData.SignedIn();
            var list = BusinessList.GetOrCreateList(member.ProjectId, TestData.Unique("list"), true, member.PMemberId);
            var plan = BusinessAnimationPlan.Save(new EditorForPlannification { Label = new VMTextBox("Plan"), Description = new VMTextArea("") }, null);

            // This action is timed on digitalassignationdate and aimed at the new list.
            var action = NewAction(plan.PlannificationId, "digitalassignationdate", list.ListId.ToString());
            var read = BusinessAction.Get(action.ActionId);
            Assert.Equal("Reminder", read.Label);
            // The "5" posted with before/after "0" comes back negated as -5.
            Assert.Equal(-5, read.CondDelta);
            // Kind 9 is the sum of the two selected kinds, 1 and 8.
            Assert.Equal((AnimationPlanDestinationKind)9, read.DestinationKind);
            Assert.Equal(ResourceTrainingStatus.Completed, read.DestinationStatus);
            // The destination list is kept as a string id, while GetDestination returns it as
            // integer list ids.
            Assert.Equal(list.ListId.ToString(), read.DestinationId);
            Assert.Equal(new[] { list.ListId }, BusinessAction.GetDestination(action.ActionId));
            BusinessAction.AddDestinationExtra(member.PMemberId, action.ActionId);
            // The extra destination is added by member id and read back as that member's e-mail
            // address.
            Assert.Equal(new[] { member.Email }, BusinessAction.GetDestinationExtra(action.ActionId));
            // At this point the plan's root action tree holds this action alone.
            Assert.Equal(action.ActionId, BusinessAction.GeAnimationPlanRootActionTree(plan.PlannificationId).Single().ActionId);
            // An action on session dates is not copied to a resource with no sessions.
            NewAction(plan.PlannificationId, "sessionstartdate");

            // (New plans hang on object 1, so resource 1 would already have one.)
            var resource = SessionsEventTests.Resource(member);
            // New plans hang on object 1. If the first resource got id 1 it would already have a
            // plan, so a second resource is made instead.
            if (resource.IdeaId == 1)
                resource = SessionsEventTests.Resource(member);
            // Returns the id of the plan copy now attached to the resource.
            var copyId = BusinessAnimationPlan.DupplicateOrUpdateAnimationPlan(member.PMemberId, member.ProjectId, resource.IdeaId, plan.PlannificationId, false);
            Assert.Equal(copyId, BusinessAnimationPlan.GetForResource(resource.IdeaId).PlannificationId);
            // The copy of the first action is found through its parent action id within the copied
            // plan.
            var copy = BusinessAction.GetByParent(action.ActionId, copyId);
            Assert.True(copy.IsActive);
            Assert.Equal(-5, copy.CondDelta);
            Assert.Equal(new[] { list.ListId }, BusinessAction.GetDestination(copy.ActionId));
            Assert.Equal(new[] { member.Email }, BusinessAction.GetDestinationExtra(copy.ActionId));
            // The copy is active and keeps CondDelta, the list and the extra e-mail. It is the
            // only root action because the sessionstartdate action was not copied.
            Assert.Single(BusinessAction.GeAnimationPlanRootActionTree(copyId));
            // Copying again updates the same copy; a resource with a plan is left alone (-1).
            BusinessAnimationPlan.DupplicateOrUpdateAnimationPlan(member.PMemberId, member.ProjectId, resource.IdeaId, plan.PlannificationId, false);
            // After the second copy there is still one root action and one extra e-mail, so the
            // update added nothing twice.
            Assert.Single(BusinessAction.GeAnimationPlanRootActionTree(copyId));
            Assert.Single(BusinessAction.GetDestinationExtra(copy.ActionId));
            Assert.Equal(-1, BusinessAnimationPlan.DuppAnimationPlan(member.PMemberId, member.ProjectId, resource.IdeaId, plan.PlannificationId, false));

            // Enable takes the entity read earlier and, with false, disables the action.
            Assert.True(BusinessAction.Enable(read, false));
            Assert.False(BusinessAction.Get(action.ActionId).IsActive);
            Assert.True(BusinessAction.Delete(action.ActionId));
            Assert.Null(BusinessAction.Get(action.ActionId));
            // Delete succeeds once. A second call on the same id returns false.
            Assert.False(BusinessAction.Delete(action.ActionId));
        }

        [Fact]
        public void TemplateIsSavedTranslatedAndDropped()
        {
            var member = TestData.SignedIn();
            var ext = TestData.Unique("tpl");
            // The label, subject and body are posted with surrounding spaces.
            var template = BusinessAnimationPlanTemplate.Save(new EditorForEmailTemplate
            {
                Label = new VMTextBox(" Invitation "), Subject = new VMTextBox(" Come "), Body = new VMCkeditor(" <p>Hi</p> "), ExternalId = new VMTextBox(ext)
            }, null);

            var read = BusinessAnimationPlanTemplate.Get(template.TemplateId);
            Assert.Equal("Invitation", read.Label);
            Assert.Equal("Come", read.Subject);
            // All three fields are stored trimmed, the HTML body included.
            Assert.Equal("<p>Hi</p>", read.Body);
            // A trailing space in the lookup key still finds the template.
            Assert.Equal(template.TemplateId, BusinessAnimationPlanTemplate.GetByExtId(member.ProjectId, ext + " ").TemplateId);
            // Exist follows the same rule as for plans: true for id 0, false for the template that
            // holds the id.
            Assert.True(BusinessAnimationPlanTemplate.Exist(0, ext));
            Assert.False(BusinessAnimationPlanTemplate.Exist(template.TemplateId, ext));

            // The arguments are culture, subject, body, then template id.
            BusinessAnimationPlanTemplate.AddTranslation("en-US", "Come (en)", "Hi (en)", template.TemplateId);
            Assert.Equal("Come (en)", BusinessAnimationPlanTemplate.GetTranslatedSubject("en-US", template.TemplateId));
            Assert.Equal("Hi (en)", BusinessAnimationPlanTemplate.GetTranslatedBody("en-US", template.TemplateId));
            // The tree built for en-US carries the translated subject and body. Single requires
            // the signed-in member's tree to hold this template only.
            Assert.Equal(("Come (en)", "Hi (en)"), BusinessAnimationPlanTemplate.GetRootTemplateTree(false, "en-US").Select(t => (t.Subject, t.Body)).Single());

            Assert.True(BusinessAnimationPlanTemplate.Drop(template.TemplateId));
            Assert.Null(BusinessAnimationPlanTemplate.Get(template.TemplateId));
        }

        [Fact]
        public void PlannedMailIsPreparedForTheRecipientAndMarkedSent()
        {
            var member = TestData.SignedIn();
            var plan = BusinessAnimationPlan.Save(new EditorForPlannification { Label = new VMTextBox("Plan"), Description = new VMTextArea("") }, null);
            var action = NewAction(plan.PlannificationId, "digitalcdate");
            // The subject is translated into the member's own culture, and that translation
            // becomes the subject of the prepared mail.
            BusinessAction.AddSubjectTranslation(member.Culture, "Bonjour", action.ActionId);
            // The count is taken before PrepareEmail, so the later check is relative to whatever
            // was already waiting.
            var remaining = BusinessAnimationPlanLogMail.CountRemaining();

            BusinessAnimationPlanLogMail.PrepareEmail(action.ActionId, plan.PlannificationId, member.PMemberId, true);
            var mail = BusinessAnimationPlanLogMail.Get(action.ActionId);
            // The mail takes the translated subject and the action's body, and is addressed to the
            // member's e-mail in the member's project.
            Assert.Equal("Bonjour", mail.Subject);
            Assert.Equal("Body", mail.Body);
            Assert.Equal(member.Email, mail.UserMail);
            Assert.Equal(member.ProjectId, mail.ProjectId);
            Assert.Equal(remaining + 1, BusinessAnimationPlanLogMail.CountRemaining());
            Assert.Contains(BusinessAnimationPlanLogMail.GetMailsToSend(), x => x.LogMailId == mail.LogMailId);

            // The log id is passed as a string, and the call returns 1 for the one mail marked as
            // sent.
            Assert.Equal(1, BusinessAnimationPlanLogMail.SetStateAsSended(mail.LogMailId.ToString()));
            // Once marked sent, the mail drops out of the mails to send.
            Assert.DoesNotContain(BusinessAnimationPlanLogMail.GetMailsToSend(), x => x.LogMailId == mail.LogMailId);

            // A disabled member gets nothing.
            var disabled = TestData.Member(BusinessProject.Get(member.ProjectId));
            // The member is disabled by a direct update of the ProjectMember row.
            Services.Db.Execute("update ProjectMember set disabled = 1 where pm_id = @PMemberId", new { disabled.PMemberId });
            BusinessAnimationPlanLogMail.PrepareEmail(action.ActionId, plan.PlannificationId, disabled.PMemberId, true);
            // Get by action still returns the earlier mail's id. That is the check that nothing
            // newer was logged for the disabled member.
            Assert.Equal(mail.LogMailId, BusinessAnimationPlanLogMail.Get(action.ActionId).LogMailId);
        }
    }
}
