/*
 * Exercises the signature flow through BusinessSignature. A session, document or free request
 * yields a token whose claims name its target. SaveSignature then takes that token together with
 * an image and an IP. The tests confirm the effect through later reads: stored signature lists,
 * the member's session signatures, the edited PDF, the callback received by a local site, and the
 * SMTP pickup folder. Each test builds its own project and members through TestData and
 * SessionsEventTests, so no test depends on another's rows. Inside a test the order is fixed:
 * request a token, then save it, then check what follows from the save.
 */
using System;
using System.IO;
using System.Linq;
using Business.Signature;
using Entities;
using Entities.Signature;
using kernel;
using kernel.Enums;
using Models.Areas.Shared.Signature;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Xunit;

namespace Business.Tests
{
    /// <summary>Signatures: tokens for a session or a document, saving a signature, embedding it in the PDF, sending links.</summary>
    public class SessionsSignatureTests
    {
        /// <summary>
        /// Base64 image text used as the signature payload; after a save with a data-URI prefix,
        /// the stored signature is expected to equal this bare text, so the prefix is stripped on
        /// the way in.
        /// </summary>
        const string Png = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==";

        /// <summary>
        /// Session-link request made by a client creator. ValidFrom one minute in the past makes
        /// the token usable at once. The fixed DayPart puts every call in the same half-day slot,
        /// which the reuse assertions below depend on.
        /// </summary>
        private static EntitySignature SessionRequest(int projectMemberId, int sessionId, int creatorId) => new EntitySignature
        {
            ProjectMemberId = projectMemberId, SessionId = sessionId, DayPart = "14/12/2026,AM", SignatureType = SignatureType.SESSION_LINK,
            CreatorType = SignatureCreatorType.CLIENT, CreatorId = creatorId, ValidFrom = DateTime.Now.AddMinutes(-1)
        };

        [Fact]
        public void SessionSignatureIsRequestedSignedAndReplaced()
        {
            var member = TestData.SignedIn();
            var session = SessionsEventTests.NewSession(member, SessionsEventTests.Resource(member));
            var attendee = TestData.Member(BusinessProject.Get(member.ProjectId));

            // ValidateToken is handed in as the check applied to an existing request's token; the
            // reuse asserted below relies on the first token still passing it.
            var request = BusinessSignature.GetSignatureTokenForSession(SessionRequest(attendee.PMemberId, session.EventId, member.PMemberId), BusinessSignature.ValidateToken);
            // The session id travels inside the token as a string claim named SessionId, so it can
            // be read back without a database lookup.
            Assert.Equal(session.EventId.ToString(), TokenGenerator.GetClaim(request.Token, "SessionId"));
            Assert.True(BusinessSignature.ValidateToken(request.Token));
            Assert.False(BusinessSignature.ValidateToken("not a token"));
            // A valid request is reused; without a session there is none.
            Assert.Equal(request.Id, BusinessSignature.GetSignatureTokenForSession(SessionRequest(attendee.PMemberId, session.EventId, member.PMemberId), BusinessSignature.ValidateToken).Id);
            // A request with no SessionId (left at 0) gets null rather than a new token.
            Assert.Null(BusinessSignature.GetSignatureTokenForSession(new EntitySignature { ProjectMemberId = attendee.PMemberId }, BusinessSignature.ValidateToken));

            // Saved with a data-URI prefix. The checks below show the bare base64 stored, the
            // member marked as signed for that DayPart, and the IP recorded.
            Assert.True(BusinessSignature.SaveSignature(request.Token, "data:image/png;base64," + Png, "127.0.0.1", "present"));
            Assert.True(BusinessSignature.MemberHasSignedInSession(attendee.PMemberId, session.EventId, "14/12/2026,AM"));
            // Unknown tokens are skipped rather than failing the lookup, so Single proves that
            // exactly one of the two tokens matched.
            var stored = BusinessSignature.GetSignatureListByTokens(new TokenListDto { Tokens = new System.Collections.Generic.List<string> { request.Token, "unknown" } }).Single();
            Assert.True(stored.IsSigned);
            Assert.Equal(Png, stored.Signature);
            Assert.Equal("127.0.0.1", stored.UserIPAddress);
            // The signed request is what is returned from then on.
            Assert.Equal(request.Id, BusinessSignature.GetSignatureTokenForSession(SessionRequest(attendee.PMemberId, session.EventId, member.PMemberId), BusinessSignature.ValidateToken).Id);

            // Signing a new request disables the earlier one.
            var renewal = SessionRequest(attendee.PMemberId, session.EventId, member.PMemberId);
            // Moving ValidFrom a further minute back, together with the third argument true, leads
            // to a fresh token instead of the signed request, as the next assertion checks.
            renewal.ValidFrom = renewal.ValidFrom.AddMinutes(-1);
            var again = BusinessSignature.GetSignatureTokenForSession(renewal, BusinessSignature.ValidateToken, true);
            Assert.NotEqual(request.Token, again.Token);
            // This save has no data-URI prefix and comes from another IP. After it, the renewal is
            // the member's only session signature.
            Assert.True(BusinessSignature.SaveSignature(again.Token, Png, "127.0.0.2", null));
            Assert.Equal(new[] { again.Id }, BusinessSignature.GetMemberSessionSignatures(attendee.PMemberId, session.EventId).Select(x => x.Id));
            // The earlier token stops validating once replaced, even though it had been signed.
            Assert.False(BusinessSignature.ValidateToken(request.Token));
        }

