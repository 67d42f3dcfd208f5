/*
 * Describes an evaluation question with its order, required flag and QuestionType. Matrix,
 * MultipleChoice and OpinionScale are separate slots, and nothing here ties which one is set to
 * Type.
 */
using kernel.Enums;

namespace Entities
{
    public class EntityQuestion
    {
        public int Id { get; set; }
        public int EvaluationId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public int Order { get; set; }
        public bool IsRequired { get; set; }
        public QuestionType Type { get; set; }
        public EntityMatrix Matrix { get; set; }
        public EntityMultipleChoice MultipleChoice { get; set; }
        public EntityOpinionScale OpinionScale { get; set; }
    }
}
