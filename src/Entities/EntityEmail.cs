/*
 * An email template of a project, found by its external id. It holds the sender, recipients,
 * subject, body, parameters and attachments, and the SMTP host, port and credentials used to send
 * it.
 */
using System.Collections.Generic;

namespace Entities
{
    public class EntityEmail
    {
        public int Id { get; set; }
        public int ProjectId { get; set; }
        public string ExternalId { get; set; }
        public string Title { get; set; }
        public string Context { get; set; }
        public string Informations { get; set; }
        public bool Visible { get; set; }
        public string FromAddress { get; set; }
        public string FromName { get; set; }
        public string To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public string Parameters { get; set; }
        public string Attachment { get; set; }
        /// <summary>
        /// Several named attachments, kept beside the single Attachment string.
        /// </summary>
        public Dictionary<string, string> Attachments { get; set; }
        public string CustomAttachmentFileName { get; set; }
        /// <summary>
        /// Has no default here, whereas EntityEmailAsynchrone sets a separator pattern.
        /// </summary>
        public string DefaultSplit { get; set; }
        public string SmtpHost { get; set; }
        public int SmtpPort { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}
