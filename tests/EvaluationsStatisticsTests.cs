/*
 * Integration tests for the statistics dashboard and for the top themes offered by the search. The
 * first test builds one idea tagged with a theme and a modality, then records two views, one
 * completion and one logged sign-in. It checks the counts, podiums and charts that
 * BusinessStatistics builds from that data, and how the organisation and list filters narrow them.
 * The second test sets the back-office visibility role in the session and checks that the
 * active-user count shrinks to the members that role is in charge of.
 */
using System;
using System.Linq;
using System.Web;
using Entities;
using kernel.Enums;
using Services;
using Xunit;

namespace Business.Tests
{
    /// <summary>The statistics dashboard of the back office (the Panorama* procedures) and the top themes of the search.</summary>
    public class EvaluationsStatisticsTests
    {
        /// <summary>
        /// The create call takes no tag type, so the tag is reloaded by its new id, given the type
        /// and saved again. The label is made distinct through TestData.Unique, so tags from other
        /// tests never share it.
        /// </summary>
        static EntityTag Tag(int projectId, SystemTagType type)
        {
            var tag = ServicesTag.Get(ServicesTag.Create(TestData.Unique("tag "), true, projectId).Value);
            tag.Type = type;
            ServicesTag.Save(tag);
            return tag;
        }

        [Fact]
        public void TheDashboardCountsConnectionsViewsAndTrainingOfTheProject()
        {
            var member = TestData.SignedIn();
            var other = TestData.Member(BusinessProject.Get(member.ProjectId));
            // The front end keeps a consumer in the session: the sign-in is then logged as a connection.
            Services.Common.Consumer = new EntityConsumer { ConsumerId = 1 };
            // InitializeSessions reports success as the string "true" and failure as a message, so
            // the result is compared as text.
            Assert.Equal("true", BusinessProject.InitializeSessions(member));
            var idea = ServicesIdea.Create(member.ProjectId, member.PMemberId, "Excel basics");
            // The theme uses the raw type value 1 and the modality uses Document, which is how the
            // dashboard sorts them into Top5Themes and TopFiveModality.
            var theme = Tag(member.ProjectId, (SystemTagType)1);
            var modality = Tag(member.ProjectId, SystemTagType.Document);
            ServicesIdea.AddCategory(theme.TagId, false, idea.IdeaId);
            ServicesIdea.AddTag(modality.TagId, idea.IdeaId, false);
            // Two views by two different members give the podium CountLaunched of 2 and the last
            // point of "2" on the view charts.
            ServicesIdea.IncrementViewCount(member.PMemberId, idea.IdeaId);
            ServicesIdea.IncrementViewCount(other.PMemberId, idea.IdeaId);
            // This one completion is what sets both TotalTrainingConsumption and
            // CountResourceDoneLastMonth to 1.
            Services.IdeaAsgn.CreateOrUpdateStatus(member.PMemberId, idea.IdeaId, "C");

            // The first filter is an organisation id and the second is a list id, both passed as
            // strings. Passing null for both covers the whole project.
            var vm = BusinessStatistics.LoadViewModel(null, null);
            // Both members count as active users, but only the member's sign-in was logged as a
            // connection.
            Assert.Equal(2, vm.CountActiveUser);
            Assert.Equal(1, vm.CountTodayConn);
            Assert.Equal(1, vm.CountConnectedUsers);
            Assert.Equal(1, vm.CountAvailableResource);
            var podium = vm.Top3Resources.Single();
            Assert.Equal("Excel basics", podium.ResourceTitle);
            Assert.Equal(modality.Label, podium.ModalityTitle);
            Assert.Equal(2, podium.CountLaunched);
            Assert.Equal(new[] { theme.Label }, vm.Top5Themes.Labels);
            // There is a single theme, so its only data point is the string "100".
            Assert.Equal(new[] { "100" }, vm.Top5Themes.Graphics.Single().Datas);
            Assert.Equal(new[] { modality.Label }, vm.TopFiveModality.Labels);
            Assert.Equal(1, vm.TrainingConsumption.TotalTrainingConsumption);
            Assert.Equal(1, vm.TrainingConsumption.CountResourceDoneLastMonth);
            Assert.Equal(12, vm.ConnexionsByMonth.Labels.Count);
            // The last point of the weekly series is today, and its labels are short dates that
            // end with today's date.
            Assert.Equal("1", vm.ConnexionsThisWeek.Graphics[0].Datas.Last());
            Assert.Equal("2", vm.ViewThisWeek.Graphics.Single().Datas.Last());
            Assert.Equal(DateTime.Today.ToShortDateString(), vm.ViewThisWeek.Labels.Last());
            Assert.Equal("2", vm.ViewByMonth.Graphics.Single().Datas.Last());

            // Filters: members of a list (the other member only), members of an organisation nobody belongs to.
            var list = ServicesList.Create(member.ProjectId, member.PMemberId, TestData.Unique("list "), "", false, null, false).ListId;
            ServicesList.AddPMember(other.PMemberId, list);
            // The list holds only the other member, who never signed in, so it yields one active
            // user and no connections today.
            Assert.Equal(1, BusinessStatistics.GetNumberActiveUsers(null, list.ToString()));
            Assert.Equal(0, BusinessStatistics.GetNumberConnexionsToday(null, list.ToString()));
            // No organisation uses int.MaxValue as its id, so every count and label list filtered
            // by it comes back empty.
            Assert.Equal(0, BusinessStatistics.GetNumberActiveUsers("2147483647", null));
            Assert.Equal(0, BusinessStatistics.GetNumberAvailableResources("2147483647", null));
            Assert.Empty(BusinessStatistics.GetTopFiveThemes("2147483647", null).Labels);

            // Top users: the caller's SQL template for the year or the month, members loaded in full.
            var template = "select v.pm_id as pmemberid, count(*) from IdeaView v join ProjectMember pm on pm.pm_id = v.pm_id where pm.project_id = " +
                member.ProjectId + " and v.cdate >= date_trunc('@UNIT', now()) group by v.pm_id order by v.pm_id";
            // The method fills @UNIT for the period. Both views are from today, so the year and
            // month queries each return both members, ordered by the template's order by on pm_id.
            var year = BusinessStatistics.TopThreeCurrentYearUsers(template);
            Assert.Equal(new[] { member.PMemberId, other.PMemberId }, year.Select(m => m.PMemberId));
            // The rows are loaded as full members, so fields missing from the SQL, such as Email,
            // are filled in.
            Assert.Equal(other.Email, year[1].Email);
            Assert.Equal(2, BusinessStatistics.TopThreeCurrentMonthUsers(template).Count);

            // Top themes of the search: the ones the member viewed, completed with the others of the project.
            var unseen = Tag(member.ProjectId, (SystemTagType)1);
            // With true, the viewed theme comes first and the project's unseen theme fills the
            // rest, up to the limit of 5. A limit of 1 keeps only the viewed theme, and false
            // leaves the unseen one out.
            var themes = BusinessStatistics.GetTopThemesForSearch(member.ProjectId, member.PMemberId, 5, true);
            Assert.Equal(new[] { theme.TagId, unseen.TagId }, themes.Keys.Select(t => t.TagId));
            Assert.Equal(new[] { theme.TagId }, BusinessStatistics.GetTopThemesForSearch(member.ProjectId, member.PMemberId, 1, true).Keys.Select(t => t.TagId));
            Assert.Equal(new[] { theme.TagId }, BusinessStatistics.GetTopThemesForSearch(member.ProjectId, member.PMemberId, 5, false).Keys.Select(t => t.TagId));

            // A view of last year counts on the overall podium, not on today's.
            Db.Execute("update IdeaView set cdate = now() - interval '400 days' where pm_id = @PMemberId", other);
            // After the update, only the member's view falls on today, so today's podium counts 1
            // while the overall podium still counts 2.
            vm = BusinessStatistics.LoadViewModel(null, null);
            Assert.Equal(1, vm.Top3TodayResources.Single().CountLaunched);
            Assert.Equal(2, vm.Top3Resources.Single().CountLaunched);
        }

