/*
 * Issues, stores and completes electronic signature tokens for training-session attendance,
 * documents and free-standing requests, then emails the signing links and writes finished
 * signatures into PDFs. Before creating a token, the token methods look for a stored signature for
 * the same member and session half-day, or the same member and document. They reuse one that is
 * already signed, or else one whose token still passes ValidateToken, and only otherwise generate
 * and save a new claims token. SaveSignature later reads those claims back from the token to find
 * and disable competing signatures, encrypts the drawn image with a generated timestamp, and may
 * call a stored callback address. The decrypting and embedding methods need that same stored
 * timestamp, so record and timestamp must stay together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Net;
using System.Net.Http;
using Entities;
using Entities.Signature;
using kernel;
using kernel.Enums;
using Models.Areas.Shared.Signature;
using mltctrl;
using System.Reflection;

namespace Business.Signature
{
    public class BusinessSignature
    {
        /// <summary>
        /// Returns null when the member or session id is missing. With New set to true the reuse
        /// lookup is skipped, so a fresh token is always issued and saved beside the older records;
        /// the link-sending methods use this to re-sign. The passed entity itself receives the
        /// token and is what gets saved.
        /// </summary>
        public static EntitySignature GetSignatureTokenForSession(EntitySignature EntitySignature, Func<string, bool> ValidateToken, bool New = false)
        {
            if (!EntitySignature.ProjectMemberId.HasValue || !EntitySignature.SessionId.HasValue)
                return null;

            var signatureList = Services.Signature.ServicesSignature.GetByMemberAndSessionAndDayPart(EntitySignature.ProjectMemberId.Value, EntitySignature.SessionId.Value, EntitySignature.DayPart);

            // Signed records win over unsigned ones; among unsigned records, only one whose token
            // the supplied predicate accepts is reused, so an expired or disabled link leads to a
            // new token.
            if (signatureList.Any() && !New)
            {
                if (signatureList.Any(s => s.IsSigned))
                    return signatureList.First(s => s.IsSigned);

                if (signatureList.Any(s => ValidateToken(s.Token)))
                    return signatureList.First(s => ValidateToken(s.Token));
            }

            // These claim names are the ones SaveSignature reads back with
            // TokenGenerator.GetClaim, so renaming any of them stops older signatures from being
            // found and disabled.
            var claims = new List<KeyValuePair<string, string>>() {
                    new KeyValuePair<string, string>("SessionId", EntitySignature.SessionId.ToString()),
                    new KeyValuePair<string, string>("ProjectMemberId", EntitySignature.ProjectMemberId.ToString()),
                    new KeyValuePair<string, string>("DayPart", EntitySignature.DayPart),
                    new KeyValuePair<string, string>("SignatureType", EntitySignature.SignatureType.ToString()),
                };

            EntitySignature.Token = TokenGenerator.GenerateToken(claims, EntitySignature.ValidFrom);

            return Services.Signature.ServicesSignature.Save(EntitySignature);

        }

        /// <summary>
        /// Same reuse-or-issue flow as GetSignatureTokenForSession, keyed on member and document
        /// instead of session and half-day; returns null when either id is missing.
        /// </summary>
        public static EntitySignature GetSignatureTokenForDocument(EntitySignature EntitySignature, Func<string, bool> ValidateToken, bool New = false)
        {
            if (!EntitySignature.ProjectMemberId.HasValue || !EntitySignature.DocumentId.HasValue)
                return null;

            var signatureList = Services.Signature.ServicesSignature.GetByMemberAndDocumentId(EntitySignature.ProjectMemberId.Value, EntitySignature.DocumentId.Value);

            if (signatureList.Any() && !New)
            {
                if (signatureList.Any(s => s.IsSigned))
                    return signatureList.First(s => s.IsSigned);

                if (signatureList.Any(s => ValidateToken(s.Token)))
                    return signatureList.First(s => ValidateToken(s.Token));
            }

            var claims = new List<KeyValuePair<string, string>>() {
                    new KeyValuePair<string, string>("DocumentId", EntitySignature.DocumentId.ToString()),
                    new KeyValuePair<string, string>("ProjectMemberId", EntitySignature.ProjectMemberId.ToString()),
                    new KeyValuePair<string, string>("SignatureType", EntitySignature.SignatureType.ToString())
                };

            // DocumentType and SectionId are only added when a SessionId is present; without a
            // session they stay out of the token even if set.
            if (EntitySignature.SessionId.HasValue)
            {
                claims.Add(new KeyValuePair<string, string>("SessionId", EntitySignature.SessionId.ToString()));

                if (EntitySignature.DocumentType.HasValue)
                    claims.Add(new KeyValuePair<string, string>("DocumentType", EntitySignature.DocumentType.ToString()));
                if (EntitySignature.SectionId.HasValue)
                    claims.Add(new KeyValuePair<string, string>("SectionId", EntitySignature.SectionId.ToString()));

            }

            EntitySignature.Token = TokenGenerator.GenerateToken(claims, EntitySignature.ValidFrom);

            return Services.Signature.ServicesSignature.Save(EntitySignature);

        }

        /// <summary>
        /// Always creates a new FREE signature record for an admin-created request, with no reuse
        /// of earlier tokens. The optional member, signatory names and label become claims only
        /// when present.
        /// </summary>
        public static EntitySignature GetSignatureTokenForAny(FreeSignatureDto FreeSignatureDto)
        {
            var claims = new List<KeyValuePair<string, string>>() {
                new KeyValuePair<string, string>("CreatorId", FreeSignatureDto.CreatorId.ToString()),
                new KeyValuePair<string, string>("SignatureType", SignatureType.FREE.ToString()),
            };

            if (FreeSignatureDto.ProjectMemberId.HasValue)
                claims.Add(new KeyValuePair<string, string>("ProjectMemberId", FreeSignatureDto.ProjectMemberId.ToString()));

            if (FreeSignatureDto.SignatoryFName != null)
                claims.Add(new KeyValuePair<string, string>("SignatoryFName", FreeSignatureDto.SignatoryFName));

            if (FreeSignatureDto.SignatoryLName != null)
                claims.Add(new KeyValuePair<string, string>("SignatoryLName", FreeSignatureDto.SignatoryLName));

            if (FreeSignatureDto.Label != null)
                claims.Add(new KeyValuePair<string, string>("Label", FreeSignatureDto.Label));

            // An unset DTO date arrives as DateTime.MinValue, the default for DateTime, so it is
            // replaced with the current time; the same value goes into the token and the record.
            var validFrom = FreeSignatureDto.ValidFrom != DateTime.MinValue ? FreeSignatureDto.ValidFrom : DateTime.Now;

            // The label is stored as the record's Comment, and Callback is kept so SaveSignature
            // can request it once this token is signed.
            return Services.Signature.ServicesSignature.Save(new EntitySignature
            {
                ProjectMemberId = FreeSignatureDto.ProjectMemberId,
                ValidFrom = validFrom,
                Token = TokenGenerator.GenerateToken(claims, validFrom),
                CreatorType = SignatureCreatorType.ADMIN,
                CreatorId = FreeSignatureDto.CreatorId,
                SignatureType = SignatureType.FREE,
                Comment = FreeSignatureDto.Label,
                SignatoryFName = FreeSignatureDto.SignatoryFName,
                SignatoryLName = FreeSignatureDto.SignatoryLName,
                Callback = FreeSignatureDto.Callback
            });
        }

        /// <summary>
        /// Looks each token up and drops those with no stored record, so the result can be shorter
        /// than the input. The signature image is decrypted with the record's own timestamp; an
        /// unsigned record yields an empty string.
        /// </summary>
        public static List<SignatureDto> GetSignatureListByTokens(TokenListDto TokenListDto)
        {
            var signatures = new List<EntitySignature>();

            foreach (var token in TokenListDto.Tokens)
                if (Services.Signature.ServicesSignature.GetByToken(token) != null)
                    signatures.Add(Services.Signature.ServicesSignature.GetByToken(token));

            return signatures.Select(s => new SignatureDto()
            {
                Token = s.Token,
                DayPart = s.DayPart,
                IsSigned = s.IsSigned,
                SignatureDate = s.SignatureDate,
                UserIPAddress = s.UserIpAddress,
                Signature = s.Signature != null ? StringCipher.Decrypt(s.Signature, s.SignatureTimeStamp) : ""
            }
            ).ToList();
        }

        /// <summary>
        /// Completes signing for a token. Type, member, session, document and half-day come from
        /// the token's claims, not from the stored record.
        /// </summary>
        public static bool SaveSignature(string Token, string Data, string UserIpAddress, string comment)
        {
            var SignatureType = Utils.ToEnum<SignatureType>(TokenGenerator.GetClaim(Token, "SignatureType"));
            var ProjectMemberId = Utils.StringToNullableInt(TokenGenerator.GetClaim(Token, "ProjectMemberId"));
            var SessionId = Utils.StringToNullableInt(TokenGenerator.GetClaim(Token, "SessionId"));
            var DocId = Utils.StringToNullableInt(TokenGenerator.GetClaim(Token, "DocumentId"));
            var DayPart = TokenGenerator.GetClaim(Token, "DayPart");

            // For session types, every other record for the same member, session and half-day is
            // disabled; for convention documents, every other record for the same member and
            // document. Other types, including FREE, disable nothing. The Value reads require
            // those claims to be present for the matching type.
            var oldSignatures = new List<EntitySignature>();
            if (SignatureType == SignatureType.SESSION_LINK || SignatureType == SignatureType.SESSION_INTERFACE_TABLETTE)
                oldSignatures = Services.Signature.ServicesSignature.GetByMemberAndSessionAndDayPart(ProjectMemberId.Value, SessionId.Value, DayPart).Where(s => s.Token != Token).ToList();
            if (SignatureType == SignatureType.CONVENTION_DOCUMENT)
                oldSignatures = Services.Signature.ServicesSignature.GetByMemberAndDocumentId(ProjectMemberId.Value, DocId.Value).Where(s => s.Token != Token).ToList();

            foreach (var signature in oldSignatures)
            {
                Services.Signature.ServicesSignature.Disable(signature.Id);
            }

            // The timestamp is both stored on the record and passed to the encryption, so the
            // image can only be decrypted later with this stored pair.
            var timeStamp = Utils.GenerateTimeStamp();

            var EntityMemberSignature = new EntitySignature
            {
                Signature = StringCipher.Encrypt(Utils.CropFromBase64String(Data), timeStamp),
                UserIpAddress = UserIpAddress,
                SignatureType = SignatureType,
                SignatureTimeStamp = timeStamp,
                SignatureDate = DateTime.Now,
                IsSigned = true,
                Comment = comment,
                ProjectMemberId = ProjectMemberId,
                SessionId = SessionId,
                DocumentId = DocId,
                DayPart = string.IsNullOrWhiteSpace(DayPart) ? "" : DayPart,
                Token = Token
            };

            // The callback decision reads the stored record by token, because the callback address
            // exists only on the record saved by GetSignatureTokenForAny.
            var signed = Services.Signature.ServicesSignature.Sign(EntityMemberSignature);
            
            var EntitySignature = Services.Signature.ServicesSignature.GetByToken(Token);

            if (signed && EntitySignature.SignatureType == SignatureType.FREE && !String.IsNullOrEmpty(EntitySignature.Callback))
            {
                // The token is appended directly to the stored callback, so the stored address
                // must end exactly where the token belongs.
                var Callback = EntitySignature.Callback + EntityMemberSignature.Token;
                if (Utils.Url(Callback))
                {
                    using (var httpClient = new HttpClient())
                    {
                        try
                        {
                            // This sets the process-wide ServicePointManager protocol to TLS 1.2,
                            // which affects every later connection in the application domain, not
                            // just this client.
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                            // Blocks on the GET and does not inspect the response, so any HTTP
                            // status counts as done. Connection failures are logged and swallowed,
                            // and the method still returns the Sign result.
                            var result = httpClient.GetAsync(Callback).Result;
                        }
                        catch (Exception ex)
                        {
                            BusinessElmah.Log(ex, "Signature callback failed");
                        }
                    }
                } else
                {
                    // An address rejected by Utils.Url is logged and never requested.
                    BusinessElmah.Log(new Exception("Bad Url"), "Signature callback Bad Url");
                }
            }
            return signed;
        }

        /// <summary>
        /// Sends a link to every registration for the session with status ACCEPTED and IsAbsent
        /// false or null. A failure for one member stops the loop and is rethrown, after earlier
        /// members were already emailed.
        /// </summary>
        public static bool SendSigntureLinksToSessionParticipants(SendSessionSignatureLinkDto SendSessionSignatureLinkDto, string BaseUrl)
        {
            try
            {
                var members = BusinessEvent.GetEventRegistrationWithMemberDetails(SendSessionSignatureLinkDto.SessionId).Where(s => s.Status == "ACCEPTED" && (s.IsAbsent == false || s.IsAbsent == null));
                foreach (var member in members)
                {
                    SendSigntureLinkToSessionParticipant(SendSessionSignatureLinkDto, member.ProjectMemberId, BaseUrl);
                }
                return true;
            }
            catch (Exception ex)
            {
                BusinessElmah.Log(ex, "Failed to SendSigntureLinksToSessionParticipants");
                // Rethrown as a plain Exception carrying only the message, so callers see neither
                // the original type nor its stack trace.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Gets or reuses the session token for this member and half-day and emails its link. When
        /// the member has already signed and SignAgain is false, it returns true without sending;
        /// with SignAgain a new token is forced through New set to true.
        /// </summary>
        public static bool SendSigntureLinkToSessionParticipant(SendSessionSignatureLinkDto SendSessionSignatureLinkDto, int ProjectMemberId, string BaseUrl, bool SignAgain = false)
        {
            try
            {
                var EntityMemberSignature = new EntitySignature
                {
                    ProjectMemberId = ProjectMemberId,
                    SessionId = SendSessionSignatureLinkDto.SessionId,
                    SignatureType = SendSessionSignatureLinkDto.SignatureType,
                    CreatorType = SignatureCreatorType.CLIENT,
                    CreatorId = SendSessionSignatureLinkDto.CreatorId,
                    DayPart = SendSessionSignatureLinkDto.DayPart,
                    ValidFrom = SendSessionSignatureLinkDto.ValidFrom
                };

                var EntitySignature = GetSignatureTokenForSession(EntityMemberSignature, ValidateToken);

                if (EntitySignature.IsSigned && SignAgain == false)
                    return true;

                if (EntitySignature.IsSigned && SignAgain)
                    EntitySignature = GetSignatureTokenForSession(EntityMemberSignature, ValidateToken, true);

                var tokenUrl = BaseUrl + EntitySignature.Token;

                var Member = Services.ServicesPMember.Get(ProjectMemberId);
                var Session = Services.ServicesEvent.Get(SendSessionSignatureLinkDto.SessionId);

                // DayPart is expected as two comma-separated parts: the first is shown as the day
                // text, and the second picks the translation, "AM" giving tMorning and any other
                // value tAfternoon. A value without a comma throws IndexOutOfRangeException here.
                var dayPart = SendSessionSignatureLinkDto.DayPart.Split(',')[1] == "AM" ? BusinessResourceManager.GetStaticTranslation("tMorning") : BusinessResourceManager.GetStaticTranslation("tAfternoon");

                // The email template receives its values as one semicolon-separated string in this
                // order: full name, session title, day text, translated half-day, link. A
                // semicolon inside any value shifts the later fields.
                var Params = Member.FirstName + " " + Member.LastName + ";" + ((EntityMessage)Session).Title + ";" + SendSessionSignatureLinkDto.DayPart.Split(',')[0] + ";" + dayPart + ";" + tokenUrl;

                return SendEmailToMember(Member, Params, SendSessionSignatureLinkDto.culture, "SESSION_SIGNATURE_LINK");
            }
            catch (Exception ex)
            {
                BusinessElmah.Log(ex, "Failed to SendSigntureLinkToSessionParticipant");
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Builds, but does not send, the email payload for a document signing link;
        /// SendConventionLinkForSignature or SendConvocationLinkForSignature send it. Returns null
        /// when the member has already signed and SignAgain is false.
        /// </summary>
        public static EntityEmailDocumentSignature GenerateDocumentSignatureLink(SendDocumentSignatureLinkDto SendDocumentSignatureLinkDto, SignatureEmailConfig SignatureEmailConfig, bool SignAgain = false)
        {
            try
            {
                var EntityMemberSignature = new EntitySignature
                {
                    ProjectMemberId = SendDocumentSignatureLinkDto.ProjectMemberId,
                    DocumentId = SendDocumentSignatureLinkDto.DocumentId,
                    SessionId = SendDocumentSignatureLinkDto.SessionId,
                    SectionId = SendDocumentSignatureLinkDto.SectionId,
                    SignatureType = SendDocumentSignatureLinkDto.SignatureType,
                    CreatorType = SignatureCreatorType.CLIENT,
                    CreatorId = SendDocumentSignatureLinkDto.CreatorId,
                    ValidFrom = SendDocumentSignatureLinkDto.ValidFrom,
                    DocumentType = SendDocumentSignatureLinkDto.DocumentType,
                };

                var EntitySignature = GetSignatureTokenForDocument(EntityMemberSignature, ValidateToken);

                if (EntitySignature.IsSigned && SignAgain == false)
                {
                    return null;
                }

                if (EntitySignature.IsSigned && SignAgain)
                    EntitySignature = GetSignatureTokenForDocument(EntityMemberSignature, ValidateToken, true);

                var tokenUrl = SignatureEmailConfig.BaseUrl + EntitySignature.Token;

                var Member = Services.ServicesPMember.Get(SendDocumentSignatureLinkDto.ProjectMemberId);

                // Appends the link to the caller's config object itself, so each call with the
                // same object adds another link to its Params.
                SignatureEmailConfig.Params = SignatureEmailConfig.Params + ";" + tokenUrl;

                return new EntityEmailDocumentSignature {
                    Member = Member,
                    Params = SignatureEmailConfig.Params,
                    Culture = SignatureEmailConfig.Culture,
                    EmailTemplate = SignatureEmailConfig.EmailTemplate
                };
            }
            catch (Exception ex)
            {
                BusinessElmah.Log(ex, "Failed to SendDocumentSignatureLinkToMember");
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// True only when a record exists for the token, TokenGenerator still accepts the stored
        /// token, and the record has not been disabled by SaveSignature.
        /// </summary>
        public static bool ValidateToken(string Token)
        {
            var EntitySignature = Services.Signature.ServicesSignature.GetByToken(Token);

            if (EntitySignature != null && TokenGenerator.ValidateCurrentToken(EntitySignature.Token) && !EntitySignature.IsDisabled)
                return true;
            return false;
        }

        public static bool MemberHasSignedInSession(int ProjectMemberId, int SessionId, string DayPart)
        {
            return Services.Signature.ServicesSignature.GetByMemberAndSessionAndDayPart(ProjectMemberId, SessionId, DayPart).Any(s => s.IsSigned);
        }

        /// <summary>
        /// First throws InvalidOperationException when no signed record exists for this half-day;
        /// MemberHasSignedInSession checks that case beforehand.
        /// </summary>
        public static EntitySignature GetMemberSessionSignature(int ProjectMemberId, int SessionId, string DayPart)
        {
            return Services.Signature.ServicesSignature.GetByMemberAndSessionAndDayPart(ProjectMemberId, SessionId, DayPart).First(s => s.IsSigned);
        }

        public static List<EntitySignature> GetMemberSessionSignatures(int ProjectMemberId, int SessionId)
        {
            return Services.Signature.ServicesSignature.GetByMemberAndSession(ProjectMemberId, SessionId);
        }

        public static List<EntitySignature> GetMemberSignatures(int ProjectMemberId)
        {
            return Services.Signature.ServicesSignature.GetMemberSignatures(ProjectMemberId);
        }

        public static List<EntitySignature> GetSignaturesByCreator(int ProjectMemberId)
        {
            return Services.Signature.ServicesSignature.GetSignaturesByCreator(ProjectMemberId);
        }

        public static EntitySignature GetByToken(string Token)
        {
            return Services.Signature.ServicesSignature.GetByToken(Token);
        }

        /// <summary>
        /// Loads the template by the member's project, template code and culture, then sends
        /// synchronously. It returns true or throws: a false send result becomes an exception,
        /// which is logged and rethrown as a plain Exception.
        /// </summary>
        public static bool SendEmailToMember(EntityPMember Member, string Params, string Culture, string EmailTemplate)
        {
            try
            {
                var objEmail = BusinessEmail.Get(Member.ProjectId, EmailTemplate, Culture);

                var res = BusinessEmail.SendEmailSync(new EntityEmailAsynchrone
                {
                    To = Member.Email,
                    Subject = objEmail.Subject,
                    Body = objEmail.Body,
                    Parameters = Params,
                    Culture = Culture
                });

                if (!res)
                    throw new Exception("Failed to send signature email");

                    return res;

            }
            catch (Exception ex)
            {
                BusinessElmah.Log(ex, "Failed to send signature email");
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// The feature flag only gates the email; the client post-process hook runs in every case,
        /// receiving this method's MethodBase and the payload.
        /// </summary>
        public static void SendConventionLinkForSignature(EntityEmailDocumentSignature EntityEmailDocumentSignature)
        {
            if (FeaturesManager.Emails.Document.IsSendEmailConventionEnabled)
            {
                SendEmailToMember(EntityEmailDocumentSignature.Member, EntityEmailDocumentSignature.Params, EntityEmailDocumentSignature.Culture, EntityEmailDocumentSignature.EmailTemplate);
            }
            BusinessCommonClient.Instance.InvokeClientPostProcess(System.Reflection.MethodBase.GetCurrentMethod(), EntityEmailDocumentSignature);
        }

        public static void SendConvocationLinkForSignature(EntityEmailDocumentSignature EntityEmailDocumentSignature)
        {
            if (FeaturesManager.Emails.Document.IsSendEmailConvocationEnabled)
            {
                SendEmailToMember(EntityEmailDocumentSignature.Member, EntityEmailDocumentSignature.Params, EntityEmailDocumentSignature.Culture, EntityEmailDocumentSignature.EmailTemplate);
            }
            BusinessCommonClient.Instance.InvokeClientPostProcess(System.Reflection.MethodBase.GetCurrentMethod(), EntityEmailDocumentSignature);
        }

        /// <summary>
        /// Runs in this order: signature image, then IP and time text, then the client text hook.
        /// The first two do nothing for an unsigned token.
        /// </summary>
        public static void ReplacePlaceHolders(string Token)
        {
            EmbedSignatureInDocument(Token, "[%%SIGNATURESTUDENT%%]");
            EmbedTimeStampInDocument(Token, "[%%SIGNATURESTUDENTTIMESTAMP%%]");
            EmbedTextInDocument(Token);
        }

        /// <summary>
        /// Works on the document's storage path with ".bin" replaced by ".pdf", and edits the file
        /// only when coordinates for the placeholder are found. A record without a DocumentId
        /// throws InvalidOperationException at Value.
        /// </summary>
        public static void EmbedSignatureInDocument(string Token, string PlaceHolder)
        {
            var EntitySignature = Services.Signature.ServicesSignature.GetByToken(Token);

            if (!EntitySignature.IsSigned)
                return;

            var doc = BusinessDocument.Get(EntitySignature.DocumentId.Value);
            var signature = StringCipher.Decrypt(EntitySignature.Signature, EntitySignature.SignatureTimeStamp);

            var places = PdfParser.GetPlaceHolderCordinate(doc.StoragePath.Replace(".bin", ".pdf"), PlaceHolder);
            if (places != null)
            {
                PdfParser.replacePlaceHolderWithImage(doc.StoragePath.Replace(".bin", ".pdf"), places, signature);
            }
        }

        public static void EmbedTimeStampInDocument(string Token, string PlaceHolder)
        {
            var EntitySignature = Services.Signature.ServicesSignature.GetByToken(Token);

            if (!EntitySignature.IsSigned)
                return;

            var doc = BusinessDocument.Get(EntitySignature.DocumentId.Value);

            // The text is the signer's IP address, a space, then the date rebuilt from the stored
            // timestamp string, which double.Parse requires to be numeric.
            var timeStamp = EntitySignature.UserIpAddress + " " + Utils.GenerateDateFromTimeStamp(double.Parse(EntitySignature.SignatureTimeStamp)).ToString();

            var places = PdfParser.GetPlaceHolderCordinate(doc.StoragePath.Replace(".bin", ".pdf"), PlaceHolder);

            if (places != null)
            {
                PdfParser.replacePlaceHolderWithText(doc.StoragePath.Replace(".bin", ".pdf"), places, timeStamp, 8);
            }
        }

        /// <summary>
        /// Text substitution is left entirely to the client post-process hook registered for this
        /// method.
        /// </summary>
        public static void EmbedTextInDocument(string Token)
        {
            BusinessCommonClient.Instance.InvokeClientPostProcess(MethodBase.GetCurrentMethod(), Token);
        }
    }
}
