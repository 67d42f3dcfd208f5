/*
 * An email queued to be sent later, with its recipients, content, culture and attachments.
 */
using System.Collections.Generic;

namespace Entities
{
    public class EntityEmailAsynchrone
    {
        /// <summary>
        /// Null when the mail belongs to no project.
        /// </summary>
        public int? ProjectId { get; set; }
        public string To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public string Parameters { get; set; }
        public string Culture { get; set; }
        public string Attachment { get; set; }
        /// <summary>
        /// Several named attachments, kept beside the single Attachment string;
        /// CustomAttachementFileName is its own field.
        /// </summary>
        public Dictionary<string, string> Attachments { get; set; }
        public string CustomAttachementFileName { get; set; }
        /// <summary>Regex that splits To into recipients (the batch send's separators by default).</summary>
        public string DefaultSplit { get; set; } = "[\\f\\n\\r,;]";
    }
}