        /// <summary>The body of a mail of the pickup folder (base64 after the headers).</summary>
        private static string Body(string eml)
        {
            // Headers end at the first blank line (CRLF CRLF), and the +4 skips that separator.
            // Removing the CRLFs joins the wrapped base64 lines so the rest of the file decodes as
            // one block.
            var body = eml.Substring(eml.IndexOf("\r\n\r\n") + 4).Replace("\r\n", "");
            return System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(body));
        }

        [Fact]
        public void SignatureLinksAreMailedToPresentParticipants()
        {
            var member = TestData.SignedIn();
            // An OPEN session, so registrations can be saved on it.
            var session = SessionsEventTests.NewSession(member, SessionsEventTests.Resource(member), "OPEN", null);
            var present = TestData.Member(BusinessProject.Get(member.ProjectId));
            var absent = TestData.Member(BusinessProject.Get(member.ProjectId));
            BusinessEvent.SaveProjectMemberRegistration(present.PMemberId, session.EventId);
            BusinessEvent.SaveProjectMemberRegistration(absent.PMemberId, session.EventId);
            // Marking the second registration absent is the only difference between the two
            // participants, and it is what keeps that member out of the mailing.
            var registration = BusinessEvent.GetEventRegistrationByEvent(absent.PMemberId, session.EventId);
            registration.IsAbsent = true;
            BusinessEvent.UpdateRegistration(registration);
            // The project's switches (EmailsEnabled on by default) are registered, then read afresh.
            Features.Instance.IsEnabled("EmailsEnabled");
            mltctrl.CacheManager<object>.Remove("CachedFeatures_" + member.ProjectId);
            // Template for SESSION_SIGNATURE_LINK in this project, with numbered placeholders; the
            // test only needs the decoded body to hold the base URL plus token right after a ' / '
            // separator.
            BusinessEmail.Create(member.ProjectId, "Signature", "Please sign", "Hello %1 / %2 / %5", "SESSION_SIGNATURE_LINK", "");
            // Mails are written as files to the SMTP pickup directory, which the test reads back
            // instead of talking to a server.
            string folder = CfgVar.Smtp.SpecifiedPickupDirectory.PickupDirectoryLocation;

            Assert.True(BusinessSignature.SendSigntureLinksToSessionParticipants(new SendSessionSignatureLinkDto
            {
                SessionId = session.EventId, DayPart = "14/12/2026,PM", SignatureType = SignatureType.SESSION_LINK, CreatorId = member.PMemberId,
                ValidFrom = DateTime.Now.AddMinutes(-1), culture = "fr-FR"
            }, "http://localhost/sign/"));

            // The present participant gets exactly one session signature request, and its token is
            // the one expected in the mail.
            var token = BusinessSignature.GetMemberSessionSignatures(present.PMemberId, session.EventId).Single().Token;
            Assert.Empty(BusinessSignature.GetMemberSessionSignatures(absent.PMemberId, session.EventId));
            // One signature mail, to the present participant; the folder's other mails are left aside.
            var mail = Assert.Single(Directory.GetFiles(folder).Select(File.ReadAllText), m => m.Contains("Please sign") && (m.Contains(present.Email) || m.Contains(absent.Email)));
            Assert.Contains("To: " + present.Email, mail);
            // The body is base64-encoded, so it is decoded before the link is searched for.
            Assert.Contains("/ http://localhost/sign/" + token, Body(mail));
        }

