/*
 * Holds one signature request, identified by its token, with its type, its creator, optional links
 * to a project member, session, document and section, and the signing details recorded once it is
 * signed.
 */
using System;
using kernel.Enums;

namespace Entities.Signature
{
    /// <summary>A signature request (token) and, once signed, the encrypted signature image.</summary>
    public class EntitySignature
    {
        public int Id { get; set; }
        public string Token { get; set; }
        public SignatureType SignatureType { get; set; }
        public SignatureCreatorType CreatorType { get; set; }
        public int CreatorId { get; set; }
        public int? ProjectMemberId { get; set; }
        public int? SessionId { get; set; }
        public int? DocumentId { get; set; }
        public int? SectionId { get; set; }
        /// <summary>
        /// The enum is nullable, so a request can name no document type.
        /// </summary>
        public DocumentType? DocumentType { get; set; }
        public string DayPart { get; set; }
        public DateTime ValidFrom { get; set; }
        public bool IsSigned { get; set; }
        public bool IsDisabled { get; set; }
        public string Signature { get; set; }
        /// <summary>
        /// Nullable, unlike ValidFrom, so an unsigned request can carry no signature date.
        /// </summary>
        public DateTime? SignatureDate { get; set; }
        public string SignatureTimeStamp { get; set; }
        public string UserIpAddress { get; set; }
        public string Comment { get; set; }
        public string Callback { get; set; }
        public string SignatoryFName { get; set; }
        public string SignatoryLName { get; set; }
    }
}
