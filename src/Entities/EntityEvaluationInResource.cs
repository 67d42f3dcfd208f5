/*
 * Links an evaluation, by EvaluationId, to optional idea, message and project member ids, with an
 * optional DelayDay.
 */
namespace Entities
{
    public class EntityEvaluationInResource
    {
        public int Id { get; set; }
        public int EvaluationId { get; set; }
        public int? IdeaId { get; set; }
        public int? MessageId { get; set; }
        public int? ProjectMemberId { get; set; }
        public int? DelayDay { get; set; }
    }
}
