/*
 * Exercises homework responses and their corrections, badges, competencies, experience points and
 * custom reports through the business layer against a live database. Each test signs a member in,
 * saves through an editor model the way the back office posts it, and reads the result back
 * through getters, the Services layer or direct SQL. Badge and experience point awards come from
 * traces: Burst turns both features on, fires ten traces on five ideas and waits for them, so the
 * assertions that follow read the awarded state. The badge and point tests first set
 * Services.Common.Consumer through SignedInWithConsumer, because thumbnail paths and point totals
 * depend on it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Web;
using Entities;
using kernel;
using kernel.Enums;
using Models.Areas.BackOffice.EditorFor;
using Models.Areas.Presentation;
using Models.Areas.Shared;
using Services;
using Xunit;

namespace Business.Tests
{
    /// <summary>Homework and its corrections, badges, competencies, experience points, custom reports and the statistics dashboard.</summary>
    public class EvaluationsProgressTests
    {
        /// <summary>The signed-in member, with the consumer (the platform's tenant) the web front end keeps in the session.</summary>
        static EntityPMember SignedInWithConsumer()
        {
            var member = TestData.SignedIn();
            // Random.Next excludes its upper bound, so the id lies between 1000 and 999999; this
            // makes sharing a consumer with an earlier run unlikely.
            Services.Common.Consumer = new EntityConsumer { ConsumerId = new Random().Next(1000, 1000000) };
            return member;
        }

        /// <summary>Ten traces of the verb on five ideas (each twice) in a burst, as from concurrent requests (each trace is handled on its
        /// own task), with badges and experience points on; waits until they are handled.</summary>
        static void Burst(EntityPMember member, string verb)
        {
            // Turns both settings on for the member's project before any trace is sent.
            CommunityEmailTests.On(member.ProjectId, "BadgesEnabled", "ExperiencesEnabled");
            for (var i = 0; i < 10; i++)
                new TraceLogManager(verb, "idea", i % 5, null);
            // Polls at most 50 times at 100 ms, about five seconds, until ten TraceLog rows of
            // this verb exist; on timeout it goes on and the caller's assertions report it.
            for (var i = 0; i < 50 && Db.Scalar<int>("select count(*)::int from TraceLog where pm_id = @PMemberId and verb = @verb", new { member.PMemberId, verb }) < 10; i++)
                System.Threading.Thread.Sleep(100);
            // The row count only shows that the traces are logged; the extra second gives the
            // award handling of each trace time to finish.
            System.Threading.Thread.Sleep(1000);
        }

        [Fact]
        public void HomeworkIsHandedInWithItsAttachmentAndCorrected()
        {
            var member = TestData.SignedIn();
            var resourceId = ServicesIdea.Create(member.ProjectId, member.PMemberId, "homework").IdeaId;
            Directory.CreateDirectory(CfgVar.DOC_STORAGE_TEMPDIR);
            var fileName = TestData.Unique("answer") + ".txt";
            // The answer file is written to the temporary folder under the upload's name; the
            // stored document's content is checked against it below.
            File.WriteAllText(CfgVar.DOC_STORAGE_TEMPDIR + fileName, "my answer");
            var upload = new BusinessFineUpload { Filename = fileName, InputStream = new MemoryStream(new byte[9]) };

            // Create takes the response together with its uploads and reports success.
            Assert.True(BusinessSummaryHomeworkResponse.Create(new VMSummaryHomeworkResponse
            {
                ProjectMemberId = member.PMemberId, ResourceId = resourceId, ResponseText = new VMTextArea("see attached"), Status = "SUBMITTED", SubmitDateTime = DateTime.Now
            }, new List<BusinessFineUpload> { upload }));
            var response = BusinessSummaryHomeworkResponse.Get(member.PMemberId, resourceId);
            Assert.Equal("see attached", response.ResponseText);
            Assert.Equal("SUBMITTED", BusinessSummaryHomeworkResponse.Get(response.Id).Status);
            // The response object supplies @Id, so the query finds the documents of kind 6
            // attached to this response.
            var documentId = Db.Scalar<int>("select document_id from Document where kind = 6 and object_id = @Id", response);
            var document = new Document(documentId);
            Assert.Equal(fileName, document.OriginalFileName);
            Assert.Equal(9, document.FileSize);
            Assert.Equal(member.ProjectId, document.ProjectId);
            Assert.Equal("my answer", File.ReadAllText(document.StorageLocation + document.StorageFileName));

            // A name that leaves the temporary folder is not stored; an unknown response is not updated.
            BusinessSummaryHomeworkResponse.AddAttachment(new BusinessFineUpload { Filename = "../" + fileName, InputStream = new MemoryStream() }, response.Id, 1, member.PMemberId);
            // Still one document: the ../ name was refused.
            Assert.Equal(1, Db.Scalar<int>("select count(*)::int from Document where kind = 6 and object_id = @Id", response));
            response.Status = "CORRECTED";
            // Updating with null uploads changes only the response fields.
            Assert.True(BusinessSummaryHomeworkResponse.Update(response, null));
            Assert.Equal("CORRECTED", BusinessSummaryHomeworkResponse.Get(response.Id).Status);
            // Id 0 matches no response, so Update reports false.
            Assert.False(BusinessSummaryHomeworkResponse.Update(new SummaryHomeworkResponse { Id = 0, SubmitDateTime = DateTime.Now }, new List<BusinessFineUpload> { upload }));

            var correction = new SummaryHomeworkResponseCorrection { ResponseId = response.Id, CorrectorId = member.PMemberId, CorrectionText = "good", Score = 15, Status = "DONE" };
            Assert.True(BusinessSummaryHomeworkResponseCorrection.Create(correction));
            var stored = BusinessSummaryHomeworkResponseCorrection.GetByResponseId(response.Id).Single();
            Assert.Equal(15, BusinessSummaryHomeworkResponseCorrection.Get(stored.Id).Score);
            // The correction is also found by its corrector, here the member itself.
            Assert.Equal(stored.Id, BusinessSummaryHomeworkResponseCorrection.GetByCorrectorId(member.PMemberId).Single().Id);
            stored.Score = 17;
            Assert.True(BusinessSummaryHomeworkResponseCorrection.Update(stored));
            Assert.Equal(17, BusinessSummaryHomeworkResponseCorrection.Get(stored.Id).Score);
            // An id of 0 updates nothing and gives false.
            Assert.False(BusinessSummaryHomeworkResponseCorrection.Update(new SummaryHomeworkResponseCorrection { Id = 0 }));
        }

        [Fact]
        public void ABadgeIsSavedWithItsLevelsWonShownAndDeleted()
        {
            var member = SignedInWithConsumer();
            var extId = TestData.Unique("badge");
            // The label is padded, the tag is the non-numeric x and the illustration is a full
            // upload path; the reads below show trimming, a tag of 0 and the path cut down to its
            // file name. The test expects action 4 to be stored as verb viewed.
            var badge = BusinessBadge.Save(new EditorForBadge
            {
                Label = new VMTextBox(" Reader "), ExternalId = new VMTextBox(extId), Description = new VMTextArea("reads"),
                AssociateAction = new VMDropDownList("4"), AssociateObject = new VMDropDownList("idea"), TagId = new VMDropDownList("x"),
                Illustration = new VMStudioConnectorGeneric { Path = "/upload/tmp/reader.png" }
            }, null);
            var stored = BusinessBadge.Get(badge.BadgeId);
            Assert.Equal("Reader", stored.Label);
            Assert.Equal("viewed", stored.Verb);
            Assert.Equal("idea", stored.Object_Type);
            Assert.Equal(0, stored.TagId);
            Assert.Equal("reader.png", stored.Illustration);
            // A new badge gets three levels, in this order.
            Assert.Equal(new[] { "tBronze", "tSilver", "tGold" }, ServicesBadge.BadgeScaleGetList(badge.BadgeId).Select(s => s.Scale_Label));
            // Exist trims the external id. Id 0 stands for a new badge, so any match is a clash,
            // while passing the badge's own id leaves the badge itself out of the check.
            Assert.True(BusinessBadge.Exist(0, " " + extId));
            Assert.False(BusinessBadge.Exist(badge.BadgeId, extId));
            Assert.Contains(BusinessBadge.GetAll(""), b => b.BadgeId == badge.BadgeId);

            // Saved again: the levels are not doubled.
            BusinessBadge.Save(new EditorForBadge { Badge = badge, Label = new VMTextBox("Reader"), AssociateAction = new VMDropDownList("viewed"), AssociateObject = new VMDropDownList("4") }, null);
            Assert.Equal(3, ServicesBadge.BadgeScaleGetList(badge.BadgeId).Count);
            Assert.Equal(extId, BusinessBadge.Get(badge.BadgeId).ExtId);

            Assert.True(BusinessBadge.AddTranslation("en", "Bookworm", badge.BadgeId));
            BusinessBadge.AddDescriptionTranslation("en", "reads a lot", badge.BadgeId);
            Assert.Equal("Bookworm", BusinessBadge.GetTranslatedLabel(badge.BadgeId, "en"));
            Assert.Equal("reads a lot", BusinessBadge.GetTranslatedDescription(badge.BadgeId, "en"));
            // Get with a language returns the translated label.
            Assert.Equal("Bookworm", BusinessBadge.Get(badge.BadgeId, "en").Label);

            // Views of five ideas in a burst win the bronze level once, whose popup waits until it is viewed; views in another project don't count.
            for (var i = 0; i < 20; i++)
                ServicesTracelog.Send(member.MemberId, Services.Common.Consumer.ConsumerId, 1, "viewed", "idea", 100 + i, "", "");
            Burst(member, "viewed");
            // Exactly one badge is held after the burst.
            Assert.Single(ServicesPMember.GetBadges(member.MemberId));
            var won = BusinessBadge.CheckPopupToDisplay(member.PMemberId);
            Assert.Equal(badge.BadgeId, won.BadgeId);
            // The gauge reports 5 and /5 for the level won; its illustration is the T1_ thumbnail
            // in the current consumer's folder.
            var gauge = BusinessBadge.GetGaugeMeter(won, BusinessBadge.Get(badge.BadgeId));
            Assert.Equal("5", gauge.DataTotal);
            Assert.Equal("/5", gauge.DataAppend);
            Assert.Equal("#AE6842", gauge.DataColor);
            Assert.Contains("/thumbnails/consumer_" + Services.Common.Consumer.ConsumerId + "/T1_reader.png", gauge.Illustration);
            Assert.Equal(member.PMemberId, BusinessBadge.GetAllByProjectMember(member, "").Single().ProjectMemberId);
            // No project member gives no badges.
            Assert.Empty(BusinessBadge.GetAllByProjectMember(null, ""));
            // The won badge's id is read back from the NewBadge extended property; once it is
            // marked viewed, no popup is left.
            BusinessBadge.PopupViewed(int.Parse(ServicesPMember.GetExtProp("NewBadge", member.PMemberId)), member.PMemberId);
            Assert.Null(BusinessBadge.CheckPopupToDisplay(member.PMemberId));

            Assert.True(BusinessBadge.Delete(badge.BadgeId));
            Assert.Null(BusinessBadge.Get(badge.BadgeId));
            // Deleting a badge also removes its levels; a second delete reports false.
            Assert.Empty(ServicesBadge.BadgeScaleGetList(badge.BadgeId));
            Assert.False(BusinessBadge.Delete(badge.BadgeId));
        }

        [Fact]
        public void ACompetencyIsSavedTranslatedHeldAndDeletedOnlyWhenNobodyHoldsIt()
        {
            var member = TestData.SignedIn();
            var extId = TestData.Unique("comp");
            var competency = BusinessCompetencies.Save(new EditorForCompetency
            {
                Label = new VMTextBox(" Speaking "), Descriptif = new VMTextArea("oral"), ExternalId = new VMTextBox(extId), Type = new VMDropDownList("2")
            }, null);
            var stored = BusinessCompetencies.Get(competency.CompetenciesId);
            Assert.Equal("Speaking", stored.Label);
            Assert.Equal(2, stored.Type);
            Assert.False(stored.Disabled);
            // GetByExtId trims the id it is given.
            Assert.Equal(stored.CompetenciesId, BusinessCompetencies.GetByExtId(member.ProjectId, " " + extId + " ").CompetenciesId);
            Assert.True(BusinessCompetencies.Exist(0, extId));
            // Passing the competency's own id leaves it out of the clash check.
            Assert.False(BusinessCompetencies.Exist(stored.CompetenciesId, extId));

            competency.CompetenciesId = stored.CompetenciesId;
            // Type none can't be parsed, so the stored type stays 2; the omitted description is
            // stored as empty and the omitted ExternalId keeps its old value.
            BusinessCompetencies.Save(new EditorForCompetency { Competency = competency, Label = new VMTextBox("Talking"), Type = new VMDropDownList("none") }, null);
            stored = BusinessCompetencies.Get(competency.CompetenciesId);
            Assert.Equal("Talking", stored.Label);
            Assert.Equal("", stored.Descriptif);
            Assert.Equal(2, stored.Type);
            Assert.Equal(extId, stored.ExtId);

            BusinessCompetencies.AddTranslation("en", "Speech", stored.CompetenciesId);
            BusinessCompetencies.AddDescrTranslation("en", "oral skills", stored.CompetenciesId);
            Assert.Equal("Speech", BusinessCompetencies.GetTranslatedLabel(stored.CompetenciesId, "en"));
            Assert.Equal("oral skills", BusinessCompetencies.GetTranslatedDescription(stored.CompetenciesId, "en"));
            // GetAll with a language returns the translated label, without one the stored label.
            Assert.Equal("Speech", BusinessCompetencies.GetAll(member.ProjectId, "en").Single().Label);
            Assert.Equal("Talking", BusinessCompetencies.GetAll(member.ProjectId).Single().Label);

            var idea = ServicesIdea.Create(member.ProjectId, member.PMemberId, "speech course");
            ServicesIdea.AddCompetencies(stored.CompetenciesId, idea.IdeaId);
            Assert.Equal(idea.IdeaId, BusinessCompetencies.GetIdeas(stored.CompetenciesId).Single().IdeaId);

            // Held by a member: not deleted. An empty label creates nothing.
            ServicesPMCompetencies.AddCompetencies(stored.CompetenciesId, member.PMemberId, member.PMemberId);
            // Delete refuses and returns false while a member holds the competency; once it is
            // removed from the member, the delete succeeds.
            Assert.False(BusinessCompetencies.Delete(stored.CompetenciesId));
            ServicesPMCompetencies.RemoveCompetencies(stored.CompetenciesId, member.PMemberId);
            Assert.True(BusinessCompetencies.Delete(stored.CompetenciesId));
            Assert.Null(BusinessCompetencies.Get(stored.CompetenciesId));
            Assert.False(BusinessCompetencies.Delete(0));
            // The overload taking an id and a label also refuses a blank label.
            Assert.Null(BusinessCompetencies.Save(0, "  ", null, member.PMemberId));
            Assert.Null(BusinessCompetencies.Save(new EditorForCompetency { Label = new VMTextBox("") }, null));
        }

        [Fact]
        public void ExperiencePointsAreSavedWonAndTotalled()
        {
            var member = SignedInWithConsumer();
            var extId = TestData.Unique("xp");
            // Action and object are both posted as 4; the test expects them stored as viewed and
            // idea.
            var points = BusinessExperiencePoint.Save(new EditorForExperiencePoints
            {
                Label = new VMTextBox("Reading"), ExternalId = new VMTextBox(extId), Points = new VMTextBox("10"),
                AssociateAction = new VMDropDownList("4"), AssociateObject = new VMDropDownList("4")
            }, null);
            var stored = BusinessExperiencePoint.Get(points.ExperiencePointId);
            Assert.Equal("viewed", stored.Verb);
            Assert.Equal("idea", stored.ObjectType);
            Assert.Equal(10, stored.Points);
            // Exist trims the trailing space.
            Assert.True(BusinessExperiencePoint.Exist(0, extId + " "));
            Assert.False(BusinessExperiencePoint.Exist(stored.ExperiencePointId, extId));
            Assert.Contains(BusinessExperiencePoint.GetAll(""), x => x.ExperiencePointId == stored.ExperiencePointId);

            // An unknown action is kept as typed; unparsable points are 0.
            BusinessExperiencePoint.Save(new EditorForExperiencePoints { ExperiencePoints = stored, Label = new VMTextBox("Reading"), Points = new VMTextBox("ten"),
                AssociateAction = new VMDropDownList("skimmed"), AssociateObject = new VMDropDownList("idea") }, null);
            stored = BusinessExperiencePoint.Get(stored.ExperiencePointId);
            Assert.Equal("skimmed", stored.Verb);
            Assert.Equal(0, stored.Points);
            Assert.Equal(extId, stored.ExtId);
            // Points are set back to 10 directly through ServicesExperiencePoint, bypassing the
            // editor's parsing, so the burst below has points to award.
            stored.Points = 10;
            ServicesExperiencePoint.Update(stored);

            BusinessExperiencePoint.AddTranslation("en", "Skimming", stored.ExperiencePointId);
            BusinessExperiencePoint.AddDescriptionTranslation("en", "fast", stored.ExperiencePointId);
            Assert.Equal("Skimming", BusinessExperiencePoint.GetTranslatedLabel(stored.ExperiencePointId, "en"));
            Assert.Equal("fast", BusinessExperiencePoint.GetTranslatedDescription(stored.ExperiencePointId, "en"));

            Burst(member, "skimmed");
            // Five ideas at 10 points give 50: the second trace on each idea adds nothing, so five
            // awards are listed, not ten.
            Assert.Equal(50, BusinessExperiencePoint.GetTotalPoints(member.MemberId));
            Assert.Equal(5, BusinessExperiencePoint.GetAllByProjectMember(member.PMemberId).Count);
            Assert.Empty(BusinessExperiencePoint.GetAllByProjectMember(0));
            Services.Common.Consumer = null;
            // With no consumer the total is 0, so totals are read per consumer.
            Assert.Equal(0, BusinessExperiencePoint.GetTotalPoints(member.MemberId));

            Assert.True(BusinessExperiencePoint.Delete(stored.ExperiencePointId));
            Assert.Null(BusinessExperiencePoint.Get(stored.ExperiencePointId));
            Assert.False(BusinessExperiencePoint.Delete(stored.ExperiencePointId));
        }

        [Fact]
        public void ACustomReportIsSavedAndListedInTheLanguage()
        {
            var member = TestData.SignedIn();
            var extId = TestData.Unique("report");
            // The translations come with the posted form, line breaks turned into <br/> like the description.
            var form = new NameValueCollection { { "translations.item.en-US.title", "Presence" }, { "translations.item.en-US.content", "per month\nper member" } };
            var report = BusinessCustomReports.Save(new EditorForReport
            {
                Title = new VMTextBox("Attendance"), Description = new VMTextArea("per month\nper member"), ExternalId = new VMTextBox(extId), FileName = "attendance.sql"
            }, new ResourcesData.PostedForm(form), member.ProjectId);
            // The newline in the description is stored as <br/>.
            Assert.Equal("per month<br/>per member", BusinessCustomReports.Get(report.Id).Description);
            Assert.Equal(report.Id, BusinessCustomReports.GetByFileName("attendance.sql", member.ProjectId).Id);
            Assert.True(BusinessCustomReports.Exist(0, extId));
            Assert.False(BusinessCustomReports.Exist(report.Id, extId));

            Assert.Equal("Presence", BusinessCustomReports.GetTranslatedTitle(report.Id, "en-US"));
            Assert.Equal("per month<br/>per member", BusinessCustomReports.GetTranslatedDescr(report.Id, "en-US"));
            Assert.Equal("Presence", BusinessCustomReports.GetAll(member.ProjectId, "en-US").Single().Title);
            // There is no fr-FR translation, and the getter returns null instead of the base
            // title.
            Assert.Null(BusinessCustomReports.GetTranslatedTitle(report.Id, "fr-FR"));

            // Setting Report makes this an update; with a null form and no ExternalId posted,
            // ExtId is cleared while FileName is kept.
            var updated = BusinessCustomReports.Save(new EditorForReport { Report = report, Title = new VMTextBox("Attendance 2") }, null, member.ProjectId);
            Assert.Equal("Attendance 2", BusinessCustomReports.GetAll(member.ProjectId).Single().Title);
            Assert.Null(updated.ExtId);
            Assert.Equal("attendance.sql", updated.FileName);
            Assert.Throws<NullReferenceException>(() => BusinessCustomReports.Save(null, null, member.ProjectId));
        }
    }
}