        [Fact]
        public void DocumentSignatureIsEmbeddedInThePdf()
        {
            var member = TestData.SignedIn();
            var document = new Document();
            // Creating the document sets its storage location and file name, from which the local
            // PDF path is derived next.
            document.Create(new EntityDocument { ProjectId = member.ProjectId, SenderId = member.PMemberId, OriginalFileName = "convention.pdf", Kind = 0 });
            // The stored file name ends in .bin; the PDF that the signature code edits sits beside
            // it with the .pdf extension.
            string pdf = PdfFiles.Local(document.StorageLocation + document.StorageFileName.Replace(".bin", ".pdf"));
            Directory.CreateDirectory(Path.GetDirectoryName(pdf));
            var builder = new PdfDocumentBuilder();
            // A4 page size in points (595 by 842).
            var page = builder.AddPage(595, 842);
            var font = builder.AddStandard14Font(Standard14Font.Helvetica);
            // The two bracketed markers are what ReplacePlaceHolders is expected to overwrite;
            // after signing, the page should hold an image and the signer's IP.
            page.AddText("Signed by: [%%SIGNATURESTUDENT%%]", 12, new UglyToad.PdfPig.Core.PdfPoint(50, 700), font);
            page.AddText("On: [%%SIGNATURESTUDENTTIMESTAMP%%]", 12, new UglyToad.PdfPig.Core.PdfPoint(50, 600), font);
            File.WriteAllBytes(pdf, builder.Build());

            // Params holds ';'-separated mail parameters. Link generation appends the base URL
            // plus token as one more parameter, which the substring below relies on.
            var config = new SignatureEmailConfig { BaseUrl = "http://localhost/doc/", Params = "Ada;Convention", Culture = "fr-FR", EmailTemplate = "CONVENTION_SIGNATURE" };
            var link = BusinessSignature.GenerateDocumentSignatureLink(new SendDocumentSignatureLinkDto
            {
                ProjectMemberId = member.PMemberId, DocumentId = document.DocumentId, SignatureType = SignatureType.CONVENTION_DOCUMENT,
                CreatorId = member.PMemberId, ValidFrom = DateTime.Now.AddMinutes(-1)
            }, config);
            // Cutting off the known 'Ada;Convention;' prefix and the base URL leaves only the
            // token.
            var token = link.Params.Substring("Ada;Convention;http://localhost/doc/".Length);
            Assert.Equal(document.DocumentId.ToString(), TokenGenerator.GetClaim(token, "DocumentId"));

            Assert.True(BusinessSignature.SaveSignature(token, "data:image/png;base64," + Png, "10.0.0.1", null));
            // Must come after SaveSignature, because the placeholders are filled from the
            // signature saved under this token.
            BusinessSignature.ReplacePlaceHolders(token);
            using (var signed = PdfDocument.Open(pdf))
            {
                // The placeholders are covered (a white box) and written over.
                Assert.Contains("10.0.0.1", signed.GetPage(1).Text);
                Assert.NotEmpty(signed.GetPage(1).GetImages());
            }
            // Once signed, no new link is made.
            Assert.Null(BusinessSignature.GenerateDocumentSignatureLink(new SendDocumentSignatureLinkDto
            {
                ProjectMemberId = member.PMemberId, DocumentId = document.DocumentId, SignatureType = SignatureType.CONVENTION_DOCUMENT, CreatorId = member.PMemberId
            }, config));
        }
    
        [Fact]
        public void FreeSignatureCallsTheCallerBackOnceSigned()
        {
            var member = TestData.SignedIn();
            // Local web site that records the requests it receives; disposing it at the end of the
            // block stops it listening.
            using (var site = new Stubs.WebSite.WebSiteStandIn())
            {
                // A free request names no session or document. Its label goes into the token as a
                // claim, and Callback is a URL prefix to which the token is appended.
                var request = BusinessSignature.GetSignatureTokenForAny(new FreeSignatureDto
                {
                    CreatorId = member.PMemberId, Label = "Loan agreement", SignatoryFName = "Ada", SignatoryLName = "Lovelace",
                    Callback = site.Url + "/signed?token="
                });
                Assert.Equal(SignatureType.FREE, request.SignatureType);
                Assert.Equal("Loan agreement", TokenGenerator.GetClaim(request.Token, "Label"));
                // Only this request is listed for the creator because the member was created for
                // this test.
                Assert.Equal(new[] { request.Id }, BusinessSignature.GetSignaturesByCreator(member.PMemberId).Select(x => x.Id));

                Assert.True(BusinessSignature.SaveSignature(request.Token, Png, "127.0.0.1", null));
                // By the time SaveSignature returns, the site has received exactly one GET, made
                // of the callback path plus the token.
                Assert.Equal(new[] { "GET /signed?token=" + request.Token }, site.Requests);
            }
            // A token nobody asked for signs nothing.
            var stray = TokenGenerator.GenerateToken(new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>
            {
                new System.Collections.Generic.KeyValuePair<string, string>("SignatureType", "FREE")
            }, DateTime.Now);
            // The stray token is well-formed and claims type FREE, yet no stored request matches
            // it, so the save is refused.
            Assert.False(BusinessSignature.SaveSignature(stray, Png, "127.0.0.1", null));
        }
    }
}
