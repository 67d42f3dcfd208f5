/*
 * One chosen item, given by ChoiceId, within a question response.
 */
namespace Entities
{
    public class EntityMultipleChoiceResponse
    {
        public int EvaluationQuestionResponseId { get; set; }
        public int ChoiceId { get; set; }
    }
}
