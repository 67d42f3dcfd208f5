/*
 * One session row: ids of the session, resource and author, registration counts against capacity,
 * optional place and promotion, display texts, dates and kind.
 */
using System;
using kernel.Enums;

namespace Models.Areas.BackOffice
{
    public class VMSessionItem
    {
        public int SessionId { get; set; }
        public int ResourceId { get; set; }
        public int AuthorId { get; set; }
        public int Capacity { get; set; }
        public int NumberRegistration { get; set; }
        public int NumberAllRegistration { get; set; }
        /// <summary>
        /// An int, unlike the bool IsPromotionInstructor below.
        /// </summary>
        public int CurrentMemberIsInstructor { get; set; }
        /// <summary>
        /// The three ids below are nullable, so a session row can exist with no place or promotion.
        /// </summary>
        public int? PlaceId { get; set; }
        public int? PromotionId { get; set; }
        public int? PromotionResourceId { get; set; }
        public string ExternalId { get; set; }
        public string ResourceTitle { get; set; }
        public string AuthorName { get; set; }
        public string Location { get; set; }
        public string HideFromPlanningValue { get; set; }
        public string Color { get; set; }
        public string EventType { get; set; }
        public string PromotionTitle { get; set; }
        public string PromotionType { get; set; }
        public string Instructors { get; set; }
        public string Format { get; set; }
        public string ToolUsed { get; set; }
        /// <summary>
        /// CreationDate is kept apart from the StartDate and EndDate that bound the session.
        /// </summary>
        public DateTime CreationDate { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public bool IsPromotionInstructor { get; set; }
        public SessionKind Kind { get; set; }
    }
}
