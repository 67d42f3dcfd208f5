/*
 * Integration tests for projects, sessions, API consumers, members and sign-in protection, each
 * built on fresh data from TestData. Tests create their state through TestData.SignedIn or
 * RequestContext.Open, call the Business classes, and read results back through BusinessCommon,
 * the session and the HttpContext. Some set columns directly with SQL, for values the business
 * calls shown here never write. The nested SimpleWorkerRequest subclass gives the request a chosen
 * client address, so failed-connection counts and address blocking can be tested per address.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Hosting;
using Entities;
using kernel.Enums;
using Models.Areas.BackOffice.EditorFor;
using Models.Areas.Shared;
using Services;
using Xunit;

namespace Business.Tests
{
    public class PlatformTests
    {
        [Fact]
        public void OpeningASessionKeepsMemberAndProject()
        {
            var member = TestData.SignedIn();
            // Signing in leaves the member in Common.CurrentPMember and its project in
            // BusinessCommon.CurrentProjectId.
            Assert.Equal(member.PMemberId, Common.CurrentPMember.PMemberId);
            Assert.Equal(member.ProjectId, BusinessCommon.CurrentProjectId);
        }

        [Fact]
        public void ProjectIsCreatedSavedAndFound()
        {
            var member = TestData.SignedIn();
            var project = BusinessProject.Get(member.ProjectId);
            // The project created for a signed-in test member is of kind Training.
            Assert.Equal(ProjectKind.Training, project.Kind);

            var editor = new EditorForProject
            {
                Project = project,
                Label = new VMTextBox("renamed"),
                HasAgreement = new VMCheckbox(true),
                Copyright = new VMTextBox("(c) us"),
                DefaultDescription = new VMTextArea("about"),
            };
            // Save returns the very project instance held by the editor, not a copy.
            Assert.Same(project, BusinessProject.Save(editor, null));
            var saved = BusinessProject.Get(member.ProjectId);
            Assert.Equal("renamed", saved.Title);
            Assert.True(saved.HasAgreement);
            Assert.Equal("(c) us", BusinessConfiguration.GetConfigurationValue("Copyright", member.ProjectId));
            Assert.Equal("about", BusinessConfiguration.GetConfigurationValue("DefaultDescription", member.ProjectId));
            // A configuration key that was never set reads back as null. A null editor makes Save
            // return null.
            Assert.Null(BusinessConfiguration.GetConfigurationValue("DefaultKeywords", member.ProjectId));
            Assert.Null(BusinessProject.Save(null, null));

            Assert.Contains(BusinessProject.GetAll(), x => x.ProjectId == member.ProjectId);
            Assert.Contains(BusinessProject.GetMembers(member.ProjectId), x => x.PMemberId == member.PMemberId);
            Assert.Contains(BusinessProject.GetAllProjectMembers(member.ProjectId), x => x.PMemberId == member.PMemberId);
        }

        [Fact]
        public void PortalsAndHubAreProjectsWithADomain()
        {
            var share = TestData.Project(ProjectKind.Share);
            var learn = TestData.Project(ProjectKind.Learn);
            var nodomain = TestData.Project(ProjectKind.Share);
            string domain = TestData.Unique("d") + ".local";
            // Domains are written with SQL. The Learn project's domain starts with "hub-" so it
            // differs from the Share project's domain.
            Common.ExecuteNonQuery($"update Project set domain = '{domain}' where project_id = {share.ProjectId}");
            Common.ExecuteNonQuery($"update Project set domain = 'hub-{domain}' where project_id = {learn.ProjectId}");

            // Only Share projects that have a domain count as portals. The Learn project and the
            // project without a domain are excluded.
            var portals = BusinessProject.GetPortals().ToList();
            Assert.Contains(portals, x => x.ProjectId == share.ProjectId);
            Assert.DoesNotContain(portals, x => x.ProjectId == nodomain.ProjectId || x.ProjectId == learn.ProjectId);
            // The hub may be another Learn project in the database, so only its kind is checked.
            Assert.Equal(ProjectKind.Learn, BusinessProject.GetHub().Kind);
            Assert.Equal(share.ProjectId, BusinessProject.GetByDomain(domain).ProjectId);
            Assert.Equal(share.ProjectId, BusinessProject.GetProjectIdByDomain(domain));
            // An unknown domain gives a project id of 0, not an exception.
            Assert.Equal(0, BusinessProject.GetProjectIdByDomain("nowhere.local"));
        }

        [Fact]
        public void AccessKeyOpensASession()
        {
            var member = TestData.Member(TestData.Project());
            // The consumer is the one registered under the configured API application name, and
            // the key is issued to it.
            var consumer = BusinessConsumer.LoadFromAppName(kernel.CfgVar.API_APPNAME);
            string key = BusinessAPIAuth.GetOAuthKey(member.MemberId, member.ProjectId, consumer.ConsumerId);

            RequestContext.Open();
            // The key still matches in lower case. Project id 0 takes the key's own project, and
            // the culture argument becomes the session culture.
            Assert.Equal("true", BusinessProject.InitializeSessions(key.ToLower(), 0, "en-US"));
            Assert.Equal(member.MemberId, BusinessCommon.CurrentMemberId);
            Assert.Equal(member.ProjectId, BusinessCommon.CurrentProjectId);
            Assert.Equal("en-US", BusinessCommon.CurrentCulture);
            Assert.NotNull(HttpContext.Current.Request.Cookies["JALTARELCache"]);
            Assert.Equal(kernel.CfgVar.API_APPNAME, BusinessAPIAuth.LoadFromKey(key.ToLower()).AppName);
            // An unknown key returns an object with a null AppName, not null.
            Assert.Null(BusinessAPIAuth.LoadFromKey("unknown").AppName);

            // Each failure is reported by a distinct message: a blank key, an unknown key, a null
            // member, and a key for a project the member is not in.
            Assert.Equal("empty key", BusinessProject.InitializeSessions(" "));
            Assert.Equal("key not found", BusinessProject.InitializeSessions(Guid.NewGuid().ToString()));
            Assert.Equal("target project member doesn't exist", BusinessProject.InitializeSessions((EntityPMember)null));
            string other = BusinessAPIAuth.GetOAuthKey(member.MemberId, TestData.Project().ProjectId, consumer.ConsumerId);
            Assert.Equal("project member doesn't exist or disabled", BusinessProject.InitializeSessions(other));
            string noProject = BusinessAPIAuth.GetOAuthKey(member.MemberId, 0, consumer.ConsumerId);
            // A key issued with project 0 needs an explicit project id. With the member's project
            // it succeeds.
            Assert.Equal("emptyapiProjectId", BusinessProject.InitializeSessions(noProject));
            Assert.Equal("true", BusinessProject.InitializeSessions(noProject, member.ProjectId));

            // A key can be invalidated by its Guid or deleted by its string. Either way it is then
            // "key not found".
            BusinessAPIAuth.InvalidAuthKey(Guid.Parse(key));
            Assert.Equal("key not found", BusinessProject.InitializeSessions(key));
            BusinessAPIAuth.DeleteAuthenticationKey(other);
            Assert.Equal("key not found", BusinessProject.InitializeSessions(other));
        }

        [Fact]
        public void AdminConnectsAsAnotherMember()
        {
            var admin = TestData.SignedIn();
            var other = TestData.Member(BusinessProject.Get(admin.ProjectId), "Gus");
            BusinessMember.UpdatePassword("pw", BusinessMember.Get(other.MemberId).Email, other);
            BusinessCulture.SetLanguage("en-US");
            // Switching moves the session's member to the other member but keeps the admin's
            // project. The current culture becomes fr-FR, not the en-US set just before, and the
            // user principal carries the other member's email claim.
            BusinessProjectMember.ConnectToAnotherUser(other.PMemberId, HttpContext.Current);
            Assert.Equal(other.MemberId, BusinessCommon.CurrentMemberId);
            Assert.Equal(other.PMemberId, BusinessCommon.CurrentPMember.PMemberId);
            Assert.Equal(admin.ProjectId, BusinessCommon.CurrentProjectId);
            Assert.Equal("fr-FR", BusinessCommon.CurrentCulture);
            Assert.Equal(BusinessMember.Get(other.MemberId).Email, ((System.Security.Claims.ClaimsPrincipal)HttpContext.Current.User).FindFirst(System.Security.Claims.ClaimTypes.Email).Value);

            // An id of -1 leaves the session on the member it already holds.
            BusinessProjectMember.ConnectToAnotherUser(-1, HttpContext.Current);
            Assert.Equal(other.MemberId, BusinessCommon.CurrentMemberId);
        }

        [Fact]
        public void ConsumerSignsInAndKnowsMembersByExternalId()
        {
            var member = TestData.SignedIn();
            string app = TestData.Unique("app"), key = TestData.Unique("key"), secret = TestData.Unique("secret");
            // The consumer row is inserted directly, and its generated id is read from the
            // returning clause.
            int consumerId = Convert.ToInt32(Common.ExecuteScalar($"insert into Consumer(consumer_key, consumer_secret, app_name) values ('{key}', '{secret}', '{app}') returning consumer_id"));
            var consumer = BusinessConsumer.LoadFromAppName(app);
            Assert.Equal(consumerId, consumer.ConsumerId);
            Assert.Equal(consumerId, BusinessConsumer.Get(consumerId).ConsumerId);
            // Get with a key that differs from the consumer's returns null.
            Assert.Null(BusinessConsumer.Get(consumerId, "other key"));
            Assert.Equal(consumerId, BusinessConsumer.LoadFromKey(key).ConsumerId);
            Assert.Null(BusinessConsumer.LoadFromAppName("no such app"));

            string stamp = "20260101";
            string verifier;
            using (var sha = System.Security.Cryptography.SHA256.Create())
            {
                // The verifier is SHA-256 over stamp + secret, written as upper-case hex.
                // BitConverter joins the bytes with dashes, which are removed here.
                verifier = BitConverter.ToString(sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(stamp + secret))).Replace("-", "");
            }
            // On success Authenticate returns the consumer key. A wrong verifier or a wrong secret
            // gives an empty string.
            Assert.Equal(key, BusinessConsumer.Authenticate(stamp, verifier, secret, consumerId));
            Assert.Equal("", BusinessConsumer.Authenticate(stamp, "bad", secret, consumerId));
            Assert.Equal("", BusinessConsumer.Authenticate(stamp, verifier, "wrong", consumerId));

            string extId = TestData.Unique("ext");
            BusinessConsumer.SetExternalId(consumer.ConsumerId, member.MemberId, extId);
            Assert.Equal(member.MemberId, BusinessMember.GetByExternalId(extId, consumer.ConsumerId));
            Assert.Equal(extId, BusinessMember.GetExternalId(member.MemberId, consumer.ConsumerId));
            // An empty external id clears the link, after which the old id maps to member 0.
            BusinessConsumer.UpdateApiConsumerMemberExternalId(member.MemberId, consumer.ConsumerId, "");
            Assert.Equal(0, BusinessMember.GetByExternalId(extId, consumer.ConsumerId));

            string newExt = TestData.Unique("ext");
            int newId = BusinessConsumer.AutoRegisterMember(newExt, TestData.Unique("x") + "@example.org", "Grace", "Hopper", consumer.ConsumerId);
            Assert.True(newId > 0);
            // Registering again with the same external id returns the existing member and keeps
            // its original names, ignoring the new email and names.
            Assert.Equal(newId, BusinessConsumer.AutoRegisterMember(newExt, "other@example.org", "G", "H", consumer.ConsumerId));
            Assert.Equal("Hopper", BusinessMember.Get(newId).LastName);
        }

        [Fact]
        public void MemberAccountIsCreatedAndUpdated()
        {
            var pMember = TestData.SignedIn();
            var member = BusinessMember.Get(pMember.MemberId);
            // TestData.SignedIn creates its member with first name Ada.
            Assert.Equal("Ada", member.FirstName);
            Assert.Equal(member.MemberId, BusinessMember.GetByEmail(member.Email).MemberId);
            Assert.Contains(BusinessMember.GetAll(pMember.ProjectId), x => x.MemberId == member.MemberId);

            member.LastName = "Byron";
            BusinessMember.Update(member);
            Assert.Equal("Byron", BusinessMember.Get(member.MemberId).LastName);

            // A blank password is refused and returns false.
            Assert.False(BusinessMember.UpdatePassword(" ", member.Email, pMember));
            Assert.True(BusinessMember.UpdatePassword("secret", member.Email, pMember));
            // The stored hash is GetMD5 of the lower-cased email followed by the password.
            Assert.Equal(mltctrl.Utils.GetMD5(member.Email.ToLower() + "secret"), BusinessMember.GetHashedPassword(member.MemberId));

            string other = TestData.Unique("alt") + "@example.org";
            BusinessMember.AddAdditionalEmail(other, member.MemberId);
            Assert.Equal(new[] { other }, BusinessMember.GetAdditionalEmails(member.MemberId));
            Assert.Equal(member.MemberId, BusinessMember.GetByAdditionalEmail(other).Single().MemberId);
            BusinessMember.RemoveAdditionalEmail(other, member.MemberId);
            Assert.Empty(BusinessMember.GetAdditionalEmails(member.MemberId));

            Assert.False(BusinessMember.IsSuperAdmin(pMember.PMemberId));
            // The super-admin flag is kept as the extended property "SuperAdmin" with the value
            // "true".
            BusinessProjectMember.SetExtProp("SuperAdmin", "true", pMember.PMemberId);
            Assert.True(BusinessMember.IsSuperAdmin(pMember.PMemberId));
            Assert.Contains(pMember.PMemberId, BusinessMember.GetSuperAdmins(pMember.ProjectId));
        }

        [Fact]
        public void UserIsCreatedThroughTheApiConsumerAndHiddenOnlyWhenAsked()
        {
            var project = TestData.Project();
            string email = TestData.Unique("user") + "@example.org";
            // Spaces around the email and names are trimmed before saving. The last argument false
            // leaves the project member visible.
            Assert.True(BusinessUser.CreateUser(" " + email, " Grace", "Hopper ", project.ProjectId, "en-US", "hash", false));
            var member = BusinessMember.GetByEmail(email);
            Assert.Equal("Grace", member.FirstName);
            var pMember = BusinessProjectMember.Get(project.ProjectId, member.MemberId);
            Assert.False(pMember.IsHidden);
            Assert.Equal("en-US", new kernel.Member(member.MemberId).Culture);
        }

        [Fact]
        public void SessionHelpersKeepGuestModeRolesAndCookies()
        {
            var member = TestData.SignedIn();
            // The features are cached per project, so the cache is dropped to make the later
            // feature reads hit the database.
            mltctrl.CacheManager<object>.Remove("CachedFeatures_" + member.ProjectId);
            // Extensions are matched without regard to case, and an empty name is refused.
            Assert.True(BusinessCommon.IsInWhiteList("a.PDF"));
            Assert.False(BusinessCommon.IsInWhiteList("a.exe"));
            Assert.False(BusinessCommon.IsInWhiteList(""));
            Assert.True(BusinessCommon.IsInScormWhiteList("index.html"));
            Assert.False(BusinessCommon.IsInScormWhiteList("run.bat"));

            // The role is stored in the session. After clearing it, the role name reads as null.
            BusinessCommon.SetCurrentBackOfficeVisibilityRole(ProjectMemberRole.Supervisor);
            Assert.True(BusinessCommon.IsBackOfficeVisibilityRoleSupervisor());
            Assert.False(BusinessCommon.IsBackOfficeVisibilityRoleManager());
            Assert.Equal("Supervisor", BusinessCommon.GetCurrentBackOfficeVisibilityRoleName);
            BusinessCommon.SetClearBackOfficeVisibilityRole();
            Assert.Null(BusinessCommon.GetCurrentBackOfficeVisibilityRoleName);

            HttpContext.Current.Request.Cookies.Add(new HttpCookie("k", "v"));
            var request = new HttpRequestWrapper(HttpContext.Current.Request);
            var response = new HttpResponseWrapper(HttpContext.Current.Response);
            // An expired response cookie is written only for a name present in the request, so
            // "absent" adds nothing.
            BusinessCommon.ResetCookie(request, response, "k");
            BusinessCommon.ResetCookie(request, response, "absent");
            Assert.Equal(new[] { "k" }, response.Cookies.AllKeys);
            Assert.True(response.Cookies["k"].Expires < DateTime.Now);

            // A visitor of a project open to guests.
            Assert.False(BusinessCommon.GuestModeSessionEnabled);
            // Guest access is turned on with agreement off, and the GuestModeEnabled feature is
            // enabled. The feature cache is dropped again right after so the new value is read.
            BusinessProject.Save(new EditorForProject { HasAgreement = new VMCheckbox(false), GuestAccess = new VMCheckbox(true) }, null);
            Features.Instance.Save(new EntityFeatureImport { ProjectId = member.ProjectId.ToString(), Code = "GuestModeEnabled", Enabled = "1" });
            mltctrl.CacheManager<object>.Remove("CachedFeatures_" + member.ProjectId);
            RequestContext.Open();
            // A fresh request that knows only the project id is in guest mode, with no user
            // connected.
            Common.CurrentProjectId = member.ProjectId;
            Assert.True(BusinessCommon.GuestModeSessionEnabled);
            Assert.False(BusinessCommon.UserConnected());
            // A request without a project is not in guest mode until SetGuestModeSession marks it.
            RequestContext.Open();
            Assert.False(BusinessCommon.GuestModeSessionEnabled);
            BusinessCommon.SetGuestModeSession();
            Assert.True(BusinessCommon.GuestModeSessionEnabled);
        }

        [Fact]
        public void FailedConnectionsBlockTheAddress()
        {
            // A random address in 10.9.8.x keeps earlier runs' counters on other addresses out of
            // this test.
            OpenFrom("10.9.8." + new Random().Next(1, 250));
            BusinessAuthentication.ResetFailedConnexion();
            Assert.False(BusinessAuthentication.CheckFailedConnexion());
            // After CAPTCHA_NUMBER_FAILEDCONNEXION failures, CheckFailedConnexion turns true, and
            // a reset clears it.
            for (int i = 0; i < kernel.CfgVar.CAPTCHA_NUMBER_FAILEDCONNEXION; i++)
            {
                BusinessAuthentication.InitFailedConnexion();
            }
            Assert.True(BusinessAuthentication.CheckFailedConnexion());
            BusinessAuthentication.ResetFailedConnexion();
            Assert.False(BusinessAuthentication.CheckFailedConnexion());

            Assert.False(BusinessAuthentication.IsBlockedIp());
            // After MAX_NUMBER_FAILEDCONNEXION counted errors, the address is blocked.
            for (int i = 0; i < kernel.CfgVar.MAX_NUMBER_FAILEDCONNEXION; i++)
            {
                BusinessAuthentication.IncrementIpNumberError500();
            }
            Assert.True(BusinessAuthentication.IsBlockedIp());

            OpenFrom("127.0.0.1");
            for (int i = 0; i < kernel.CfgVar.MAX_NUMBER_FAILEDCONNEXION; i++)
            {
                BusinessAuthentication.IncrementIpNumberError500();
            }
            Assert.False(BusinessAuthentication.IsBlockedIp());
        }

        /// <summary>A request context whose client address is the one given.</summary>
        internal static void OpenFrom(string ip)
        {
            RequestContext.Open();
            // The context is replaced after Open, so the request reads its client address from
            // FromAddress.
            HttpContext.Current = new HttpContext(new FromAddress(ip));
        }

        /// <summary>
        /// It has an empty page and query and sends output to a StringWriter. Only GetRemoteAddress
        /// is overridden, and HttpRequest reads the client address from it.
        /// </summary>
        class FromAddress : SimpleWorkerRequest
        {
            readonly string ip;
            public FromAddress(string ip) : base("", "", new StringWriter()) { this.ip = ip; }
            public override string GetRemoteAddress() => ip;
        }
    }
}
