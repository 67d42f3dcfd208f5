/*
 * Stores signature requests of project members, each identified by its token, and records their
 * signing. Save inserts a request, with its enum fields as integers, and returns it through Get.
 * Sign later finds the request by token and writes the signature, date, timestamp and IP address;
 * a null comment keeps the stored one. Disable sets a flag rather than deleting. Every list query
 * and Sign skip disabled requests, while Get and GetByToken still return them.
 */
using System.Collections.Generic;
using Entities.Signature;

namespace Services.Signature
{
    /// <summary>
    /// Signature requests (one token each) of project members for sessions, documents or free use, and their signing.
    /// </summary>
    public static class ServicesSignature
    {
        /// <summary>
        /// Columns are renamed to fit EntitySignature, for example signature_id as id and pm_id as
        /// project_member_id.
        /// </summary>
        const string Select =
            "select s.signature_id as id, s.pm_id as project_member_id, s.session_id, s.section_id, s.document_id, s.document_type, s.day_part, s.token, " +
            "s.signature_type, s.creator_type, s.creator_id, s.comment, s.signatory_fname, s.signatory_lname, s.callback, s.valid_from, " +
            "s.is_signed, s.is_disabled, s.signature, s.signature_date, s.signature_time_stamp, s.user_ip_address from Signature s";

        public static EntitySignature Get(int id) => Db.First<EntitySignature>(Select + " where s.signature_id = @id", new { id });

        /// <summary>
        /// Unlike the list queries, this does not leave out disabled requests.
        /// </summary>
        public static EntitySignature GetByToken(string token) => Db.First<EntitySignature>(Select + " where s.token = @token", new { token });

        /// <summary>
        /// coalesce makes a null and an empty day part equal, so a null dayPart also matches rows
        /// whose day_part is ''.
        /// </summary>
        public static List<EntitySignature> GetByMemberAndSessionAndDayPart(int projectMemberId, int sessionId, string dayPart) =>
            Db.Query<EntitySignature>(Select + " where s.pm_id = @projectMemberId and s.session_id = @sessionId and coalesce(s.day_part, '') = coalesce(@dayPart, '') " +
                "and not s.is_disabled order by s.signature_id", new { projectMemberId, sessionId, dayPart });

        public static List<EntitySignature> GetByMemberAndSession(int projectMemberId, int sessionId) =>
            Db.Query<EntitySignature>(Select + " where s.pm_id = @projectMemberId and s.session_id = @sessionId and not s.is_disabled order by s.signature_id",
                new { projectMemberId, sessionId });

        /// <summary>
        /// Requests of the member for the document, leaving out disabled ones, lowest id first.
        /// </summary>
        public static List<EntitySignature> GetByMemberAndDocumentId(int projectMemberId, int documentId) =>
            Db.Query<EntitySignature>(Select + " where s.pm_id = @projectMemberId and s.document_id = @documentId and not s.is_disabled order by s.signature_id",
                new { projectMemberId, documentId });

        /// <summary>
        /// Newest requests first, by signature_id descending.
        /// </summary>
        public static List<EntitySignature> GetMemberSignatures(int projectMemberId) =>
            Db.Query<EntitySignature>(Select + " where s.pm_id = @projectMemberId and not s.is_disabled order by s.signature_id desc", new { projectMemberId });

        /// <summary>
        /// Filters on creator_id, so this lists the requests the given project member created, not
        /// those addressed to them.
        /// </summary>
        public static List<EntitySignature> GetSignaturesByCreator(int projectMemberId) =>
            Db.Query<EntitySignature>(Select + " where s.creator_id = @projectMemberId and not s.is_disabled order by s.signature_id desc", new { projectMemberId });

        /// <summary>Stores a new signature request and returns it as stored.</summary>
        public static EntitySignature Save(EntitySignature signature)
        {
            // Enums are stored as integers. DocumentType stays nullable, so a request without a
            // document type stores null.
            var id = Db.Scalar<int>(
                "insert into Signature (pm_id, session_id, section_id, document_id, document_type, day_part, token, signature_type, creator_type, creator_id, " +
                "comment, signatory_fname, signatory_lname, callback, valid_from) values (@ProjectMemberId, @SessionId, @SectionId, @DocumentId, @DocumentType, " +
                "@DayPart, @Token, @SignatureType, @CreatorType, @CreatorId, @Comment, @SignatoryFName, @SignatoryLName, @Callback, @ValidFrom) returning signature_id",
                new
                {
                    signature.ProjectMemberId,
                    signature.SessionId,
                    signature.SectionId,
                    signature.DocumentId,
                    DocumentType = (int?)signature.DocumentType,
                    signature.DayPart,
                    signature.Token,
                    SignatureType = (int)signature.SignatureType,
                    CreatorType = (int)signature.CreatorType,
                    signature.CreatorId,
                    signature.Comment,
                    signature.SignatoryFName,
                    signature.SignatoryLName,
                    signature.Callback,
                    signature.ValidFrom
                });
            // The request is read back, so columns not inserted show whatever the table holds for
            // them.
            return Get(id);
        }

        /// <summary>Records the signature on the request holding the same token; false when no enabled request has it.</summary>
        public static bool Sign(EntitySignature signature) =>
            Db.Execute("update Signature set is_signed = true, signature = @Signature, signature_date = @SignatureDate, signature_time_stamp = @SignatureTimeStamp, " +
                "user_ip_address = @UserIpAddress, comment = coalesce(@Comment, comment) where token = @Token and not is_disabled",
                new
                {
                    signature.Signature,
                    signature.SignatureDate,
                    signature.SignatureTimeStamp,
                    signature.UserIpAddress,
                    signature.Comment,
                    signature.Token
                }) > 0;

        /// <summary>
        /// The row stays. is_disabled hides it from the list queries and from Sign, whose update
        /// then matches nothing and returns false.
        /// </summary>
        public static void Disable(int id) => Db.Execute("update Signature set is_disabled = true where signature_id = @id", new { id });
    }
}
