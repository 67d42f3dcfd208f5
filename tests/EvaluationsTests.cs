/*
 * Covers the evaluation services from authoring to answers: families and evaluations saved through
 * back-office editors, questions of each type with their choices, matrix rows and columns or
 * opinion scale, and how updates resync or rebuild those parts. Evaluations are then linked to a
 * session or to a course resource, immediately or after a delay, and access, subscriptions, stored
 * answers and recorded e-mails are checked against those links. The last test runs the mailing
 * batch twice against a portal project whose mail feature it enables and later restores, and
 * expects a single mail per trainee.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Business.Batch;
using Business.Batch.Tasks;
using Entities;
using kernel;
using kernel.Enums;
using Models.Areas.BackOffice.EditorFor;
using Models.Areas.Shared;
using Services;
using Xunit;

namespace Business.Tests
{
    /// <summary>Evaluations, their families and questions, their links to resources and sessions, and the answers to them.</summary>
    public class EvaluationsTests
    {
        /// <summary>
        /// Creates an evaluation with a unique title and external id; the family is the drop-down
        /// value, null for none, and a non-numeric value leaves the evaluation without a family.
        /// </summary>
        static EntityEvaluation NewEvaluation(string family = null) =>
            BusinessEvaluation.Save(new EditorForEvaluation
            {
                Title = new VMTextBox(TestData.Unique("eval ")),
                ExternalId = new VMTextBox(TestData.Unique("ev")),
                Description = new VMTextArea("about"),
                Family = new VMDropDownList(family)
            }, null);

        /// <summary>
        /// Fills every question field, so one editor serves all types; the type is posted as the
        /// enum's number in text, and a null question makes Save create one while an existing one
        /// makes it update.
        /// </summary>
        static EditorForQuestion QuestionEditor(int evaluationId, QuestionType type, EntityQuestion question) => new EditorForQuestion
        {
            Question = question,
            EvaluationId = evaluationId,
            Title = new VMTextBox("How was it?"),
            Description = new VMTextArea("tell us"),
            Order = new VMTextBox("2"),
            Type = new VMDropDownList(((int)type).ToString()),
            IsRequired = new VMCheckbox(true),
            FromValue = new VMTextBox("0"),
            LastValue = new VMTextBox("10"),
            LowScaleLabel = new VMTextBox("bad"),
            MediumScaleLabel = new VMTextBox("fair"),
            HeightScaleLabel = new VMTextBox("good"),
            IsMultipleSelection = new VMCheckbox(true),
            IsRandomize = new VMCheckbox(false)
        };

        /// <summary>
        /// Builds a posted question holding only titles, with no ids, so each choice, row and
        /// column is treated as new; null lists become empty ones.
        /// </summary>
        static EntityQuestion Posted(List<string> choices = null, List<string> rows = null, List<string> columns = null) => new EntityQuestion
        {
            MultipleChoice = new EntityMultipleChoice { Choices = (choices ?? new List<string>()).Select(t => new EntityMultipleChoiceItem { Title = t }).ToList() },
            Matrix = new EntityMatrix
            {
                Rows = (rows ?? new List<string>()).Select(t => new EntityMatrixRow { Title = t }).ToList(),
                Columns = (columns ?? new List<string>()).Select(t => new EntityMatrixColumn { Title = t }).ToList()
            }
        };

        [Fact]
        public void FamilyAndEvaluationAreSavedUpdatedAndDeleted()
        {
            TestData.SignedIn();
            var family = BusinessEvaluationFamily.Save(new EditorForEvaluationFamily
            {
                Title = new VMTextBox("Satisfaction"), ExternalId = new VMTextBox(TestData.Unique("fam")), Order = new VMTextBox("3"), Description = new VMTextArea("d")
            }, null);
            // The order is parsed from the text box, "3" becoming 3.
            Assert.Equal(3, BusinessEvaluationFamily.Get(family.Id).Order);

            var evaluation = NewEvaluation(family.Id.ToString());
            Assert.Equal(family.Id, evaluation.FamilyId);
            Assert.Equal("about", BusinessEvaluation.Get(evaluation.ExternalId).Description);
            Assert.Contains(BusinessEvaluation.GetAll(), e => e.Id == evaluation.Id);

            // Update: a non-numeric family clears the link; an unparsable order becomes 0.
            var updated = BusinessEvaluation.Save(new EditorForEvaluation
            {
                Evaluation = evaluation, Title = new VMTextBox("renamed"), ExternalId = new VMTextBox(evaluation.ExternalId), Family = new VMDropDownList("none")
            }, null);
            Assert.Equal("renamed", updated.Title);
            Assert.Null(updated.FamilyId);
            // The update editor sets no description, so the stored one is cleared rather than
            // kept.
            Assert.Null(updated.Description);
            var family2 = BusinessEvaluationFamily.Save(new EditorForEvaluationFamily
            {
                EvaluationFamily = new EntityEvaluationFamily { Id = family.Id }, Title = new VMTextBox("Sat."), ExternalId = new VMTextBox(family.ExternalId), Order = new VMTextBox("x")
            }, null);
            // Traced: the posted order "x" can't be parsed and is stored as 0.
            Assert.Equal(0, BusinessEvaluationFamily.Get(family.Id).Order);
            Assert.Equal("Sat.", family2.Title);

            // Exist: only another record holding the external id counts.
            Assert.False(BusinessEvaluation.Exist(evaluation.Id, evaluation.ExternalId));
            Assert.True(BusinessEvaluation.Exist(0, evaluation.ExternalId));
            Assert.False(BusinessEvaluation.Exist(0, TestData.Unique("none")));
            Assert.True(BusinessEvaluationFamily.Exist(0, family.ExternalId));
            Assert.False(BusinessEvaluationFamily.Exist(family.Id, family.ExternalId));

            // A family's delete keeps its evaluations; unknown ids are not deleted.
            var linked = NewEvaluation(family.Id.ToString());
            // Deleting the family nulls FamilyId on its evaluations instead of removing them; the
            // second delete of each id returns false.
            Assert.True(BusinessEvaluationFamily.Delete(family.Id));
            Assert.Null(BusinessEvaluationFamily.Get(family.Id));
            Assert.Null(BusinessEvaluation.Get(linked.Id).FamilyId);
            Assert.True(BusinessEvaluation.Delete(evaluation.Id));
            Assert.Null(BusinessEvaluation.Get(evaluation.Id));
            Assert.False(BusinessEvaluation.Delete(evaluation.Id));
            Assert.False(BusinessEvaluationFamily.Delete(family.Id));
            // Unlike the composition save, which returns null, a null evaluation editor throws
            // NullReferenceException.
            Assert.Throws<NullReferenceException>(() => BusinessEvaluation.Save(null, null));
        }

        [Fact]
        public void QuestionsOfEachTypeAreCreatedWithTheirParts()
        {
            TestData.SignedIn();
            var evaluation = NewEvaluation();

            // With no question given, Save creates one and returns it, and it is the only question
            // of the new evaluation.
            var scale = BusinessQuestion.Save(QuestionEditor(evaluation.Id, QuestionType.OpinionScale, null), null);
            var stored = BusinessQuestion.GetByEvaluationId(evaluation.Id).Single();
            Assert.Equal(stored.Id, scale.Id);
            Assert.Equal(QuestionType.OpinionScale, stored.Type);
            Assert.Equal(2, stored.Order);
            Assert.True(stored.IsRequired);
            // The opinion scale is stored as a part of the question with the posted bounds 0 to 10
            // and its three labels.
            var opinion = BusinessQuestion.Get(stored.Id).OpinionScale;
            Assert.Equal(10, opinion.LastValue);
            Assert.Equal("good", BusinessQuestion.GetEntityOpinionScale(stored.Id).HeightScaleLabel);

            var choiceEditor = QuestionEditor(evaluation.Id, QuestionType.MultipleChoice, Posted(choices: new List<string> { "A", "B", "C" }));
            BusinessQuestion.Save(choiceEditor, null);
            var choice = BusinessQuestion.GetByEvaluationId(evaluation.Id).Single(q => q.Type == QuestionType.MultipleChoice);
            var multiple = BusinessQuestion.GetMultipleChoice(choice.Id);
            Assert.True(multiple.IsMultipleSelection);
            // Choices are numbered from 1 in the order they were posted.
            Assert.Equal(new[] { "A:1", "B:2", "C:3" }, multiple.Choices.Select(c => c.Title + ":" + c.Order));

            var matrixEditor = QuestionEditor(evaluation.Id, QuestionType.Matrix, Posted(rows: new List<string> { "r1", "r2" }, columns: new List<string> { "c1" }));
            // The matrix editor asks for single selection, yet the stored matrix has multiple
            // selection on.
            matrixEditor.IsMultipleSelection = new VMCheckbox(false);
            BusinessQuestion.Save(matrixEditor, null);
            var matrixQuestion = BusinessQuestion.GetByEvaluationId(evaluation.Id).Single(q => q.Type == QuestionType.Matrix);
            var matrix = BusinessQuestion.GetMatrix(matrixQuestion.Id);
            Assert.True(matrix.IsMultipleSelection);    // matrices are always stored with multiple selection
            Assert.Equal(new[] { "r1", "r2" }, matrix.Rows.Select(r => r.Title));
            Assert.Equal(new[] { "c1" }, BusinessQuestion.GetMatrixColumn(matrixQuestion.Id).Select(c => c.Title));

            // Deleting the question removes its matrix and rows; deleting it again returns false.
            Assert.True(BusinessQuestion.Delete(matrixQuestion.Id));
            Assert.Null(BusinessQuestion.GetMatrix(matrixQuestion.Id));
            Assert.Empty(BusinessQuestion.GetMatrixRow(matrixQuestion.Id));
            Assert.False(BusinessQuestion.Delete(matrixQuestion.Id));
        }

        [Fact]
        public void QuestionUpdateSyncsItsPartsAndRebuildsThemOnATypeChange()
        {
            TestData.SignedIn();
            var evaluation = NewEvaluation();
            // One matrix question with rows A, B, C and one column is the starting point for every
            // later update.
            BusinessQuestion.Save(QuestionEditor(evaluation.Id, QuestionType.Matrix, Posted(rows: new List<string> { "A", "B", "C" }, columns: new List<string> { "x" })), null);
            var question = BusinessQuestion.Get(BusinessQuestion.GetByEvaluationId(evaluation.Id).Single().Id);

            // Posted [C, A] plus a new row: C and A are reordered, B is deleted, D is added.
            var rows = question.Matrix.Rows;
            question.Matrix.Rows = new List<EntityMatrixRow> { rows[2], rows[0], new EntityMatrixRow { Title = "D" } };
            var editor = QuestionEditor(evaluation.Id, QuestionType.Matrix, question);
            // With Order null the stored order of 2 is kept; the returned entity is the very
            // instance passed in.
            editor.Order = null;
            editor.Title = new VMTextBox("new title");
            Assert.Same(question, BusinessQuestion.Save(editor, null));
            // Traced: the posted rows are C, A and a new D; they take orders 1, 2, 3 in posted
            // order, and B, no longer posted, is deleted.
            Assert.Equal(new[] { "C:1", "A:2", "D:3" }, BusinessQuestion.GetMatrixRow(question.Id).Select(r => r.Title + ":" + r.Order));
            var saved = BusinessQuestion.Get(question.Id);
            Assert.Equal("new title", saved.Title);
            Assert.Equal(2, saved.Order);   // no posted order: kept

            // Same rule for choices.
            var choiceEditor = QuestionEditor(evaluation.Id, QuestionType.MultipleChoice, saved);
            // Changing the type from matrix to multiple choice deletes the matrix with its rows
            // and columns and builds the choices from the posted list.
            choiceEditor.Question.MultipleChoice = new EntityMultipleChoice { Choices = new List<EntityMultipleChoiceItem> { new EntityMultipleChoiceItem { Title = "yes" }, new EntityMultipleChoiceItem { Title = "no" } } };
            BusinessQuestion.Save(choiceEditor, null);
            Assert.Null(BusinessQuestion.GetMatrix(question.Id));
            Assert.Empty(BusinessQuestion.GetMatrixColumn(question.Id));
            var choices = BusinessQuestion.GetMultipleChoices(question.Id);
            Assert.Equal(new[] { "yes:1", "no:2" }, choices.Select(c => c.Title + ":" + c.Order));

            var again = BusinessQuestion.Get(question.Id);
            // Posting only the existing "no" choice deletes "yes" and renumbers "no" to 1; the
            // randomize flag is updated on the same save.
            again.MultipleChoice.Choices = new List<EntityMultipleChoiceItem> { choices[1] };
            var update = QuestionEditor(evaluation.Id, QuestionType.MultipleChoice, again);
            update.IsRandomize = new VMCheckbox(true);
            BusinessQuestion.Save(update, null);
            var multiple = BusinessQuestion.GetMultipleChoice(question.Id);
            Assert.True(multiple.IsRandomize);
            Assert.Equal(new[] { "no:1" }, multiple.Choices.Select(c => c.Title + ":" + c.Order));

            // Opinion scale update replaces every field.
            var toScale = QuestionEditor(evaluation.Id, QuestionType.OpinionScale, BusinessQuestion.Get(question.Id));
            // Switching to opinion scale removes the multiple choice part.
            BusinessQuestion.Save(toScale, null);
            Assert.Null(BusinessQuestion.GetMultipleChoice(question.Id));
            var scaleEditor = QuestionEditor(evaluation.Id, QuestionType.OpinionScale, BusinessQuestion.Get(question.Id));
            scaleEditor.LastValue = new VMTextBox("5");
            // Each update rewrites the scale fields from the editor, so the new last value 5 is
            // stored.
            BusinessQuestion.Save(scaleEditor, null);
            Assert.Equal(5, BusinessQuestion.GetEntityOpinionScale(question.Id).LastValue);
            scaleEditor.LastValue = new VMTextBox("five");
            // A non-numeric scale value throws FormatException, unlike the family order, which
            // falls back to 0.
            Assert.Throws<FormatException>(() => BusinessQuestion.Save(scaleEditor, null));
        }

        [Fact]
        public void EvaluationsAreLinkedToASessionImmediatelyAndDelayed()
        {
            var member = TestData.SignedIn();
            var first = NewEvaluation();
            var second = NewEvaluation();
            // The session id is kept as a string because Save takes every id as text.
            var sessionId = ServicesEvent.Create(member.ProjectId, member.PMemberId, "class", "", false, "", 0, 0).ToString();

            // Arguments traced from the checks below: the first evaluation id is the immediate
            // link, the second the delayed one, the third the resource id, left null here, then
            // the delay in days and the session id.
            Assert.True(BusinessEvaluationInResource.Save(first.Id.ToString(), second.Id.ToString(), null, "7", sessionId));
            var links = BusinessEvaluationInResource.GetByISessionId(int.Parse(sessionId));
            Assert.Equal(2, links.Count);
            // The immediate link has no delay, which is how the two links are told apart.
            Assert.Equal(first.Id, links.Single(l => l.DelayDay == null).EvaluationId);
            Assert.Equal(7, links.Single(l => l.DelayDay != null).DelayDay);

            // A second save repoints the existing links; a delay of 0 skips the delayed one; nothing to save is a success.
            Assert.True(BusinessEvaluationInResource.Save(second.Id.ToString(), first.Id.ToString(), null, "3", sessionId));
            links = BusinessEvaluationInResource.GetByISessionId(int.Parse(sessionId));
            Assert.Equal(2, links.Count);
            Assert.Equal(second.Id, links.Single(l => l.DelayDay == null).EvaluationId);
            // The delayed link is reread by its id to show it was updated in place to 3 days.
            Assert.Equal(3, BusinessEvaluationInResource.Get(links.Single(l => l.DelayDay != null).Id).DelayDay);
            Assert.True(BusinessEvaluationInResource.Save(first.Id.ToString(), second.Id.ToString(), null, "0", sessionId));
            Assert.Equal(3, BusinessEvaluationInResource.GetByISessionId(int.Parse(sessionId)).Single(l => l.DelayDay != null).DelayDay);
            // A non-numeric evaluation id and no delayed one leave nothing to save, which still
            // returns true and leaves the earlier links in place.
            Assert.True(BusinessEvaluationInResource.Save("x", null, null, null, sessionId));
            Assert.Contains(BusinessEvaluationInResource.GetAll(), l => l.Id == links[0].Id);

            // Accepted registrations subscribe; answers open once the session has ended.
            var other = TestData.Member(BusinessProject.Get(member.ProjectId));
            ServicesEvent.ManageRegistration(member.PMemberId, "ACCEPTED", int.Parse(sessionId), member.PMemberId);
            ServicesEvent.ManageRegistration(other.PMemberId, "PENDING", int.Parse(sessionId), member.PMemberId);
            // Only the ACCEPTED registration subscribes; the pending member is left out.
            Assert.Equal(new[] { member.PMemberId }, BusinessEvaluationInResource.GetSubscriptions(links[0]));
            // While the session is running, the member has no access yet.
            Db.Execute("update Message set start_date = now(), end_date = now() + interval '1 day' where message_id = @id", new { id = int.Parse(sessionId) });
            Assert.False(BusinessEvaluationInResource.MemberHasAccess(links[0].Id, member.PMemberId));
            // Once the session has ended the accepted member gains access, the pending one does
            // not.
            Db.Execute("update Message set start_date = now() - interval '2 days', end_date = now() - interval '1 day' where message_id = @id", new { id = int.Parse(sessionId) });
            Assert.True(BusinessEvaluationInResource.MemberHasAccess(links[0].Id, member.PMemberId));
            Assert.False(BusinessEvaluationInResource.MemberHasAccess(links[0].Id, other.PMemberId));

            // Neither a resource nor a session: the evaluation id can't be placed.
            Assert.Throws<ArgumentNullException>(() => BusinessEvaluationInResource.Save(first.Id.ToString(), null));
        }

        [Fact]
        public void AMemberAnswersAnEvaluationAndTheAnswerIsDeletedWithItsParts()
        {
            var member = TestData.SignedIn();
            var evaluation = NewEvaluation();
            // The link is made on a random session id, and the event lookup below finds the
            // response through that id alone.
            var sessionId = new Random().Next(1000000, int.MaxValue);
            BusinessEvaluationInResource.Save(evaluation.Id.ToString(), null, null, null, sessionId.ToString());
            var link = BusinessEvaluationInResource.GetByISessionId(sessionId).Single();

            // The response holds the link, the member, the date and the duration in seconds, 95
            // here.
            var responseId = BusinessEvaluationProjectMemberResponse.Create(link.Id, member.PMemberId, DateTime.Now, 95);
            // A question answer with text and a selected scale value of 8; the overload without
            // them leaves TextAnswer null.
            var textAnswer = BusinessEvaluationQuestionResponse.Create(responseId, 11, "fine", 8);
            var choiceAnswer = BusinessEvaluationQuestionResponse.Create(responseId, 12);
            var matrixAnswer = BusinessEvaluationQuestionResponse.Create(responseId, 13);
            // Two choices are selected on the same answer, so the lookup by response counts 2, and
            // an unselected choice id, 103, gives null.
            BusinessEvaluationMultipleChoiceResponse.Create(choiceAnswer, 101);
            BusinessEvaluationMultipleChoiceResponse.Create(choiceAnswer, 102);
            BusinessEvaluationMatrixResponse.Create(matrixAnswer, 201, 301);
            BusinessEvaluationMatrixResponse.Create(matrixAnswer, 202, 301);

            Assert.Equal(95, BusinessEvaluationProjectMemberResponse.Get(responseId).DurationInSecond);
            Assert.Equal(95, BusinessEvaluationProjectMemberResponse.GetByEvaluationInResourceIdAndProjectMemberId(link.Id, member.PMemberId).Single().DurationInSecond);
            Assert.Equal(member.PMemberId, BusinessEvaluationProjectMemberResponse.GetByEventId(sessionId).Single().ProjectMemberId);
            // The link belongs to a session, not to a resource, so the lookup by resource id finds
            // nothing.
            Assert.Empty(BusinessEvaluationProjectMemberResponse.GetByIdeaId(sessionId));
            var text = BusinessEvaluationQuestionResponse.GetByResponseIdAndQuestionId(responseId, 11);
            Assert.Equal("fine", text.TextAnswer);
            Assert.Equal(8, text.SelectedScal);
            Assert.Null(BusinessEvaluationQuestionResponse.GetByResponseIdAndQuestionId(responseId, 12).TextAnswer);
            Assert.Equal(2, BusinessEvaluationMultipleChoiceResponse.GetByResponseId(choiceAnswer).Count);
            Assert.NotNull(BusinessEvaluationMultipleChoiceResponse.GetByResponseIdAndChoiceId(choiceAnswer, 102));
            Assert.Null(BusinessEvaluationMultipleChoiceResponse.GetByResponseIdAndChoiceId(choiceAnswer, 103));
            // Create takes the column before the row.
            Assert.Equal(2, BusinessEvaluationMatrixResponse.GetByResponseIdAndRowId(matrixAnswer, 301).Count);
            // Both cells share row 301 and differ by column, 201 and 202.
            Assert.Equal(202, BusinessEvaluationMatrixResponse.GetByResponseIdAndColumnId(matrixAnswer, 202).Single().MatrixColumnId);
            Assert.Equal(2, BusinessEvaluationMatrixResponse.GetByResponseId(matrixAnswer).Count);

            // DeleteCascade removes the response with its question answers and their choice and
            // matrix rows; a second call finds nothing and returns false.
            Assert.True(BusinessEvaluationProjectMemberResponse.DeleteCascade(responseId));
            Assert.Null(BusinessEvaluationProjectMemberResponse.Get(responseId));
            Assert.Null(BusinessEvaluationQuestionResponse.GetByResponseIdAndQuestionId(responseId, 11));
            Assert.Empty(BusinessEvaluationMatrixResponse.GetByResponseId(matrixAnswer));
            Assert.Empty(BusinessEvaluationMultipleChoiceResponse.GetByResponseId(choiceAnswer));
            Assert.False(BusinessEvaluationProjectMemberResponse.DeleteCascade(responseId));
        }

        [Fact]
        public void EvaluationEmailsAreRecordedOncePerMemberAndLink()
        {
            var member = TestData.SignedIn();
            var other = TestData.Member(BusinessProject.Get(member.ProjectId));
            var evaluation = NewEvaluation();
            var sessionId = new Random().Next(1000000, int.MaxValue);
            BusinessEvaluationInResource.Save(evaluation.Id.ToString(), null, null, null, sessionId.ToString());
            var link = BusinessEvaluationInResource.GetByISessionId(sessionId).Single();

            // Saving the same member and link twice returns 1 both times and keeps one record, so
            // with the other member the link has 2.
            Assert.Equal(1, BusinessEvaluationEmails.Save(new EntityEvaluationEmails { EvaluationInResourceId = link.Id, ProjectMemberId = member.PMemberId }));
            Assert.Equal(1, BusinessEvaluationEmails.Save(new EntityEvaluationEmails { EvaluationInResourceId = link.Id, ProjectMemberId = member.PMemberId }));
            BusinessEvaluationEmails.Save(new EntityEvaluationEmails { EvaluationInResourceId = link.Id, ProjectMemberId = other.PMemberId });

            Assert.Equal(2, BusinessEvaluationEmails.EvaluationGetEmailByEvaluationInResourceId(link.Id).Count);
            Assert.Single(BusinessEvaluationEmails.EvaluationGetEmailsByProjectMemberId(member.PMemberId));
            Assert.NotNull(BusinessEvaluationEmails.EvaluationGetEmailByEvaluationInResourceIdAndProjectMemberId(link.Id, other.PMemberId));
            // Member id 0 matches no record and returns null.
            Assert.Null(BusinessEvaluationEmails.EvaluationGetEmailByEvaluationInResourceIdAndProjectMemberId(link.Id, 0));
        }

        [Fact]
        public void UnderTheEvaluationModalityAResourceHoldsOneLinkPerEvaluationAndOpensToItsTrainees()
        {
            var member = TestData.SignedIn();
            var other = TestData.Member(BusinessProject.Get(member.ProjectId));
            var idea = ServicesIdea.Create(member.ProjectId, member.PMemberId, "course").IdeaId.ToString();
            // A tag of type Evaluation sets the course's modality; under it each evaluation saved
            // on the course gets a link of its own.
            var modality = ServicesTag.Get(ServicesTag.Create(TestData.Unique("modality "), true, member.ProjectId).Value);
            modality.Type = SystemTagType.Evaluation;
            ServicesTag.Save(modality);
            ServicesIdea.AddTag(modality.TagId, int.Parse(idea), false);
            var first = NewEvaluation();
            var second = NewEvaluation();

            // Three arguments link the evaluation immediately to the resource whose id is the
            // third.
            Assert.True(BusinessEvaluationInResource.Save(first.Id.ToString(), null, idea));
            Assert.True(BusinessEvaluationInResource.Save(second.Id.ToString(), null, idea));
            var links = BusinessEvaluationInResource.GetByIdeaId(int.Parse(idea));
            // Links come back in the order they were created.
            Assert.Equal(new[] { first.Id, second.Id }, links.Select(l => l.EvaluationId));
            // An evaluation already linked keeps its own link; the other evaluation's link stays.
            Assert.True(BusinessEvaluationInResource.Save(second.Id.ToString(), null, idea));
            Assert.Equal(new[] { first.Id, second.Id }, BusinessEvaluationInResource.GetByIdeaId(int.Parse(idea)).Select(l => l.EvaluationId));

            // Trainees are the members whose assignment is not Incomplete.
            Services.IdeaAsgn.CreateOrUpdateStatus(member.PMemberId, int.Parse(idea), "C");
            Services.IdeaAsgn.CreateOrUpdateStatus(other.PMemberId, int.Parse(idea), "I");
            Assert.Equal(new[] { member.PMemberId }, BusinessEvaluationInResource.GetSubscriptions(links[0]));
            Assert.True(BusinessEvaluationInResource.MemberHasAccess(links[0].Id, member.PMemberId));
            Assert.False(BusinessEvaluationInResource.MemberHasAccess(links[0].Id, other.PMemberId));

            BusinessEvaluationProjectMemberResponse.Create(links[1].Id, member.PMemberId, DateTime.Now, 30);
            // The response is found through the course id because its link belongs to the course.
            Assert.Equal(30, BusinessEvaluationProjectMemberResponse.GetByIdeaId(int.Parse(idea)).Single().DurationInSecond);

            // Another modality: the single immediate link is repointed.
            var plain = ServicesIdea.Create(member.ProjectId, member.PMemberId, "plain").IdeaId;
            // The tag created here keeps its default type, so the course falls under another
            // modality.
            ServicesIdea.AddTag(ServicesTag.Create(TestData.Unique("modality "), true, member.ProjectId).Value, plain, false);
            BusinessEvaluationInResource.Save(first.Id.ToString(), null, plain.ToString());
            BusinessEvaluationInResource.Save(second.Id.ToString(), null, plain.ToString());
            // Only one immediate link exists on this course; the second save repoints it to the
            // second evaluation.
            Assert.Equal(second.Id, BusinessEvaluationInResource.GetByIdeaId(plain).Single().EvaluationId);
        }

        [Fact]
        public void TheBatchMailsEachTraineeOnceWhenTheEvaluationOpens()
        {
            // The mail is the (first) portal project's MEMBER_EVALUATION_EMAIL, with mails enabled there for the test.
            RequestContext.Open();
            // A portal project is created only when none exists, then the first one is used.
            if (!BusinessProject.GetAll().Any(x => x.Kind == ProjectKind.Portal))
                TestData.Project(ProjectKind.Portal);
            var portal = BusinessProject.GetAll().First(x => x.Kind == ProjectKind.Portal).ProjectId;
            // The template is created only if the portal has none in the default culture.
            if (ServicesEmail.Get(portal, "MEMBER_EVALUATION_EMAIL", CfgVar.DEFAULT_CULTURE) == null)
                ServicesEmail.Create(portal, "evaluation", "Your opinion", "Please answer the evaluation [%2]", "MEMBER_EVALUATION_EMAIL", "");
            // The current flag is saved, null when no row exists, so the finally block can put it
            // back.
            var enabled = Db.First<bool?>("select enabled from FEATURE where projectid = @portal and code = 'EmailsEnabled'", new { portal });
            // The row is inserted only when missing, then set to enabled in a separate update so
            // both cases end the same.
            Db.Execute("insert into FEATURE (projectid, code, label, enabled) select @portal, 'EmailsEnabled', 'EmailsEnabled', true " +
                "where not exists (select 1 from FEATURE where projectid = @portal and code = 'EmailsEnabled')", new { portal });
            Db.Execute("update FEATURE set enabled = true where projectid = @portal and code = 'EmailsEnabled'", new { portal });
            // The cached feature list for the portal is dropped after each change so the new flag
            // is read.
            mltctrl.CacheManager<string>.Remove("CachedFeatures_" + portal);
            try
            {
                MailsOnce();
            }
            finally
            {
                // A row that was missing before the test is left disabled.
                Db.Execute("update FEATURE set enabled = @on where projectid = @portal and code = 'EmailsEnabled'", new { on = enabled ?? false, portal });
                mltctrl.CacheManager<string>.Remove("CachedFeatures_" + portal);
            }
        }

        /// <summary>
        /// Sets up an ended session with an accepted member and two links to one evaluation, then
        /// runs the batch twice and checks the mail count stays at one.
        /// </summary>
        static void MailsOnce()
        {
            var member = TestData.SignedIn();
            var sessionId = ServicesEvent.Create(member.ProjectId, member.PMemberId, "class", "", false, "", 0, 0);
            // The session ended a day ago, which opens the immediate evaluation but not the one
            // delayed 30 days.
            Db.Execute("update Message set start_date = now() - interval '2 days', end_date = now() - interval '1 day' where message_id = @sessionId", new { sessionId });
            ServicesEvent.ManageRegistration(member.PMemberId, "ACCEPTED", sessionId, member.PMemberId);
            var evaluation = NewEvaluation();
            BusinessEvaluationInResource.Save(evaluation.Id.ToString(), evaluation.Id.ToString(), null, "30", sessionId.ToString());
            // Two links result: one immediate and one delayed by 30 days.
            var links = BusinessEvaluationInResource.GetByISessionId(sessionId);

            // Counts the files in the SMTP pickup directory that mention the member's address,
            // which covers each mail sent to him.
            int Mails() => Directory.GetFiles(CfgVar.Smtp.SpecifiedPickupDirectory.PickupDirectoryLocation).Count(f => File.ReadAllText(f).Contains(member.Email));
            for (var run = 0; run < 2; run++)
            {
                // The HTTP context is cleared so the batch runs without the test's request, then a
                // request context is opened again for the checks.
                System.Web.HttpContext.Current = null;
                // Runs only the task that sends prepared and evaluation mails, with the argument
                // list passed to the batch.
                Batch.Batch.Init<object>("Batch", new List<string> { "/i:1" },
                    new List<object> { Batch.Batch.AddTask("TaskSendPreparedAndEvaluationEmail", TaskSendPreparedAndEvaluationEmail.Execute, 1) });
                RequestContext.Open();
                // Once: the immediate evaluation; the delayed one waits 30 days after the session.
                Assert.Equal(1, Mails());
                // The mail carries the link to the immediate evaluation's page; the count staying
                // at 1 on the second run shows a recorded e-mail stops a resend.
                Assert.Contains(CfgVar.DOMAIN + "presentation/evaluation/index?id=" + links.Single(l => l.DelayDay == null).Id + "]", CommunityEmailTests.Mail(member.Email, 0));
                Assert.NotNull(BusinessEvaluationEmails.EvaluationGetEmailByEvaluationInResourceIdAndProjectMemberId(links.Single(l => l.DelayDay == null).Id, member.PMemberId));
                // No record exists for the delayed link, as it is not open yet.
                Assert.Null(BusinessEvaluationEmails.EvaluationGetEmailByEvaluationInResourceIdAndProjectMemberId(links.Single(l => l.DelayDay != null).Id, member.PMemberId));
            }
        }
    }
}
