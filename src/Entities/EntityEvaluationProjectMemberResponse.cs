/*
 * Records one member's response to an evaluation in a resource, with its date and duration in
 * seconds.
 */
using System;

namespace Entities
{
    public class EntityEvaluationProjectMemberResponse
    {
        public int EvaluationInResourceId { get; set; }
        public int ProjectMemberId { get; set; }
        public DateTime ResponseDate { get; set; }
        public int DurationInSecond { get; set; }
    }
}
