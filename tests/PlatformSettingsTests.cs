/*
 * Checks platform-wide services with a signed-in member: feature switches and their cache,
 * per-project settings, culture and static translations, trace logging, error logging and IP
 * blacklisting, validators, signed tokens and common helpers. Work done in the background, such as
 * writing traces and the warning mail, is awaited by polling. Traces retries its query every 100
 * ms up to 50 times, and the blacklist test polls the mail pickup folder the same way.
 * Common.Consumer is loaded from the API application name before calls that trace or update. It is
 * loaded again after a session is reinitialized.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Web;
using Entities;
using kernel.Enums;
using Services;
using Socle.Contract.AppConfigurationBlock;
using Xunit;

namespace Business.Tests
{
    /// <summary>Feature switches, settings, culture, logs, checks and tokens.</summary>
    public class PlatformSettingsTests
    {
        [Fact]
        public void FeatureSwitchesAreRegisteredAndToggled()
        {
            var member = TestData.SignedIn();
            // The switches were registered when the session opened; the cached list read then was empty.
            mltctrl.CacheManager<object>.Remove("CachedFeatures_" + member.ProjectId);
            // With the cache cleared, the search reads the registered switch rows.
            // EventsMapEnabled is registered as enabled, with the label Events.
            var events = Features.SearchFeature(member.ProjectId).Single(x => x.Code == "EventsMapEnabled");
            Assert.True(events.Enabled);
            Assert.Equal("Events", events.Label);
            Assert.True(FeaturesManager.Events.IsMapEnabled);
            // The lower-case code is reported as disabled even though the switch itself is on.
            Assert.False(Features.Instance.IsEnabled("eventsmapenabled"));

            Common.Consumer = BusinessConsumer.LoadFromAppName(kernel.CfgVar.API_APPNAME);
            // Disabling through the instance updates both the static Events flag and the
            // per-project lookup. It also writes an "updated option" trace whose JSON holds
            // optionEnabled false.
            Features.Instance.Update(events.Id, false);
            Assert.False(FeaturesManager.Events.IsMapEnabled);
            Assert.False(FeaturesManager.IsEnabled("EventsMapEnabled", member.ProjectId));
            Assert.Contains("\"optionEnabled\":false", Traces(member.ProjectId, "updated", "option", events.Id).Single().Json);
            // After Reset, the switch still reads as disabled and the table still holds exactly
            // one EventsMapEnabled row for the project. Reset therefore neither re-enables nor
            // duplicates the switch.
            Features.Instance.Reset();
            Assert.False(Features.Instance.IsEnabled("EventsMapEnabled"));
            Assert.Equal("1", Common.ExecuteScalar($"select count(*) from FEATURE where projectid = {member.ProjectId} and code = 'EventsMapEnabled'").ToString());

            var other = TestData.Project();
            // A new project has no switch row, so the lookup is false until a row is imported for
            // it.
            Assert.False(FeaturesManager.IsEnabled("EventsMapEnabled", other.ProjectId));
            // The import reads Enabled "1" as on. The later save with "true" for the same code and
            // project turns the switch off, so the text "true" is not read as on.
            Features.Instance.Save(new EntityFeatureImport { ProjectId = other.ProjectId.ToString(), Code = "EventsMapEnabled", Enabled = "1", Label = "L", Description = "D" });
            Assert.True(FeaturesManager.IsEnabled("EventsMapEnabled", other.ProjectId));
            Features.Instance.Save(new EntityFeatureImport { ProjectId = other.ProjectId.ToString(), Code = "EventsMapEnabled", Enabled = "true", Label = "L", Description = "D" });
            Assert.False(FeaturesManager.IsEnabled("EventsMapEnabled", other.ProjectId));
            // Saving with a non-numeric ProjectId must not throw.
            Features.Instance.Save(new EntityFeatureImport { ProjectId = "x", Code = "Dropped", Enabled = "1" });
            // A code containing a quote is looked up without error and reported as disabled.
            Assert.False(FeaturesManager.IsEnabled("no'such", other.ProjectId));
        }

        [Fact]
        public void SettingsAreCreatedThenUpdated()
        {
            var member = TestData.SignedIn();
            // No EmailTemplate setting exists at first. The first Save creates it, and the second,
            // with the same code and project, changes it to "b".
            Assert.Null(BusinessConfiguration.GetConfiguration("EmailTemplate", member.ProjectId));
            Assert.True(BusinessConfiguration.Save(new AppConfigurationDTO { Code = "EmailTemplate", Value = "a", Label = "EmailTemplate", ProjectId = member.ProjectId }));
            Assert.True(BusinessConfiguration.Save(new AppConfigurationDTO { Code = "EmailTemplate", Value = "b", Label = "EmailTemplate", ProjectId = member.ProjectId }));
            Assert.Equal("b", BusinessConfiguration.GetConfigurationValue("EmailTemplate", member.ProjectId));
            // Without a ProjectId the save returns false and the stored value stays "b".
            Assert.False(BusinessConfiguration.Save(new AppConfigurationDTO { Code = "EmailTemplate", Value = "c" }));
            Assert.Equal("b", BusinessConfiguration.GetConfigurationValue("EmailTemplate", member.ProjectId));

            var editor = new Models.Areas.BackOffice.EditorFor.EditorForEmailConfiguration
            {
                SubjectPrefix = new Models.Areas.Shared.VMTextBox("[p]"),
                Template = new Models.Areas.Shared.VMTextArea("<p>t</p>"),
            };
            // Saving the email editor stores its subject prefix and template as the
            // EmailSubjectPrefix and EmailTemplate settings of the given project only; a new
            // project still reads null.
            Assert.True(BusinessConfiguration.Save(editor, null, member.ProjectId));
            Assert.Null(BusinessConfiguration.GetConfigurationValue("EmailTemplate", TestData.Project().ProjectId));
            Assert.Equal("[p]", BusinessConfiguration.GetConfigurationValue("EmailSubjectPrefix", member.ProjectId));
            Assert.Equal("<p>t</p>", BusinessConfiguration.GetConfigurationValue("EmailTemplate", member.ProjectId));
        }

        [Fact]
        public void LanguageIsSetForSessionCookieAndMember()
        {
            var member = TestData.SignedIn();
            var response = new HttpResponseWrapper(HttpContext.Current.Response);
            // SetLanguage sets the culture that BusinessCommon reports, writes the CultureName
            // response cookie and stores the culture on the member record.
            BusinessCulture.SetLanguage("en-US", null, response, member.MemberId);
            Assert.Equal("en-US", BusinessCommon.CurrentCulture);
            // The country code is the part after the dash: "US" for "en-US".
            Assert.Equal("US", BusinessCommon.CurrentCultureCountryCode);
            Assert.Equal("en-US", response.Cookies["CultureName"].Value);
            Assert.Equal("en-US", BusinessMember.Get(member.MemberId).Culture);

            // An empty language leaves the current culture unchanged.
            BusinessCulture.SetLanguage("");
            Assert.Equal("en-US", BusinessCommon.CurrentCulture);
            // With no translation found, the key itself comes back. A count of 2 uses the _PLURAL
            // key, and a count of 1 uses the bare key.
            Assert.Equal("tItem_PLURAL", BusinessResourceManager.GetStaticTranslationSingularOrPlural("tItem", 2));
            Assert.Equal("tItem", BusinessResourceManager.GetStaticTranslationSingularOrPlural("tItem", 1));
            // With the second argument true, the text is JavaScript-string encoded, so the quote
            // in "a'b" comes back escaped.
            Assert.Equal(HttpUtility.JavaScriptStringEncode("a'b"), BusinessResourceManager.GetStaticTranslation("a'b", true));
            Assert.Equal("Manager", BusinessResourceManager.GetStaticTranslationFromEnumDescription(ProjectMemberRole.Manager));
            // Manager combined with Supervisor gives "Manager *", while Supervisor alone gives its
            // plain description.
            Assert.Equal("Manager *", BusinessResourceManager.GetStaticTranslationFromFlagEnumDescription(ProjectMemberRole.Manager | ProjectMemberRole.Supervisor));
            Assert.Equal("Supervisor", BusinessResourceManager.GetStaticTranslationFromFlagEnumDescription(ProjectMemberRole.Supervisor));
        }

        [Fact]
        public void ActionsAreTracedForVisibleMembers()
        {
            var member = TestData.SignedIn();
            Common.Consumer = BusinessConsumer.LoadFromAppName(kernel.CfgVar.API_APPNAME);
            // The constructor records the trace in the background, so Traces polls until it
            // appears. The anonymous object is stored as its JSON text.
            new TraceLogManager("viewed", "idea", 4242, new { Title = "x" });
            var log = Assert.Single(Traces(member.ProjectId, "viewed", "idea", 4242));
            Assert.Equal("{\"Title\":\"x\"}", log.Json);
            Assert.Equal(log.Id, TraceLogManager.Get(log.Id).Id);
            Assert.Contains(TraceLogManager.GetProjectMemberHistorical(member.PMemberId), x => x.Id == log.Id);
            // An empty verb filter includes this trace, "viewed" matches it, and "liked" excludes
            // it.
            Assert.Contains(BusinessProject.GetProjectMembersActivities(member.ProjectId, "", 10), x => x.Id == log.Id);
            Assert.Contains(BusinessProject.GetProjectMembersActivities(member.ProjectId, "viewed", 10), x => x.Id == log.Id);
            Assert.DoesNotContain(BusinessProject.GetProjectMembersActivities(member.ProjectId, "liked", 10), x => x.Id == log.Id);

            // The member is hidden, its cache cleared and its session reopened. After that, its
            // traces go unrecorded: after a half-second wait, none exists for object 4343.
            Common.ExecuteNonQuery($"update ProjectMember set isHidden = 1 where pm_id = {member.PMemberId}");
            BusinessCacheManager.ResetCacheProjectMember(member.PMemberId);
            Assert.Equal("true", BusinessProject.InitializeSessions(BusinessProjectMember.Get(member.PMemberId)));
            Common.Consumer = BusinessConsumer.LoadFromAppName(kernel.CfgVar.API_APPNAME);
            new TraceLogManager("viewed", "idea", 4343, null);
            Thread.Sleep(500);
            Assert.Empty(TraceLogManager.GetByVerbsAndObject(member.ProjectId, "viewed", "idea", 4343, 10));

            // A batch forces its trace, without a session, into the first project.
            int objectId = new Random().Next(100000, 900000);
            // Open replaces the signed-in context with a bare request and session, so no member
            // session exists when the batch trace is written.
            RequestContext.Open();
            new TraceLogManager("sent", "email", objectId, "batch", true);
            // Single requires exactly one match in the shared project 1, and the random object id
            // keeps other runs' traces out of the result.
            Assert.Equal("batch", TraceLogManager.GetByVerbsAndObject(1, "sent", "email", objectId, 10).Single().Json);
        }

        /// <summary>The trace lines of the object, waiting for the trace written in the background.</summary>
        static List<EntityTraceLog> Traces(int projectId, string verb, string objectType, int objectId)
        {
            // The list starts as null so the loop runs at least once. Each pass sleeps 100 ms
            // before querying, so the wait lasts about five seconds at most. If nothing appears,
            // the last query result is returned, which may be empty.
            List<EntityTraceLog> logs = null;
            for (int i = 0; i < 50 && (logs == null || logs.Count == 0); i++)
            {
                Thread.Sleep(100);
                logs = TraceLogManager.GetByVerbsAndObject(projectId, verb, objectType, objectId, 10);
            }
            return logs;
        }

        [Fact]
        public void ErrorsAreLoggedUnlessIgnored()
        {
            TestData.SignedIn();
            string message = TestData.Unique("platform failure ");
            // Both messages share a unique prefix. The one mentioning logo.png is not stored, so
            // the count of messages starting with the prefix is 1.
            BusinessElmah.Log(new ApplicationException(message));
            BusinessElmah.Log(new ApplicationException(message + " logo.png"));
            Assert.Equal("1", Common.ExecuteScalar($"select count(*) from ELMAH_Error where message like '{message}%'").ToString());
        }

        [Fact]
        public void RepeatedErrorsFromAnAddressBlacklistIt()
        {
            TestData.SignedIn();
            // The random last octet, from 1 to 249, keeps this address apart from addresses used
            // by other runs.
            string ip = "10.7.6." + new Random().Next(1, 250);
            // The request is opened from that address, so the errors logged next are attributed to
            // it.
            PlatformTests.OpenFrom(ip);
            // Logging MAX_NUMBER_FAILEDCONNEXION errors from one address blocks it and lists it
            // among the addresses blacklisted in the last five minutes.
            for (int i = 0; i < kernel.CfgVar.MAX_NUMBER_FAILEDCONNEXION; i++)
            {
                BusinessElmah.Log(new ApplicationException(TestData.Unique("remote failure ")));
            }
            Assert.True(BusinessAuthentication.IsBlockedIp());
            Assert.Contains(ip, BusinessCommon.GetBlacklistedIps(DateTime.Now.AddMinutes(-5)));
            // The warning mail is sent in the background.
            string folder = kernel.CfgVar.Smtp.SpecifiedPickupDirectory.PickupDirectoryLocation;
            // The loop polls up to 50 times, at 100 ms each, for a .eml file in the SMTP pickup
            // folder that contains "IP Blocked " followed by the address. The folder is checked
            // for existence first, since it may be absent until a mail is written.
            for (int i = 0; i < 50 && !(Directory.Exists(folder) && Directory.GetFiles(folder, "*.eml").Any(x => File.ReadAllText(x).Contains("IP Blocked " + ip))); i++)
            {
                Thread.Sleep(100);
            }
            Assert.Contains(Directory.GetFiles(folder, "*.eml"), x => File.ReadAllText(x).Contains("IP Blocked " + ip));
        }

        [Fact]
        public void ChecksGiveTheirErrors()
        {
            var member = TestData.SignedIn();
            var email = BusinessMember.Get(member.MemberId).Email;
            // A blank phone number gives no error, and a number that is too short gives
            // tInvalidPhoneFormat.
            Assert.Empty(BusinessValidator.CheckPhoneIsValid(" "));
            Assert.Empty(BusinessValidator.CheckPhoneIsValid("(555) 123-4567"));
            Assert.Equal(new[] { "tInvalidPhoneFormat" }, BusinessValidator.CheckPhoneIsValid("12"));

            // The two-argument form only compares the new password with its confirmation.
            Assert.Empty(BusinessValidator.CheckPasswordIsValid("a", "a"));
            Assert.Equal(new[] { "tNewPwdError_1" }, BusinessValidator.CheckPasswordIsValid("a", "b"));
            BusinessMember.UpdatePassword("pw", email, member);
            string hash = BusinessMember.GetHashedPassword(member.MemberId);
            // The four-argument form also checks the current value against the member's stored
            // hash. A wrong value adds tNewPwdError_6 before the mismatch error.
            Assert.Empty(BusinessValidator.CheckPasswordIsValid(member.PMemberId, hash, "n", "n"));
            Assert.Equal(new[] { "tNewPwdError_6", "tNewPwdError_1" }, BusinessValidator.CheckPasswordIsValid(member.PMemberId, "wrong", "n", "m"));

            Assert.Empty(BusinessValidator.CheckEmailIsValid(TestData.Unique("n") + "@example.org"));
            Assert.Equal(new[] { "tEmailIncorrectFormat" }, BusinessValidator.CheckEmailIsValid("not an email"));
            // An address already used by a member gives tEmailAlreadyExist, unless false is passed
            // as the second argument to skip that check.
            Assert.Equal(new[] { "tEmailAlreadyExist" }, BusinessValidator.CheckEmailIsValid(email));
            Assert.Empty(BusinessValidator.CheckEmailIsValid(email, false));
            // With a differing confirmation, both the mismatch error and the existing-address
            // error are returned, mismatch first.
            Assert.Equal(new[] { "tNewEmailError_1", "tEmailAlreadyExist" }, BusinessValidator.CheckEmailIsValid(email, "other@example.org"));
            string fresh = TestData.Unique("f") + "@example.org";
            Assert.Empty(BusinessValidator.CheckEmailIsValid(member.PMemberId, hash, fresh, fresh));
            Assert.Equal(new[] { "tNewPwdError_6", "tEmailAlreadyExist" }, BusinessValidator.CheckEmailIsValid(member.PMemberId, "wrong", email, email));

            // Dates are read as yyyyMMdd and date-times as yyyyMMdd HH:mm:ss. A later first value
            // gives tInvalidDateOrder, and another format gives tInvalidDateFormat.
            Assert.Empty(BusinessValidator.CheckDateSuperior("20260101", "20260102"));
            Assert.Equal(new[] { "tInvalidDateOrder" }, BusinessValidator.CheckDateSuperior("20260103", "20260102"));
            Assert.Equal(new[] { "tInvalidDateFormat" }, BusinessValidator.CheckDateSuperior("2026-01-03", "20260102"));
            Assert.Empty(BusinessValidator.CheckDateTimeSuperior("20260101 10:00:00", "20260101 11:00:00"));
            Assert.Equal(new[] { "tInvalidDateOrder" }, BusinessValidator.CheckDateTimeSuperior("20260101 12:00:00", "20260101 11:00:00"));
            Assert.Equal(new[] { "tInvalidDateFormat" }, BusinessValidator.CheckDateTimeSuperior("x", "20260101 11:00:00"));
        }

        [Fact]
        public void TokensAreSignedAndRead()
        {
            TestData.SignedIn();
            // The date argument is when the token becomes valid: one minute ago validates, while
            // one hour ahead fails below.
            string token = TokenGenerator.GenerateToken(new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("pmid", "42") }, DateTime.UtcNow.AddMinutes(-1));
            Assert.True(TokenGenerator.ValidateCurrentToken(token));
            Assert.Equal("42", TokenGenerator.GetClaim(token, "pmid"));
            Assert.Null(TokenGenerator.GetClaim(token, "none"));
            // A string that is not a token gives null instead of an exception.
            Assert.Null(TokenGenerator.GetClaim("garbage", "pmid"));
            Assert.Equal(kernel.CfgVar.JWT_APPLICATION_ISSUER, TokenGenerator.GetTokenDetails(token).Issuer);
            var parts = token.Split('.');
            // Replacing the first four characters of the signature part must make validation fail.
            Assert.False(TokenGenerator.ValidateCurrentToken(parts[0] + "." + parts[1] + ".AAAA" + parts[2].Substring(4)));
            string future = TokenGenerator.GenerateToken(new List<KeyValuePair<string, string>>(), DateTime.UtcNow.AddHours(1));
            Assert.False(TokenGenerator.ValidateCurrentToken(future));
        }

        [Fact]
        public void CommonHelpersFormatAndCheck()
        {
            var member = TestData.SignedIn();
            // 3665 seconds is 1 h, 1 min and 5 s, which gives "1h01m05s"; zero gives an empty
            // string.
            Assert.Equal("1h01m05s", BusinessCommon.GetLiteralFromSecond(3665));
            Assert.Equal("", BusinessCommon.GetLiteralFromSecond(0));
            // Hours accept a comma decimal: "1,5" gives 01h30m, and 26 hours gives 01j02h, one day
            // and two hours. Non-numeric text comes back unchanged, unless the second argument is
            // false, which gives an empty string.
            Assert.Equal("01h30m", BusinessCommon.GetLiteralFromHour("1,5"));
            Assert.Equal("01j02h", BusinessCommon.GetLiteralFromHour("26"));
            Assert.Equal("abc", BusinessCommon.GetLiteralFromHour("abc"));
            Assert.Equal("", BusinessCommon.GetLiteralFromHour("abc", false));
            Assert.Equal("01 h 01 min  05 s", BusinessCommon.GetDurationFromSecond("3665"));
            // The tests run in the Debug environment, which counts as development and not as
            // production.
            Assert.Equal(kernel.Enums.Environment.Debug, BusinessCommon.GetEnvironment());
            Assert.True(BusinessCommon.IsDevelopmentEnvironment());
            Assert.False(BusinessCommon.IsProductionEnvironment());
            Assert.True(BusinessCommon.UserConnected());
            // The scan runs the antivirus (its stand-in scans for the EICAR test signature); an infected file is deleted.
            string clean = Path.GetTempFileName(), infected = Path.GetTempFileName();
            File.WriteAllText(clean, "hello");
            File.WriteAllText(infected, "X5O!P%@AP[4\\PZX54(P^)7CC)7}$EICAR-STANDARD-ANTIVIRUS-TEST-FILE!$H+H*");
            Assert.Equal(ScanResult.Ok, BusinessCommon.ScanFileIsClean(clean));
            Assert.Equal(ScanResult.AntivirusConsiderAsVirus, BusinessCommon.ScanFileIsClean(infected));
            Assert.False(File.Exists(infected));
            // An Ok scan result has an empty error text.
            Assert.Equal("", BusinessCommon.GetLiterallErrorFromScanResult(ScanResult.Ok));
            Assert.Contains("\"ok\"", BusinessCommon.BuildAjaxResponse(true, "ok"));

            Assert.True(HttpContext.Current.User.Identity.IsAuthenticated);
            // The signed-in user is a claims principal carrying the member's email.
            Assert.Equal(BusinessMember.Get(member.MemberId).Email, ((System.Security.Claims.ClaimsPrincipal)HttpContext.Current.User).FindFirst(System.Security.Claims.ClaimTypes.Email).Value);

            var request = new HttpRequestWrapper(HttpContext.Current.Request);
            var response = new HttpResponseWrapper(HttpContext.Current.Response);
            BusinessCommon.SetCookie(request, response, "k", "v");
            Assert.Equal("v", response.Cookies["k"].Value);
            // SetCookie writes a cookie that expires more than 300 days from now.
            Assert.True(response.Cookies["k"].Expires > DateTime.Now.AddDays(300));
        }
    }
}
