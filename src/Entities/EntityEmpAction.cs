/*
 * An action of an email plan: a subject and body sent, while the action is active, to a
 * destination picked by kind and training status.
 */
using System;
using kernel.Enums;

namespace Entities
{
    public class EntityEmpAction
    {
        public int ActionId { get; set; }
        public int ProjectId { get; set; }
        public int PlannificationId { get; set; }
        public string ExtId { get; set; }
        public string Label { get; set; }
        public string Description { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public bool IsActive { get; set; }
        public int CondDelta { get; set; }
        /// <summary>
        /// Nullable, unlike CondDelta and UpdateDate.
        /// </summary>
        public DateTime? CondRef { get; set; }
        public string VarRef { get; set; }
        /// <summary>
        /// Kept as a string and read together with DestinationKind.
        /// </summary>
        public string DestinationId { get; set; }
        public AnimationPlanDestinationKind DestinationKind { get; set; }
        public ResourceTrainingStatus DestinationStatus { get; set; }
        public DateTime UpdateDate { get; set; }
    }
}
