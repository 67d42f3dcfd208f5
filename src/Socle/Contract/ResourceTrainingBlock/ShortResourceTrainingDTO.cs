using System;

namespace Socle.Contract.ResourceTrainingBlock
{
    /// <summary>
    /// A resource assigned to a project member (a row of IdeaAsgn), or one reaching the member through a
    /// destination without an IdeaAsgn row yet (Id null, SourceAssignId the destination list).
    /// </summary>
    public class ShortResourceTrainingDTO
    {
        public int? Id { get; set; }
        public int? ResourceId { get; set; }
        public int? ProjectMemberId { get; set; }
        public int? EventId { get; set; }
        public string Status { get; set; }
        public DateTime? StatusDate { get; set; }
        public DateTime? CreationDate { get; set; }
        public int? AssignerId { get; set; }
        public int? AssignerKind { get; set; }
        public bool? Mandatory { get; set; }
        public int? SourceAssignId { get; set; }
    }
}
