/*
 * Holds one member's registration to an event message: status, optional section and assigner,
 * attendance data, flags for sent documents, and a cancellation request with its status and
 * comments. The nullable flags and ids stay null until set, which is distinct from false or 0.
 * Nothing here checks the Status or RequestCancellationStatus values.
 */
using System;

namespace Entities
{
    public class EntityEventRegistration
    {
        public int EventRegistrationId { get; set; }
        public int MessageId { get; set; }
        public int ProjectMemberId { get; set; }
        public int? SectionId { get; set; }
        public int? AssignerId { get; set; }
        public string Status { get; set; }
        public bool? IsAbsent { get; set; }
        public string AttendanceComment { get; set; }
        public bool? AttendanceSent { get; set; }
        public bool? ConventionSent { get; set; }
        public bool? ConvocationSent { get; set; }
        public int? RequestCancellationCallerId { get; set; }
        public string RequestCancellationComment { get; set; }
        public string RequestCancellationStatus { get; set; }
        public string ValidateCancellationComment { get; set; }
        public DateTime? _CreationDate { get; set; }
    }
}
