/*
 * Data carried by signature requests and answers: a free signature, a link for a document or
 * section, a link for a session day part, the state of one signature, a list of tokens, and the
 * mail settings of a link. Every request type names its creator and the date from which the
 * signature is valid.
 */
using System;
using System.Collections.Generic;
using kernel.Enums;

namespace Models.Areas.Shared.Signature
{
    /// <summary>Request for a free signature (no session nor document), signed by the named person.</summary>
    public class FreeSignatureDto
    {
        /// <summary>
        /// Nullable, unlike the member id of the other requests; the signatory is also given by
        /// first and last name.
        /// </summary>
        public int? ProjectMemberId { get; set; }
        public int CreatorId { get; set; }
        public string Label { get; set; }
        public string SignatoryFName { get; set; }
        public string SignatoryLName { get; set; }
        public string Callback { get; set; }
        public DateTime ValidFrom { get; set; }
    }

    public class SendDocumentSignatureLinkDto
    {
        public int ProjectMemberId { get; set; }
        /// <summary>
        /// Document, its type, session and section are each nullable; only the member, signature
        /// type, creator and date are required.
        /// </summary>
        public int? DocumentId { get; set; }
        public DocumentType? DocumentType { get; set; }
        public int? SessionId { get; set; }
        public int? SectionId { get; set; }
        public SignatureType SignatureType { get; set; }
        public int CreatorId { get; set; }
        public DateTime ValidFrom { get; set; }
    }

    public class SendSessionSignatureLinkDto
    {
        public int SessionId { get; set; }
        /// <summary>Day and part of day, as "date,AM" or "date,PM".</summary>
        public string DayPart { get; set; }
        public SignatureType SignatureType { get; set; }
        public int CreatorId { get; set; }
        public DateTime ValidFrom { get; set; }
        /// <summary>
        /// Lowercase name, unlike Culture in SignatureEmailConfig.
        /// </summary>
        public string culture { get; set; }
    }

    public class SignatureDto
    {
        public string Token { get; set; }
        public string DayPart { get; set; }
        public bool IsSigned { get; set; }
        /// <summary>
        /// Nullable, so it has no value while IsSigned is false.
        /// </summary>
        public DateTime? SignatureDate { get; set; }
        public string UserIPAddress { get; set; }
        /// <summary>
        /// The signature held as a string, next to the IP address it was recorded from.
        /// </summary>
        public string Signature { get; set; }
    }

    public class TokenListDto
    {
        public List<string> Tokens { get; set; }
    }

    /// <summary>Mail settings of a signature link: link base, template code, culture and template parameters.</summary>
    public class SignatureEmailConfig
    {
        public string BaseUrl { get; set; }
        public string EmailTemplate { get; set; }
        public string Culture { get; set; }
        public string Params { get; set; }
    }
}
