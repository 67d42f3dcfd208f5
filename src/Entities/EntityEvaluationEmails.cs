/*
 * Pairs an evaluation-in-resource id with a project member id, with no behaviour.
 */
namespace Entities
{
    public class EntityEvaluationEmails
    {
        public int EvaluationInResourceId { get; set; }
        public int ProjectMemberId { get; set; }
    }
}
