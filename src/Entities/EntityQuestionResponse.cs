/*
 * One answer to a question: free text and an optional selected scale value.
 */
namespace Entities
{
    public class EntityQuestionResponse
    {
        public int EvaluationProjectMemberResponseId { get; set; }
        public int QuestionId { get; set; }
        public string TextAnswer { get; set; }
        public int? SelectedScal { get; set; }
    }
}