        [Fact]
        public void ABackOfficeRoleSeesOnlyTheMembersInItsCharge()
        {
            var manager = TestData.SignedIn();
            var project = BusinessProject.Get(manager.ProjectId);
            // These are three extra members: one placed under the manager, one in the
            // sub-organisation, and one with no link at all. With the manager, that makes four
            // members in the project.
            var managed = TestData.Member(project);
            var supervised = TestData.Member(project);
            TestData.Member(project);
            ServicesPMemberManager.Create(manager.PMemberId, managed.PMemberId);
            var top = ServicesOrganisation.Create(project.ProjectId, TestData.Unique("org "), manager.PMemberId, 0, 0);
            // The last argument is top's id, which makes sub a child of top. The supervisor count
            // relies on this link.
            var sub = ServicesOrganisation.Create(project.ProjectId, TestData.Unique("org "), manager.PMemberId, 0, top.OrganizationId);
            ServicesPMember.AddOrganisation(top.OrganizationId, (int)OrganizationMemberRole.Supervizor, manager.PMemberId);
            ServicesPMember.AddOrganisation(sub.OrganizationId, (int)OrganizationMemberRole.Member, supervised.PMemberId);
            // With no visibility role in the session, all four members of the project are counted.
            Assert.Equal(4, BusinessStatistics.GetNumberActiveUsers(null, null));

            HttpContext.Current.Session["CurrentBackOfficeVisibilityRole"] = ProjectMemberRole.Manager.ToString();
            // As Manager, only the member attached through ServicesPMemberManager is counted.
            Assert.Equal(1, BusinessStatistics.GetNumberActiveUsers(null, null));
            // The supervisor's organisations with their sub-organisations; none where he is only in charge.
            HttpContext.Current.Session["CurrentBackOfficeVisibilityRole"] = ProjectMemberRole.Supervisor.ToString();
            // As Supervisor, the count covers the manager in top and the supervised member in its
            // child sub. Filtering on sub leaves only the supervised member.
            Assert.Equal(2, BusinessStatistics.GetNumberActiveUsers(null, null));
            Assert.Equal(1, BusinessStatistics.GetNumberActiveUsers(sub.OrganizationId.ToString(), null));
            HttpContext.Current.Session["CurrentBackOfficeVisibilityRole"] = ProjectMemberRole.OrganizationInChargeOf.ToString();
            Assert.Equal(0, BusinessStatistics.GetNumberActiveUsers(null, null));
        }
    }
}
