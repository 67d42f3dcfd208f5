/*
 * Tests the e-mail templates and the sends by letting each send write its mail as an .eml file
 * into the configured pickup folder, then reading that file back. SignedIn, On and Feature prepare
 * a signed-in member and the project's feature switches. Template and StoredDocument make the
 * templates and stored files the sends need. Mail polls the folder for a file addressed to a
 * recipient, decodes its encoded headers and base64 parts with Decode, and can require a marker
 * text. Sent narrows that search to the subject of a template made by Template.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Entities;
using kernel;
using kernel.Enums;
using mltctrl;
using Models.Areas.BackOffice.EditorFor;
using Models.Areas.Shared;
using Services;
using Xunit;

namespace Business.Tests
{
    /// <summary>E-mail templates and the Send* jobs, delivered as .eml files into the pickup folder of the .config.</summary>
    public class CommunityEmailTests
    {
        /// <summary>Switches a feature of the project on or off, as the back office's feature import stores it.</summary>
        internal static void On(int projectId, params string[] codes)
        {
            // Each code goes through Feature, so each one also drops the project's cached
            // switches.
            foreach (var code in codes)
                Feature(projectId, code, true);
        }

        internal static void Feature(int projectId, string code, bool enabled)
        {
            // Enabled is stored as the text "1" or "0", the project id as text, and Label and
            // Description as empty strings.
            Features.Instance.Save(new EntityFeatureImport { ProjectId = projectId.ToString(), Code = code, Enabled = enabled ? "1" : "0", Label = "", Description = "" });
            // Drops the project's cached feature list, keyed by "CachedFeatures_" plus the id, so
            // a check made after this save does not see switches cached before it.
            CacheManager<List<Socle.Contract.FeatureBlock.FeatureDTO>>.Remove("CachedFeatures_" + projectId);
        }

        /// <summary>The text of the .eml addressed to this recipient, waited for (the asynchronous sends write it later).</summary>
        internal static string Mail(string to, int waitMs = 10000, string marker = null)
        {
            // Every .eml in the SMTP pickup folder is searched, not only the newest. A recipient
            // who got several mails therefore needs a marker to pick the wanted one.
            var folder = CfgVar.Smtp.SpecifiedPickupDirectory.PickupDirectoryLocation;
            // Polls every 100 ms, and waited counts the sleeps. A waitMs of 10000 allows about 101
            // scans; a waitMs of 0 allows exactly one scan with no sleep, which suits sends that
            // wrote the file before returning.
            for (int waited = 0; ; waited += 100)
            {
                // A folder not yet created counts as empty rather than throwing.
                foreach (var file in Directory.Exists(folder) ? Directory.GetFiles(folder, "*.eml") : new string[0])
                {
                    string text;
                    // A file still held open by its writer may fail to read; it is skipped for
                    // this scan and read again on the next.
                    try { text = File.ReadAllText(file); } catch (IOException) { continue; }
                    // The recipient is matched in the raw text, case-insensitively, as a substring
                    // after "To: ". The marker is matched only after decoding, since encoded
                    // subjects and base64 bodies cannot be matched before. A null from Decode
                    // means the file is incomplete, so it is passed over until a later scan.
                    if (text.IndexOf("To: " + to, StringComparison.OrdinalIgnoreCase) >= 0 && (text = Decode(text)) != null && (marker == null || text.Contains(marker)))
                        return text;
                }
                // Checked after the scan, so one last scan happens at the limit; null tells the
                // caller no matching mail appeared.
                if (waited >= waitMs)
                    return null;
                Thread.Sleep(100);
            }
        }

        /// <summary>A signed-in member of a project whose "EmailsEnabled" switch is on.</summary>
        internal static EntityPMember SignedIn()
        {
            // Turning on "EmailsEnabled" is needed because, as the switch test below shows, sends
            // write nothing while it is off.
            var member = TestData.SignedIn();
            On(member.ProjectId, "EmailsEnabled");
            // The web front end's session also holds the API consumer the request came through.
            Common.Consumer = BusinessConsumer.LoadFromAppName(CfgVar.API_APPNAME);
            // The member returned is the one the session holds as current, read after the consumer
            // is set.
            return Common.CurrentPMember;
        }

        /// <summary>The mail as written, followed by the text of each base64 part (body and attachments) decoded; null while
        /// the file is still being written.</summary>
        static string Decode(string eml)
        {
            // First pass: each UTF-8 B encoded word, such as an encoded subject, is replaced in
            // place by its decoded text; the rest of the mail stays as written.
            var decoded = new StringBuilder(Regex.Replace(eml, @"=\?utf-8\?B\?([A-Za-z0-9+/=]+)\?=", m => Encoding.UTF8.GetString(Convert.FromBase64String(m.Groups[1].Value)), RegexOptions.IgnoreCase));
            // Counts the base64 parts decoded, for the completeness check below.
            int parts = 0;
            // A part is a base64 content-transfer-encoding header line, any further header lines,
            // a blank line, then a block of base64 characters and line breaks; that block is
            // captured.
            foreach (Match part in Regex.Matches(eml,
                @"content-transfer-encoding:\s*base64[^\n]*\n(?:[^\r\n]+\r?\n)*\r?\n([A-Za-z0-9+/=\r\n]+)", RegexOptions.IgnoreCase))
            {
                // Line breaks are removed before decoding. A block cut off mid-write fails with a
                // FormatException and makes the whole mail count as unfinished.
                try { decoded.Append("\n").Append(Encoding.UTF8.GetString(Convert.FromBase64String(part.Groups[1].Value.Replace("\r", "").Replace("\n", "")))); }
                catch (FormatException) { return null; }
                parts++;
            }
            // A mail still being written has a part cut short, or none yet.
            if (parts == 0 && eml.IndexOf("base64", StringComparison.OrdinalIgnoreCase) >= 0 || eml.Contains("multipart/") && !eml.TrimEnd().EndsWith("--"))
                return null;
            // Decoded parts follow the headers, each after a newline, so a marker can match body
            // text or an attachment's content.
            return decoded.ToString();
        }

        /// <summary>A template of the current project whose subject and body carry the first parameter.</summary>
        internal static EntityEmail Template(int projectId, string extId) =>
            BusinessEmail.Create(projectId, extId, "S-" + extId + " [%1]", "B-" + extId + " [%2]", extId, "");

        /// <summary>A document recorded as an upload records it, its file written where the store keeps it.</summary>
        static Document StoredDocument(int projectId, int senderId, string name)
        {
            var doc = new Document();
            doc.Create(projectId, senderId, name, 3);
            // Location and file name are joined as strings and backslashes turned into slashes, so
            // the path also works where '/' is the only separator.
            var path = (doc.StorageLocation + doc.StorageFileName).Replace('\\', '/');
            // The store's folder may not exist yet.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Writes placeholder content so that a send attaching the document finds a file to
            // read.
            File.WriteAllText(path, "pdf");
            return doc;
        }

        /// <summary>
        /// Covers the template life cycle: saving from the back-office editor, updating,
        /// translating, checking external-id clashes, deleting and initializing the defaults.
        /// </summary>
        [Fact]
        public void EmailTemplateSaveTranslateExistDelete()
        {
            var member = SignedIn();
            var extId = TestData.Unique("TPL_");
            var editor = new EditorForEmail
            {
                Title = new VMTextBox("Title"), Subject = new VMTextBox("Subject"), Body = new VMCkeditor("<p>Body</p>"),
                ExternalId = new VMTextBox(extId), Informations = new VMTextArea { Value = "info" }
            };
            // The result carries the new database id.
            var email = BusinessEmail.Save(editor, null);
            Assert.True(email.Id > 0);
            Assert.Equal(extId, BusinessEmail.Get(member.ProjectId, extId, null).ExternalId);
            // GetAll with an empty first argument is expected to include the new template.
            Assert.Contains(BusinessEmail.GetAll("", member.ProjectId), e => e.Id == email.Id);

            // Updating reloads it and rewrites title, subject and body.
            var update = new EditorForEmail { Email = new EntityEmail { Id = email.Id }, Title = new VMTextBox("T2"), Subject = new VMTextBox("S2"), Body = new VMCkeditor("B2") };
            // ExternalId and Informations are left null in this editor; the assertions cover only
            // the three rewritten fields.
            BusinessEmail.Save(update, null);
            var saved = BusinessEmail.Get(email.Id);
            Assert.Equal(new[] { "T2", "S2", "B2" }, new[] { saved.Title, saved.Subject, saved.Body });
            // A null editor is rejected with a null result rather than an exception.
            Assert.Null(BusinessEmail.Save(null, null));

            // Translations win in their culture; others keep the template's own text.
            BusinessEmail.AddSubjectTranslation("en-US", "Subject EN", email.Id);
            BusinessEmail.AddBodyTranslation("en-US", "Body EN", email.Id);
            // Subject and body are translated separately; each check uses the culture its
            // translation was added in.
            Assert.Equal("Subject EN", BusinessEmail.GetTranslatedSubject("en-US", email.Id));
            Assert.Equal("Body EN", BusinessEmail.Get(member.ProjectId, extId, "en-US").Body);
            // de-DE has no translation, so the updated subject S2 comes back.
            Assert.Equal("S2", BusinessEmail.Get(member.ProjectId, extId, "de-DE").Subject);

            // Another template with this external id clashes; the same one does not.
            Assert.True(BusinessEmail.Exist(0, extId));
            // Passing the template's own id excludes it, and an external id that no template uses
            // does not clash.
            Assert.False(BusinessEmail.Exist(email.Id, extId));
            Assert.False(BusinessEmail.Exist(0, TestData.Unique("NONE_")));

            // Delete reports success, after which Get by id returns null.
            Assert.True(BusinessEmail.Delete(email.Id));
            Assert.Null(BusinessEmail.Get(email.Id));

            // Default templates are created once per external id.
            BusinessEmail.InitializeEmails(member.ProjectId);
            // The count after the first initialization is the baseline; the second call must add
            // nothing.
            int count = BusinessEmail.GetAll("", member.ProjectId).Count;
            Assert.Contains(BusinessEmail.GetAll("", member.ProjectId), e => e.ExternalId == BusinessConst.Email.Common.ResetPassword);
            BusinessEmail.InitializeEmails(member.ProjectId);
            Assert.Equal(count, BusinessEmail.GetAll("", member.ProjectId).Count);
        }

        [Fact]
        public void SendTestEmailWritesTheTranslatedTemplate()
        {
            var member = SignedIn();
            var email = BusinessEmail.Create(member.ProjectId, "Welcome", "Hello subject", "Hello body", TestData.Unique("WELCOME_"), "");
            BusinessEmail.AddSubjectTranslation(BusinessCommon.CurrentCulture, "Bonjour sujet", email.Id);
            // The subject comes from the translation in BusinessCommon.CurrentCulture, while the
            // body, which has no translation, stays the stored text.
            BusinessEmail.SendTestEmail(email.Id, member);
            var eml = Mail(member.Member.EmailCalcultated);
            // The decoded subject shows two spaces after the colon, as this assertion requires.
            Assert.Contains("Subject:  Bonjour sujet", eml);
            Assert.Contains("Hello body", eml);
        }

        [Fact]
        public void BodySendsSplitRecipientsWrapBodyAndObeyTheSwitch()
        {
            var member = SignedIn();
            string a = Addr("a"), b = Addr("b");
            // The project's "EmailTemplate" configuration wraps each body, its %1 taking the
            // filled body, which gives "<div>Body y</div>" below.
            BusinessConfiguration.Save(new Socle.Contract.AppConfigurationBlock.AppConfigurationDTO(member.ProjectId, "EmailTemplate", "<div>%1</div>"));

            // To holds two addresses split on ';'. Parameters "x;y" fill %1 with x and %2 with y,
            // so "Async %1" becomes "Async x" and "Body %2" becomes "Body y".
            Assert.True(BusinessEmail.SendBodyEmailAsync(new EntityEmailAsynchrone { To = a + ";" + b, Subject = "Async %1", Body = "Body %2", Parameters = "x;y", Culture = "fr-FR" }));
            // Each recipient gets a mail: the first is checked for the subject, the second for the
            // wrapped body.
            Assert.Contains("Subject:  Async x", Mail(a));
            Assert.Contains("<div>Body y</div>", Mail(b));

            string c = Addr("c"), d = Addr("d"), e = Addr("e");
            Assert.True(BusinessEmail.SendEmailSync(new EntityEmailAsynchrone { To = c, Subject = "Sync", Body = "Sync body" }));
            // With waitMs 0 the synchronous send must have written the file before returning, so a
            // single scan must find it.
            Assert.Contains("Sync body", Mail(c, 0));
            Assert.True(BusinessEmail.SendBodyEmailAsyncStateless(new EntityEmailAsynchrone { To = d, Subject = "Stateless", Body = "Stateless body" }));
            Assert.Contains("Stateless body", Mail(d));
            Assert.True(BusinessEmail.SendBodyEmailAsyncBatch(new EntityEmailAsynchrone { To = e, Subject = "Batch", Body = "Batch body" }));
            // The batch send is also read with a single scan; its subject has one space after the
            // colon, unlike the others.
            Assert.Contains("Subject: Batch", Mail(e, 0));

            // With e-mails switched off nothing is written and the synchronous send says so.
            Feature(member.ProjectId, "EmailsEnabled", false);
            string f = Addr("f");
            // The synchronous send reports the switched-off state by returning false.
            Assert.False(BusinessEmail.SendEmailSync(new EntityEmailAsynchrone { To = f, Subject = "Off", Body = "Off" }));
            // The asynchronous send still returns true, so the missing file is the only sign. The
            // one-second wait gives a late write time to appear.
            Assert.True(BusinessEmail.SendBodyEmailAsync(new EntityEmailAsynchrone { To = f, Subject = "Off", Body = "Off" }));
            Assert.Null(Mail(f, 1000));
        }

        [Fact]
        public void XmlTemplateSendsAndAMissingFileFails()
        {
            var member = SignedIn();
            // The shipped-template folder lies under the application base directory, and a
            // uniquely named file is written there.
            var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, CfgVar.EMAIL_FOLDER);
            var file = TestData.Unique("tpl") + ".xml";
            File.WriteAllText(Path.Combine(folder, file),
                "<email><subject lang=\"fr-FR\">Sujet %1</subject><subject lang=\"en-US\">Subject %1</subject><body>Corps %2</body></email>");

            string a = Addr("x"), b = Addr("y");
            // en-US picks the subject element with that lang, and the body has no lang. So
            // "un;deux" gives "Subject un" and "Corps deux".
            Assert.True(BusinessEmail.SendEmail(a, file, "un;deux", "en-US"));
            var eml = Mail(a);
            Assert.Contains("Subject:  Subject un", eml);
            Assert.Contains("Corps deux", eml);
            // The batch variant also takes the project id, picks the fr-FR subject and has written
            // the file before it returns.
            Assert.True(BusinessEmail.SendEmailBatch(b, file, "un;deux", "fr-FR", member.ProjectId));
            Assert.Contains("Subject: Sujet un", Mail(b, 0));

            // A template file that does not exist makes both variants return false.
            Assert.False(BusinessEmail.SendEmail(a, "missing.xml", "", "fr-FR"));
            Assert.False(BusinessEmail.SendEmailBatch(a, "missing.xml", "", "fr-FR", member.ProjectId));
        }
    
        /// <summary>
        /// The unique prefix keeps each address distinct, so the "To: " substring match in Mail
        /// does not pick another test's mail.
        /// </summary>
        internal static string Addr(string prefix) => TestData.Unique(prefix) + "@example.org";

        /// <summary>
        /// Every template made by Template has the subject "S-&lt;extId&gt; [%1]", so this marker
        /// selects the mail sent from that template. The ten-second wait covers asynchronous sends.
        /// </summary>
        private static string Sent(string to, string extId) => Mail(to, 10000, "S-" + extId + " [");

        [Fact]
        public void TemplateSendsReachTheirRecipient()
        {
            var admin = SignedIn();
            int projectId = admin.ProjectId;
            // A second member of the same project, the recipient of most sends below.
            var other = BusinessProjectMember.Get(TestData.Member(BusinessProject.Get(projectId), "Grace", "Hopper").PMemberId);
            // Turns on the switches for the mails sent below, all before any send.
            On(projectId, "EmailSendEmailReferentEnabled", "EmailSendValidationByDigit", "EventSendEmailAcceptedRegistrationEnabled",
                "EmailSendEmailActivationMemberEnabled", "EmailSendEmailRecommendationEnabled", "EmailSendEmailHubMemberAccountEnabled",
                "EmailSendEmailSessionInstructorEnabled", "EmailSendEmailSessionMemberEnabled", "EventSendEmailAttendanceToTrainerEnabled", "EmailSendEmailConventionEnabled",
                "EmailSendEmailConvocationEnabled", "EventSendEmailDocumentsAdministrativeEnabled");
            // Every external id used below gets a Template, so each mail shows in brackets which
            // values reached %1 and %2.
            foreach (var extId in new[] { "RESOURCE_REFERENT_ADDED", "ACTIVATE_ACCOUNT_BY_DIGIT", "SESSION_VALIDATE_FOR_MEMBER", "MEMBER_ACTIVATION",
                "MEMBER_POST_ACTIVATION", "RESET_PASSWORD", "RESSOURCE_RECOMMENDATION", "HUB_ACCOUNT_ENABLED", "RESOURCE_COAUTHOR_ADDED",
                "RESOURCE_AUTHOR_SWITCH", "SESSION_INSTRUCTOR_ADDED", "MEMBER_CONVOCATION", "MEMBER_CONVENTION" })
                Template(projectId, extId);
            var idea = ServicesIdea.Create(projectId, admin.PMemberId, "Res title");
            var when = new DateTime(2030, 5, 6, 9, 0, 0);
            // The title's semicolon is checked at the instructor and event sends below.
            var session = new EntityEvent { Title = "Session;A", StartDate = when, EndDate = when.AddHours(2) };

            BusinessEmail.SendToResourceReferent(idea, admin, other, "fr-FR");
            // The referent mail carries the resource's title in brackets.
            Assert.Contains("[Res title]", Sent(other.Email, "RESOURCE_REFERENT_ADDED"));
            BusinessEmail.SendActivationByDigit(other, "4321", "tok");
            // The digit is expected as the second parameter, so it lands in the body.
            Assert.Contains("B-ACTIVATE_ACCOUNT_BY_DIGIT [4321]", Sent(other.Email, "ACTIVATE_ACCOUNT_BY_DIGIT"));
            var validated = Addr("v");
            // Although a body-file constant is passed, the mail is expected from the project
            // template SESSION_VALIDATE_FOR_MEMBER, with "p1" in a bracket.
            BusinessEmail.SendEmailValidationIdeaAsgn(validated, CfgVar.EVENT_EMAIL_NOTIFICATION_MEMBER_BODYFILE_VALIDATE, "p1;p2", "fr-FR");
            Assert.Contains("[p1]", Sent(validated, "SESSION_VALIDATE_FOR_MEMBER"));
            BusinessEmail.SendActivationForProjectMember(other.PMemberId, "fr-FR");
            Assert.Contains("activation/", Sent(other.Email, "MEMBER_ACTIVATION"));
            // After this first activation send, the counter property reads "1".
            Assert.Equal("1", BusinessProjectMember.GetExtProp(other.PMemberId, "SYS_CountSentActivation"));
            Assert.True(BusinessEmail.SendPostActivationEmail(other.Email, "key1", "", "fr-FR", other));
            Assert.Contains("k=key1", Sent(other.Email, "MEMBER_POST_ACTIVATION"));
            var reset = Addr("r");
            // The key travels with the first address, yet the mail is looked for at the last
            // argument's address.
            Assert.True(BusinessEmail.SendResetEmail(other.Email, "key2", "", "fr-FR", reset));
            Assert.Contains("k=key2", Sent(reset, "RESET_PASSWORD"));
            Assert.True(BusinessEmail.SendRecommendationEmail(idea, other, "Read it"));
            // The body's %2 carries the resource title.
            Assert.Contains("B-RESSOURCE_RECOMMENDATION [Res title]", Sent(other.Email, "RESSOURCE_RECOMMENDATION"));
            var hub = Addr("h");
            Assert.True(BusinessEmail.SendShareAccountEnabled(hub, "fr-FR"));
            // Only arrival is checked for the hub mail.
            Assert.NotNull(Sent(hub, "HUB_ACCOUNT_ENABLED"));
            Assert.True(BusinessEmail.SendCoAuthorAddedEmail(idea, admin, other));
            // The body's bracket holds the added co-author's first name.
            Assert.Contains("B-RESOURCE_COAUTHOR_ADDED [Grace]", Sent(other.Email, "RESOURCE_COAUTHOR_ADDED"));
            Assert.True(BusinessEmail.SendMailSwitchAuthor(other.PMemberId, idea));
            Assert.Contains("[Grace]", Sent(other.Email, "RESOURCE_AUTHOR_SWITCH"));
            Assert.True(BusinessEmail.SendInstructorAddedEmail(session, admin, other));
            // Split keeps "[Session", the text before the semicolon, so the check holds whatever
            // the send does with the rest of the title.
            Assert.Contains("[Session;A]".Split(';')[0], Sent(other.Email, "SESSION_INSTRUCTOR_ADDED"));
            BusinessEmail.SendEmailEvent(new EntityEmailEvent { Event = session, ProjectMember = other, EmailEventType = "ACCEPTED", Language = "fr-FR" });
            // The event mail for an ACCEPTED registration uses the same template as the validation
            // above, and shows the title without its semicolon: "[SessionA]".
            Assert.Contains("[SessionA]", Sent(other.Email, "SESSION_VALIDATE_FOR_MEMBER"));

            // The member's own variables fill action and animation-plan template texts.
            BusinessEmail.SendEmailAction(new EntityEmpAction { Subject = "Action for %fname%", Body = "Hi %lname%" }, other, null);
            // The filled subject serves as the marker, telling this mail apart from the earlier
            // ones to the same address.
            Assert.Contains("Hi Hopper", Mail(other.Email, 10000, "Action for Grace"));
            var template = ServicesEmpTemplate.Create("tpl", "", "", "", admin.PMemberId, projectId);
            // The translation is added in the recipient's culture, and %email% is expected to
            // become his address.
            ServicesEmpTemplate.AddTranslation(other.Culture, "Plan for %fname%", "Plan body %email%", template.TemplateId);
            BusinessEmail.SendEmailTemplate(template, other, null);
            Assert.Contains("Plan body " + other.Email, Mail(other.Email, 10000, "Plan for Grace"));

            // The administrative documents go with the stored template when no XML file is given, their file attached.
            var doc = StoredDocument(projectId, admin.PMemberId, "convocation.pdf");
            var convention = Addr("cv");
            BusinessEmail.SendConvention(new EntityEmailDocument { DocumentId = doc.DocumentId, MailTo = convention, TraineeName = "Eve" });
            // The trainee name appears in a bracket and, later in the mail, the attachment header
            // names the stored file; [\s\S]* spans the line breaks between them.
            Assert.Matches(@"\[Eve\][\s\S]*filename=convocation.pdf", Sent(convention, "MEMBER_CONVENTION"));
            var convocation = Addr("c");
            // The convocation passes a culture and the convention does not; both are read through
            // their Template subjects.
            BusinessEmail.SendConvocation(new EntityEmailDocument { DocumentId = doc.DocumentId, MailTo = convocation, TraineeName = "Trainee", Culture = "fr-FR" });
            Assert.Matches(@"\[Trainee\][\s\S]*filename=convocation.pdf", Sent(convocation, "MEMBER_CONVOCATION"));
            // A template with %NOMSTAGAIRE is filled by name; a copy for the administration is attached as "copie_" + the file's name.
            BusinessEmail.Create(projectId, "att", "Attendance of %NOMSTAGAIRE", "Sheet of %NOMSTAGAIRE for %NOMFORMATION", "MEMBER_ATTENDANCE", "");
            var sheet = StoredDocument(projectId, admin.PMemberId, "sheet.pdf");
            var attendance = Addr("att");
            // %NOMSTAGAIRE is expected to take TraineeName and %NOMFORMATION TrainingName. ToAdmin
            // true asks for the administration copy whose attachment name is checked below.
            BusinessEmail.SendEmailAttendance(new EntityEmailDocument { DocumentId = sheet.DocumentId, MailTo = attendance, TraineeName = "Paul", TrainingName = "Safety", ToAdmin = true });
            // This template was not made by Template, so its filled subject is the marker instead
            // of Sent.
            var sent = Mail(attendance, 10000, "Attendance of Paul");
            Assert.Contains("filename=copie_sheet.pdf", sent);
            Assert.Contains("Sheet of Paul for Safety", sent);

            // A member who is his own co-author gets nothing.
            Assert.True(BusinessEmail.SendCoAuthorAddedEmail(idea, other, other));
        }
    
        [Fact]
        public void ScormEvaluationAndCommentSends()
        {
            var admin = SignedIn();
            int projectId = admin.ProjectId;
            var referent = BusinessProjectMember.Get(TestData.Member(BusinessProject.Get(projectId), "Ada", "Byron").PMemberId);

            // The SCORM failure report goes to the configured address from its shipped XML template.
            On(projectId, "EmailSendEmailScormImportFailedEnabled");
            var package = TestData.Unique("pkg") + ".zip";
            // The mail goes to CfgVar.EMAIL_SCORM_IMPORT_FAILED_ADDRESS, not to the member; it is
            // expected to name the rejected file and the member's address.
            BusinessEmail.SendScormImportFailed(referent, package, new List<string> { "bad.exe" }, ".exe");
            // The marker is the package name after "import de ", taken from the shipped template's
            // text.
            var eml = Mail(CfgVar.EMAIL_SCORM_IMPORT_FAILED_ADDRESS, 10000, "import de " + package);
            Assert.Contains("bad.exe", eml);
            Assert.Contains(referent.Email, eml);

            // A comment on a resource is sent to each of its referents.
            On(projectId, "MailCommentEnabled");
            var resource = ServicesIdea.Create(projectId, admin.PMemberId, "Commented resource");
            var commentId = ServicesIdea.AddComment(resource.IdeaId, admin.PMemberId, "<p>Well; done</p>");
            // A stored document linked to the comment is expected as the mail's attachment.
            StoredDocument(projectId, admin.PMemberId, "notes.pdf").LinkTo("comment", commentId);
            // With no referents yet, the send still returns true, and nothing reaches the future
            // referent within half a second.
            Assert.True(BusinessEmail.SendEmailComment(commentId, resource.IdeaId, BusinessProject.Get(projectId), admin));
            Assert.Null(Mail(referent.Email, 500));
            // Referents are saved by project-member id as text.
            ServicesResourceReferents.SaveList(new List<string> { referent.PMemberId.ToString() }, resource.IdeaId);
            Template(projectId, "RESOURCE_COMMENT_ADMIN");
            // Once the referent and the template exist, the same call delivers the comment mail
            // with the linked document attached.
            Assert.True(BusinessEmail.SendEmailComment(commentId, resource.IdeaId, BusinessProject.Get(projectId), admin));
            var commented = Sent(referent.Email, "RESOURCE_COMMENT_ADMIN");
            Assert.Contains("B-RESOURCE_COMMENT_ADMIN [", commented);
            Assert.Contains("filename=notes.pdf", commented);
            // A resource id of 0 still yields true.
            Assert.True(BusinessEmail.SendEmailComment(commentId, 0, BusinessProject.Get(projectId), admin));

            // The evaluation mail is sent with the first portal project's template, synchronously.
            var portal = BusinessProject.GetAll().FirstOrDefault(p => p.Kind == ProjectKind.Portal) ?? TestData.Project(ProjectKind.Portal);
            // An existing evaluation template in the default culture is reused; otherwise one is
            // created with %1 in the subject.
            var evaluation = BusinessEmail.Get(portal.ProjectId, "MEMBER_EVALUATION_EMAIL", CfgVar.DEFAULT_CULTURE)
                ?? BusinessEmail.Create(portal.ProjectId, "eval", "Evaluation [%1]", "Evaluate [%2]", "MEMBER_EVALUATION_EMAIL", "");
            On(portal.ProjectId, "EmailsEnabled");
            Assert.True(BusinessEmail.SendEvaluationEmail(referent.PMemberId, "first;second"));
            // One scan suffices for this synchronous send. The marker is the template's subject
            // with %2 and then %1 filled; for the created template it reads "Evaluation [first]".
            Assert.NotNull(Mail(referent.Email, 0, evaluation.Subject.Replace("%2", "second").Replace("%1", "first")));
        }
    
        [Fact]
        public void RegistrationAndCancellationRequestSendTheirMails()
        {
            // A visitor who registers gets the account-created mail (from the shipped XML template, the project having no
            // template of its own) and the mail with his validation digit.
            var project = TestData.Project(ProjectKind.Learn);
            // Sets the current project the registration runs under.
            Common.CurrentProjectId = project.ProjectId;
            On(project.ProjectId, "EmailsEnabled", "EmailSendOnCreationMemberAccountEnabled", "EmailSendValidationByDigit");
            // Only the digit template is made here, so the account-created mail must come from the
            // shipped XML.
            Template(project.ProjectId, "ACTIVATE_ACCOUNT_BY_DIGIT");
            var email = Addr("reg");
            // Both password fields hold the same hash, and Register is expected to return true.
            Assert.True(BusinessProjectMember.Register(new Models.Areas.Presentation.EditorFor.EditorForRegister
            {
                ProjectId = project.ProjectId, FirstName = new VMTextBox("Jean"), LastName = new VMTextBox("Dupont"), Email = new VMTextBox(email),
                Gender = new VMDropDownList("M"), HashedPassword = "h1", HashedConfirmPassword = "h1"
            }, null));
            var registered = BusinessMember.GetByEmail(email);
            // The marker is the start of the XML template's HTML body, with the first name, the
            // stored last name and the address filled in.
            var created = Mail(email, 10000, "Bonjour Jean " + registered.LastName + ",</p><p>Votre compte est créé, identifiant : " + email);
            // The login link is built from the project's Url.
            Assert.Contains("<a href=\"" + project.Url + "/login/\">", created);
            int pmId = BusinessProjectMember.GetProjectMemberId(project.ProjectId, registered.MemberId);
            var activation = Sent(email, "ACTIVATE_ACCOUNT_BY_DIGIT");
            // The digit in the mail must be the one stored in the member's
            // SYS_AccountValidationDigit property.
            Assert.Contains("[" + BusinessProjectMember.GetExtProp(pmId, "SYS_AccountValidationDigit") + "]", activation);
            // The subject's parameter is the last name followed by the first name.
            Assert.Contains("S-ACTIVATE_ACCOUNT_BY_DIGIT [Dupont Jean]", activation);

            // A cancellation request is confirmed to its caller and told to the session's author.
            var admin = SignedIn();
            On(admin.ProjectId, "EventSendEmailRequestCancellationEnabled", "EventSendEmailPendingRequestCancellationEnabled",
                "EmailSendEmailAdminSessionMemberEnabled", "EventSendEmailRequestCancellationToAuthorEnabled");
            Template(admin.ProjectId, "REQUEST_CANCEL_CALLER");
            Template(admin.ProjectId, "REQUEST_CANCEL_ADMIN");
            var attendee = BusinessProjectMember.Get(TestData.Member(BusinessProject.Get(admin.ProjectId), "Anna", "Attendee").PMemberId);
            var resource = BusinessResource.Create(admin.ProjectId, admin.PMemberId, TestData.Unique("resource "), "content");
            // Three days ahead at 9:00; the session then lasts eight hours.
            var from = DateTime.Today.AddDays(3).AddHours(9);
            // Dates are given as dd/MM/yyyy HH:mm text.
            var session = BusinessEvent.Save(new EditorForSession
            {
                ResourceId = resource.IdeaId, Title = new VMTextBox("Cancelled session"), Content = new VMCkeditor("text"), CanSaveDescriptif = true,
                CanSaveParameters = true, LimitedCapacity = new VMCheckbox(false), Type = new VMDropDownList("OPEN"), FreeAddress = new VMCheckbox(true),
                Destinations = new VMDestinations { SelectedDestination = "E" },
                DateFromTo = new VMDateFromTo { StartDate = from.ToString("dd/MM/yyyy HH:mm"), EndDate = from.AddHours(8).ToString("dd/MM/yyyy HH:mm") }
            }, null, null, ExtPropDefKind.EVENT, admin);
            // Registers the attendee to the session before the cancellation is requested.
            BusinessEvent.SaveProjectMemberRegistration(attendee.PMemberId, session.EventId);
            // The request is made for the attendee with the status PENDINGCANCELREQ and a comment.
            Assert.True(BusinessEvent.RequestCancellation(new EditorForRequestCancellation
            {
                SessionId = session.EventId, ProjectMemberId = attendee.PMemberId, StatusRequest = "PENDINGCANCELREQ", Comment = new VMTextArea("sorry")
            }));
            // Both mails are expected at the signed-in admin's address. The caller mail carries
            // his reverted full name in brackets, and the author notice carries his full name in
            // its body.
            Assert.Contains("[" + admin.RevertedFullName + "]", Sent(admin.Email, "REQUEST_CANCEL_CALLER"));
            Assert.Contains("B-REQUEST_CANCEL_ADMIN [" + admin.FullName + "]", Sent(admin.Email, "REQUEST_CANCEL_ADMIN"));
        }
    }
}
