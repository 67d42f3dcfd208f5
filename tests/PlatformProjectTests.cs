/*
 * Exercises the project administration layer with a signed-in test member from TestData: the admin
 * menu, project access lists and status counters, authors, member search, the properties that
 * maintenance creates, posted translations and cache reset. Each test changes data through
 * business methods, or through raw SQL via Common.ExecuteNonQuery, and then checks the effect.
 * Several checks depend on order. Counters are read before and after an insert or an added member.
 * Permissions are reset before a profile change so that the rebuilt menu reflects the new profile.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using kernel.Enums;
using Newtonsoft.Json.Linq;
using Services;
using Xunit;

namespace Business.Tests
{
    /// <summary>Project administration: menu, members and authors, access, maintenance, translations.</summary>
    public class PlatformProjectTests
    {
        [Fact]
        public void AdminMenuFollowsTheProfile()
        {
            var member = TestData.SignedIn(ProjectKind.Learn);
            // A newly signed-in Learn member has a profile that gives an empty admin menu. The
            // same call is repeated after the profile change to show that the menu follows the
            // current profile.
            Assert.Empty(BusinessProject.BuildAdminMenu().Items);

            // The Adm permissions are reset before the member receives that profile, so the menu
            // built next reflects the reset Adm permission set.
            BusinessPermission.ResetPermissions(ProjectMemberStatuses.Adm);
            BusinessProjectMember.SetProfil(member.PMemberId, ProjectMemberStatuses.Adm);
            var names = BusinessProject.BuildAdminMenu().Items.Select(x => x.Name).ToList();
            // The dashboards entry must come first, so this pins the menu order and not only its
            // content.
            Assert.Equal("tMyDashboards", names.First());
            Assert.Contains("tUsers", names);
        }

        [Fact]
        public void ProjectListsItsMembersAccessAndStatus()
        {
            var member = TestData.SignedIn(ProjectKind.Share);
            var project = BusinessProject.Get(member.ProjectId);
            var other = TestData.Member(project, "Eve", "Zed");
            // Share access entries carry an authentication string built from the project id. For
            // example, project 12 gives "Project.Connect(12);".
            var share = BusinessProject.GetProjectsAccess(ProjectKind.Share);
            Assert.Equal("Project.Connect(" + member.ProjectId + ");", share.Single(x => x.ProjectId == member.ProjectId).AuthenticationUrl);
            // No Learn project access is expected, and the platform access list holds exactly the
            // signed-in member's project.
            Assert.Empty(BusinessProject.GetProjectsAccess(ProjectKind.Learn));
            Assert.Equal(new[] { member.ProjectId }, BusinessProject.GetPlatformsAccess().Select(x => x.ProjectId));

            var status = BusinessProject.ProjectStatus(member.ProjectId).ToList();
            // The two members are the signed-in one and Eve Zed, who was added just above.
            Assert.Equal(2, status.Single(x => x.Label == "members").Value);
            Assert.Contains(BusinessProject.GetOnlineMembers(member.ProjectId), x => x.PMemberId == member.PMemberId);
            // Eve was added but never signed in, so only the signed-in member counts as online.
            Assert.DoesNotContain(BusinessProject.GetOnlineMembers(member.ProjectId), x => x.PMemberId == other.PMemberId);
            // Authors come from Idea rows, so the list stays empty until the two ideas are
            // inserted by SQL. Two ideas by one member yield one author and an ideas count of 2.
            Assert.Empty(BusinessProject.GetAuthors(member.ProjectId));
            Common.ExecuteNonQuery($"insert into Idea (project_id, author_id, title) values ({member.ProjectId}, {member.PMemberId}, 'a'), ({member.ProjectId}, {member.PMemberId}, 'b')");
            Assert.Equal(member.PMemberId, BusinessProject.GetAuthors(member.ProjectId).Single().ProjectMemberId);
            Assert.Equal(2, BusinessProject.ProjectStatus(member.ProjectId).Single(x => x.Label == "ideas").Value);

            // Fay is created in a separate project, so adding her below tests membership across
            // projects.
            var third = TestData.Member(TestData.Project(), "Fay");
            // The session is reopened for the original member before Fay joins that member's
            // project. A successful InitializeSessions returns the string "true".
            Assert.Equal("true", BusinessProject.InitializeSessions(member));
            int pmId = BusinessProject.AddMember(third.MemberId, member.ProjectId);
            // Adding the same member twice returns the existing project-member id instead of
            // creating a second row, so the member count rises only to 3.
            Assert.Equal(pmId, BusinessProject.AddMember(third.MemberId, member.ProjectId));
            Assert.Equal(3, BusinessProject.ProjectStatus(member.ProjectId).Single(x => x.Label == "members").Value);

            // The autocomplete result is a JSON array of id/value pairs. The search "zed" matches
            // Eve by last name, and the value is her full name.
            var found = JArray.Parse(BusinessProjectMember.GetForAutoComplete(null, "zed", AutoCompleteKind.ProjectMemberAdmin, null));
            Assert.Equal(other.PMemberId, (int)found.Single()["id"]);
            Assert.Equal("Eve Zed", (string)found.Single()["value"]);
            // The three-letter "zed" finds Eve, but the two-letter "ze" returns an empty array.
            Assert.Empty(JArray.Parse(BusinessProjectMember.GetForAutoComplete(null, "ze", AutoCompleteKind.ProjectMemberAdmin, null)));
            // With kind 0 instead of ProjectMemberAdmin, the search finds Fay, who is now a member
            // through AddMember, and returns her new project-member id.
            found = JArray.Parse(BusinessProjectMember.GetForAutoComplete(null, "fay", (AutoCompleteKind)0, null));
            Assert.Equal(pmId, (int)found.Single()["id"]);
        }

        [Fact]
        public void MaintenanceBuildsTheSystemProperties()
        {
            var member = TestData.SignedIn(ProjectKind.Pmo);
            // Maintenance creates the SYS_ extended property definitions for a Pmo project.
            // SYS_Credit is not among them, and SYS_Resource_Access appears exactly once.
            BusinessAuthentication.MaintenanceTreatment(member.ProjectId);
            var keys = BusinessProject.GetExtPropDef(member.ProjectId).Select(x => x.Key).ToList();
            Assert.Contains("SYS_Duration", keys);
            Assert.Contains("SYS_Gender", keys);
            Assert.Contains("SYS_keywords", keys);
            Assert.Contains("SYS_Resource_Access", keys);
            Assert.Contains("SYS_JOB", keys);
            Assert.DoesNotContain("SYS_Credit", keys);
            Assert.Equal(1, keys.Count(x => x == "SYS_Resource_Access"));

            // A second maintenance run must not duplicate SYS_Resource_Access, so the treatment
            // can be repeated safely for that key.
            BusinessAuthentication.MaintenanceTreatment(member.ProjectId);
            Assert.Equal(1, BusinessProject.GetExtPropDef(member.ProjectId).Count(x => x.Key == "SYS_Resource_Access"));
        }

        [Fact]
        public void TranslationsAreReadFromTheForm()
        {
            TestData.SignedIn();
            // Form keys take the form translations.item.<culture>.<field>. Each field callback
            // receives the culture and the posted value.
            var form = new NameValueCollection
            {
                { "translations.item.en-US.title", "Title" },
                { "translations.item.en-US.content", "Content" },
                { "translations.item.fr-FR.title", "Titre" },
                { "translations.item.de-DE.title", "Titel" },
            };
            var titles = new System.Collections.Generic.Dictionary<string, string>();
            var contents = new System.Collections.Generic.Dictionary<string, string>();
            BusinessTranslations.Save(new ResourcesData.PostedForm(form), (l, v) => titles[l] = v, (l, v) => contents[l] = v);
            Assert.Equal("Title", titles["en-US"]);
            Assert.Equal("Titre", titles["fr-FR"]);
            // The de-DE title never reaches the title callback, while en-US and fr-FR do.
            Assert.False(titles.ContainsKey("de-DE"));
            // Only en-US posted a content value, so the content callback ran once.
            Assert.Equal(new[] { "en-US" }, contents.Keys);
            // With a null form, Save calls no callback; the throwing callback would otherwise fail
            // the test.
            BusinessTranslations.Save(null, (l, v) => throw new InvalidOperationException());

            // One posted form carries an int, a bool, a date, the key l repeated twice, and the
            // non-numeric value under bad.
            var request = new ResourcesData.PostedForm(new NameValueCollection { { "n", "12" }, { "b", "True" }, { "d", "2026-01-02" }, { "l", "x" }, { "l", "y" }, { "bad", "z" } });
            Assert.Equal(12, BusinessCommon.GetValueFromRequest(request, "n", typeof(int)));
            // An int that cannot be parsed gives 0 instead of an exception.
            Assert.Equal(0, BusinessCommon.GetValueFromRequest(request, "bad", typeof(int)));
            Assert.Equal(true, BusinessCommon.GetValueFromRequest(request, "b", typeof(bool)));
            Assert.Equal(new DateTime(2026, 1, 2), BusinessCommon.GetValueFromRequest(request, "d", typeof(DateTime)));
            // A repeated key converts to a list of all its values in posted order.
            Assert.Equal(new[] { "x", "y" }, (System.Collections.Generic.List<string>)BusinessCommon.GetValueFromRequest(request, "l", typeof(System.Collections.Generic.List<string>)));
            // A key that is absent from the form gives null.
            Assert.Null(BusinessCommon.GetValueFromRequest(request, "missing", typeof(string)));
        }

        [Fact]
        public void CachedEntriesAreReset()
        {
            var member = TestData.SignedIn();
            // The entries use the key patterns the reset methods target: CachedPMember_Long_<pm
            // id> and CachedIdea_<resource id>.
            mltctrl.CacheManager<string>.Add("CachedPMember_Long_" + member.PMemberId, "x", 60);
            mltctrl.CacheManager<string>.Add("CachedIdea_77", "x", 60);
            BusinessCacheManager.ResetCacheProjectMember(member.PMemberId);
            // Resetting resource 77 clears CachedIdea_77, so resources are cached under the Idea
            // prefix.
            BusinessCacheManager.ResetCacheResource(77);
            Assert.Null(mltctrl.CacheManager<string>.GetOnly("CachedPMember_Long_" + member.PMemberId));
            Assert.Null(mltctrl.CacheManager<string>.GetOnly("CachedIdea_77"));
        }
    }
}
