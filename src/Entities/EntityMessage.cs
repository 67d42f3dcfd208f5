/*
 * Describes a project message: content, status, optional parent and assigner, scheduling dates,
 * place, destination, reminder and highlight settings, and extended properties. EntityEvent
 * derives from it and maps its EventId and Type onto MessageId and EventType. GetExtPropKey
 * returns the value of the first entry whose key matches by ordinal comparison, so any duplicates
 * after it are ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Entities
{
    public class EntityMessage
    {
        public int MessageId { get; set; }
        public int ProjectId { get; set; }
        public int? ParentId { get; set; }
        public int AuthorId { get; set; }
        public int? AssignerId { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public string Status { get; set; }
        public string EventType { get; set; }
        public DateTime CreationDate { get; set; }
        /// <summary>
        /// StartDate and EndDate are non-nullable, so an unset date reads as DateTime.MinValue, and
        /// nothing here checks their order.
        /// </summary>
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string Location { get; set; }
        public bool AllowComments { get; set; }
        public string DestinationType { get; set; }
        public int DestinationId { get; set; }
        public bool ReminderOn { get; set; }
        /// <summary>
        /// ReminderUnit and ReminderValue are stored as given, and nothing here checks them against
        /// ReminderOn.
        /// </summary>
        public string ReminderUnit { get; set; }
        public int ReminderValue { get; set; }
        public bool IsHighlighted { get; set; }
        public DateTime? HighlightedFrom { get; set; }
        public DateTime? HighlightedTo { get; set; }
        public List<EntityIdeaExtProp> MessageExpPropList { get; set; } = new List<EntityIdeaExtProp>();

        /// <summary>Value of the extended property key, null when the message has none.</summary>
        public string GetExtPropKey(string key) => MessageExpPropList?.FirstOrDefault(x => x.Key == key)?.Value;
    }
}
