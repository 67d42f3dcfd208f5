/*
 * Data holder for one row of a resource's assignment list. Only some of its fields are nullable.
 */
using System;

namespace Socle.Contract.ResourceTrainingBlock
{
    /// <summary>
    /// One member's assignment to a resource, as listed for the resource.
    /// </summary>
    public class ShortResourceTrainingForProjectMemberDTO
    {
        public int? ProjectMemberId { get; set; }
        public string FullName { get; set; }
        public string Entity { get; set; }
        public DateTime? AssignDate { get; set; }
        public string Status { get; set; }
        public DateTime? StatusDate { get; set; }
        public DateTime? TargetDate { get; set; }
        /// <summary>
        /// AssignerId and Score are non-nullable, so they read 0 when unset. AssignerKind and
        /// ElapsedTime are nullable and can stay null.
        /// </summary>
        public int AssignerId { get; set; }
        public string AssignerFullName { get; set; }
        public int? AssignerKind { get; set; }
        public int Score { get; set; }
        public int? ElapsedTime { get; set; }
    }
}
