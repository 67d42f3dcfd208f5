/*
 * Checks the business layer's PDF and member-document features end to end: each test signs in a
 * member through TestData, builds a request, lets the Business, Services or Signature classes
 * write the file, and reads the words back with PdfPig to compare them. PdfText, Pages and Pdf are
 * small builders shared by every test. Session creates a dated conversation event for the
 * convocation and sign-up sheet tests. Documents are checked by their stored file, their code,
 * their target member and their privacy flag, and some by their id across repeated calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Entities;
using kernel.Enums;
using Xunit;

namespace Business.Tests
{
    public class ResourcesDocumentTests
    {
        /// <summary>
        /// Opens the file after turning backslashes into forward slashes and joins the words of
        /// every page with single spaces. Assertions therefore compare the word sequence, not the
        /// layout: two paragraphs such as "Page" and "deux" come back as "Page deux".
        /// </summary>
        static string PdfText(string path)
        {
            using (var pdf = UglyToad.PdfPig.PdfDocument.Open(path.Replace('\\', '/')))
                return string.Join(" ", pdf.GetPages().SelectMany(p => p.GetWords()).Select(w => w.Text));
        }

        /// <summary>
        /// Reads the arguments in groups of three (html, key, value), and each group becomes one
        /// page with a one-entry replacement dictionary. The count is Length / 3 in integer
        /// division, so 6 arguments give 2 pages and a seventh, incomplete group would be dropped.
        /// </summary>
        static List<Tuple<string, Dictionary<string, string>>> Pages(params string[] htmlKeyValue) =>
            Enumerable.Range(0, htmlKeyValue.Length / 3).Select(i => Tuple.Create(htmlKeyValue[3 * i],
                new Dictionary<string, string> { { htmlKeyValue[3 * i + 1], htmlKeyValue[3 * i + 2] } })).ToList();

        /// <summary>
        /// Fills a request where the member is both sender and target, with a fixed file name and
        /// the given code. The constraint lets the same builder serve EntityDocumentPdf and its
        /// convention and certificate subtypes, which need a parameterless constructor here.
        /// </summary>
        static T Pdf<T>(EntityPMember member, string code, List<Tuple<string, Dictionary<string, string>>> pages) where T : EntityDocumentPdf, new() =>
            new T { ProjectId = member.ProjectId, SenderId = member.PMemberId, OriginalFileName = "doc.pdf", TargetProjectMemberId = member.PMemberId, Code = code, PagesAndKeys = pages };

        /// <summary>
        /// Create's return value is passed to a second Event constructor, and the start and end are
        /// set on that object. Update then saves the dates, and MessageId is returned as the event
        /// id used for registrations and sheets.
        /// </summary>
        static int Session(EntityPMember author, string title, DateTime start, DateTime end)
        {
            var session = new kernel.Event(new kernel.Event().Create(author.ProjectId, author.PMemberId, title, "", false, "", 0, MessageType.ConversationEvent));
            session.StartDate = start;
            session.EndDate = end;
            session.Update();
            return session.MessageId;
        }

        [Fact]
        public void CreateAndAssignPdfBuildsTheMembersDocumentAndRegeneratesIt()
        {
            // The whole flow uses one member: create, regenerate under the same code, make an
            // attendance certificate, then delete.
            var member = TestData.SignedIn();
            var pdf = Pdf<EntityDocumentPdf>(member, "C1", Pages("<p>Bonjour [NAME]</p>", "[NAME]", "Ada", "<p>Page [P]</p>", "[P]", "deux"));
            pdf.IsPrivate = true;
            pdf.SetAvailable = true;
            // The request asks for a private document, but the created one is not private. Its
            // file holds both pages' html with each key replaced by its value.
            var doc = BusinessDocument.CreateAndAssignPdf(pdf);
            Assert.Equal(member.PMemberId, doc.TargetProjectMemberId);
            Assert.False(doc.IsPrivate);
            Assert.True(doc.FileSize > 0);
            Assert.Equal("Bonjour Ada Page deux", PdfText(doc.StoragePath));

            // A second request with code "C1" and Regenerate set resolves to the same document id.
            // The file at the first document's StoragePath is rewritten, which is why its text now
            // shows the new value.
            var again = Pdf<EntityDocumentConvention>(member, "C1", Pages("<p>Bonjour [NAME]</p>", "[NAME]", "Grace"));
            again.Regenerate = true;
            Assert.Equal(doc.DocumentId, BusinessPdfDocument.GenerateConventionSheet(again).DocumentId);
            Assert.Equal("Bonjour Grace", PdfText(doc.StoragePath));

            string events = null;
            // The [EVENTS] value of the page is handed back through the ref argument as well as
            // written into the certificate.
            var certificate = BusinessPdfDocument.GenerateAttendanceCertificate(Pdf<EntityDocumentAttendanceCertificate>(member, "C2", Pages("<p>Present [EVENTS]</p>", "[EVENTS]", "le 2 mars")), ref events);
            Assert.Equal("le 2 mars", events);
            Assert.Equal("Present le 2 mars", PdfText(certificate.StoragePath));

            // Delete removes the stored file and the record, so the lookup by code and member
            // finds nothing afterwards.
            Assert.True(BusinessDocument.Delete(doc));
            Assert.False(File.Exists(doc.StoragePath.Replace('\\', '/')));
            Assert.Null(BusinessDocument.GetByUserCode("C1", member.PMemberId));
        }

        [Fact]
        public void HtmlToPdfWithFooterAndLandscape()
        {
            TestData.SignedIn();
            // The footer text passed to BuildPdfDocument is part of the text layer, after the
            // body.
            Assert.Equal("Attestation Pied de page", PdfText(BusinessPdfDocument.BuildPdfDocument("<h1>Attestation</h1>", "a.pdf", "Pied de page", 300)));
            // The page's own key "[Y]" never appears in its html. The "[X]" replacement comes from
            // the request's Dictionary, so both sources of keys are applied.
            var pdf = new EntityDocumentPdf { OriginalFileName = "b.pdf", LandScape = true, Dictionary = new Dictionary<string, string> { { "[X]", "valeur" } } };
            pdf.PagesAndKeys = Pages("<p>[X]</p>", "[Y]", "");
            string converted = BusinessPdfDocument.ConvertHtml2PDF(pdf);
            Assert.Equal("valeur", PdfText(converted));
            // Landscape is checked by the first page being wider than it is high.
            using (var file = UglyToad.PdfPig.PdfDocument.Open(converted))
                Assert.True(file.GetPage(1).Width > file.GetPage(1).Height);
        }

        [Fact]
        public void CertificateFillsThePdfTemplateOfAPassedResource()
        {
            // A Learn project, with a published resource whose certificate is generated from a PDF
            // template.
            var member = TestData.SignedIn(ProjectKind.Learn);
            var resource = BusinessResource.Create(member.ProjectId, member.PMemberId, "Cours", "");
            BusinessResource.PublishOrUnpublish(resource.IdeaId, true);
            // The template: a PDF whose %1 and %2 receive the parameters, in the site's e-mail folder.
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "xml", "email");
            // The template is written into the application's base directory, overwriting any copy
            // left from an earlier run.
            Directory.CreateDirectory(folder);
            File.Copy(BusinessPdfDocument.BuildPdfDocument("<p>Certifie que %1 a suivi le %2</p>", "t.pdf", null, 0), Path.Combine(folder, "certificate.pdf"), true);
            var values = new List<object> { "Ada Lovelace", "01/02/2026" };

            // Before the resource is assigned to the member, no certificate is generated and the
            // call returns null.
            Assert.Null(BusinessDocument.GenerateCertificate(member.PMemberId, resource.IdeaId, "Certificat", values));
            Assert.True(BusinessAssignedResource.AssignToProjectMember(resource.IdeaId, member.PMemberId));
            // Assigning the resource and marking it "passed" at 100 is not enough on its own; the
            // SYS_CERTIFICATE property is what allows the certificate.
            BusinessAssignedResource.Update(BusinessAssignedResource.Get(member.PMemberId, resource.IdeaId).IdeaAsgnId, "passed", 100);
            // Only a resource that gives a certificate has one made.
            Assert.Null(BusinessDocument.GenerateCertificate(member.PMemberId, resource.IdeaId, "Certificat", values));
            BusinessResource.SetOrDropExtProp("SYS_CERTIFICATE", "true", resource.IdeaId);
            int? id = BusinessDocument.GenerateCertificate(member.PMemberId, resource.IdeaId, "Certificat", values);
            // The values are drawn on white boxes over %1 and %2, which stay in the text layer.
            string text = PdfText(BusinessDocument.Get(id.Value).StoragePath);
            Assert.Contains("Ada Lovelace", text);
            Assert.Contains("01/02/2026", text);
            // A second call for the same member and resource returns the same document id instead
            // of making another document.
            Assert.Equal(id, BusinessDocument.GenerateCertificate(member.PMemberId, resource.IdeaId, "Certificat", values));
        }

        [Fact]
        public void SignatureAndTimeStampAreWrittenOverTheirPlaceholders()
        {
            var member = TestData.SignedIn();
            // The page's only key is "-", which does not occur in the html, so both signature
            // placeholders reach the PDF unchanged and can be replaced later.
            var doc = BusinessDocument.CreateAndAssignPdf(Pdf<EntityDocumentPdf>(member, "S", Pages("<p>Signature [%%SIGNATURESTUDENT%%]</p><p>Le [%%SIGNATURESTUDENTTIMESTAMP%%]</p>", "-", "")));
            string token = TestData.Unique("tok"), stamp = "1767225600";
            // Base64 image data that is sent as a data URI in the signature.
            const string png = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==";
            // Save links the token to the member and the document. Sign then supplies the
            // signature, encrypted with the time stamp string as Encrypt's second argument,
            // together with the stamp and the signer's IP address.
            Services.Signature.ServicesSignature.Save(new Entities.Signature.EntitySignature { Token = token, ProjectMemberId = member.PMemberId, DocumentId = doc.DocumentId });
            Services.Signature.ServicesSignature.Sign(new Entities.Signature.EntitySignature
            {
                Token = token, Signature = kernel.StringCipher.Encrypt("data:image/png;base64," + png, stamp), SignatureTimeStamp = stamp, UserIpAddress = "10.1.2.3"
            });

            // The document is found from the token alone, and its placeholders are replaced in the
            // stored file.
            Signature.BusinessSignature.ReplacePlaceHolders(token);

            // The placeholders stay in the text layer, under the white boxes the signature and time stamp are drawn on.
            Assert.Contains("10.1.2.3", PdfText(doc.StoragePath));
            // The signature is drawn as the one image on the first page.
            using (var file = UglyToad.PdfPig.PdfDocument.Open(doc.StoragePath.Replace('\\', '/')))
                Assert.Single(file.GetPage(1).GetImages());
        }

        [Fact]
        public void UploadedAndVirtualCertificatesOfAMemberAndMadePublic()
        {
            var member = TestData.SignedIn(ProjectKind.Learn);
            // A member upload is coded "PMDocument_Code_Personnal_", which identifies the uploaded
            // document among the member's documents.
            var uploaded = BusinessDocument.UploadDocumentAndAssign(member.PMemberId, UploadTargetKind.ProjectMember, "cv.pdf", 1200, true);
            Assert.Equal("PMDocument_Code_Personnal_", uploaded.Code);

            // A passed resource that gives a certificate adds one to the member's documents, once.
            var resource = BusinessResource.Create(member.ProjectId, member.PMemberId, "Secourisme", "");
            BusinessResource.PublishOrUnpublish(resource.IdeaId, true);
            BusinessResource.SetOrDropExtProp("SYS_CERTIFICATE", "true", resource.IdeaId);
            Assert.True(BusinessAssignedResource.AssignToProjectMember(resource.IdeaId, member.PMemberId));
            // "completed" at 100 counts as finished here, as "passed" does in the certificate
            // test.
            BusinessAssignedResource.Update(BusinessAssignedResource.Get(member.PMemberId, resource.IdeaId).IdeaAsgnId, "completed", 100);
            var documents = BusinessDocument.GetVirtualCertificates(member.PMemberId);
            // The virtual certificate's file name is built from "Certificate_", the resource title
            // and a suffix, and it is the only document besides the upload.
            Assert.Equal("Certificate_Secourisme_AL.pdf", documents.Single(d => d.DocumentId != uploaded.DocumentId).OriginalFileName);
            // A second call still yields two documents: the certificate is not added again.
            Assert.Equal(2, BusinessDocument.GetVirtualCertificates(member.PMemberId).Count);
            // A null member id gives an empty list, not an error.
            Assert.Empty(BusinessDocument.GetVirtualCertificates(null));

            // The session's certificate becomes visible to the member.
            var certificate = BusinessDocument.CreateAndAssign(new EntityDocument
            {
                ProjectId = member.ProjectId, TargetProjectMemberId = member.PMemberId, Code = "PMDocument_Code_CERTIFICATE_SPOC_SESSION_SECTION_77", IsPrivate = true
            });
            // The section id 77 matches the suffix of the document code, and the document's
            // privacy flag is cleared.
            Assert.True(BusinessDocument.SetPublic((int)DocumentType.CERTIFICATE, member.PMemberId, 77, 0, null));
            Assert.False(BusinessDocument.Get(certificate.DocumentId).IsPrivate);
            // With member 0 and a last argument that is not valid JSON, SetPublic returns false.
            Assert.False(BusinessDocument.SetPublic((int)DocumentType.CERTIFICATE, 0, 77, 0, "not json"));
        }

        [Fact]
        public void PersonalDataExportOfAMember()
        {
            var member = TestData.SignedIn();
            // The export is a spreadsheet whose text contains "Workbook" and the member's email
            // address.
            string sheet = BusinessDocument.GenerateRGPDDocument(member.MemberId).ToString();
            Assert.Contains("Workbook", sheet);
            Assert.Contains(member.Email, sheet);
        }

        [Fact]
        public void SignUpSheetOfASessionListsItsAcceptedMembers()
        {
            var member = TestData.SignedIn();
            var grace = TestData.Member(BusinessProject.Get(member.ProjectId), "Grace", "Hopper");
            var alan = TestData.Member(BusinessProject.Get(member.ProjectId), "Alan", "Turing");
            // The session spans two days, so the sheet gets one column per day.
            int eventId = Session(member, "Atelier", new DateTime(2026, 3, 2, 9, 0, 0), new DateTime(2026, 3, 3, 17, 0, 0));
            // Only the ACCEPTED registration is listed; the PENDING member is missing from the
            // sheet text.
            Services.ServicesEvent.ManageRegistration(grace.PMemberId, "ACCEPTED", eventId, member.PMemberId);
            Services.ServicesEvent.ManageRegistration(alan.PMemberId, "PENDING", eventId, member.PMemberId);
            // The expected text is the title and the date range, then the "Nom" header with one
            // column per day, then each member as last name then first name.
            Assert.Equal("Atelier 02/03/2026 09:00 - 03/03/2026 17:00 Nom 02/03/2026 03/03/2026 Hopper Grace", PdfText(BusinessEvent.GenerateRegistrationSheet(eventId)));
        }

        [Fact]
        public void ConvocationListsTheTraineesSessionsAndIsGivenToHim()
        {
            var member = TestData.SignedIn();
            var trainee = TestData.Member(BusinessProject.Get(member.ProjectId), "Grace", "Hopper");
            // The stored gender value "Mademoiselle" is printed as "Madame" in the convocation, as
            // the last assertion shows.
            BusinessProjectMember.SetExtProp("Gender", "Mademoiselle", trainee.PMemberId);
            var days = new List<EntityMessage>();
            // The later day is created first, so the day order in the output can only come from
            // sorting by date.
            foreach (var day in new[] { 3, 2 })
            {
                int id = Session(member, "Jour du " + day, new DateTime(2026, 3, day, 9, 0, 0), new DateTime(2026, 3, day, 12, 0, 0));
                // The "distancing" format is what makes "en ligne" appear in the events HTML.
                BusinessEvent.SetExtProp("SYS_Format", "distancing", id);
                Services.ServicesEvent.ManageRegistration(trainee.PMemberId, "ACCEPTED", id, member.PMemberId);
                days.Add(Services.ServicesMessage.Get(id));
            }

            string events = null;
            // The generated [EVENTS] HTML is returned through the ref argument and also
            // substituted into the document.
            var doc = BusinessPdfDocument.GenerateConvocationSheet(new EntityDocumentConvocation
            {
                ProjectId = member.ProjectId, ProjectMemberId = member.PMemberId, SessionId = days[0].MessageId, Title = "Atelier", FileName = "c.pdf",
                Html = "<p>[GENDER] [TRAINEEFULLNAME] : [SESSIONNAME]</p>[EVENTS]", Trainee = trainee, Sessions = days, SetAvailable = true
            }, ref events);

            // Sessions in date order, one heading per day, online.
            Assert.StartsWith("<p><strong>Jour 1 : Jour du 2</strong></p><p>Date : Le <strong>02/03/2026</strong>", events);
            Assert.Contains("Jour 2 : Jour du 3", events);
            Assert.Contains("en ligne", events);
            // The code is the convocation prefix followed by SessionId, here the id of the first
            // session created, not of the first day.
            Assert.Equal("PMDocument_Code_CONVOCATION_SPOC_SESSION_SECTION_" + days[0].MessageId, doc.Code);
            Assert.Equal(trainee.PMemberId, doc.TargetProjectMemberId);
            // The document is given to the trainee and made visible to him, not to the member who
            // asked for it.
            Assert.False(doc.IsPrivate);
            Assert.StartsWith("Madame Grace Hopper : Atelier Jour 1 : Jour du 2", PdfText(doc.StoragePath));
        }
    }
}
