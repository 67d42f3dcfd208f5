/*
 * Writes and reads the answer to a single question within a member's evaluation answer, keeping
 * the free text and the selected scale value on the same row. Create returns the new id, which
 * ticked choice rows then reference as their question answer id.
 */
using Entities;

namespace Services
{
    /// <summary>
    /// The answer to one question of an evaluation (table EvaluationQuestionResponse).
    /// </summary>
    public static class ServicesEvaluationQuestionResponse
    {
        public static int Create(EntityQuestionResponse response)
        {
            return Db.Scalar<int>("insert into EvaluationQuestionResponse (evaluation_project_member_response_id, question_id, text_answer, selected_scal) " +
                "values (@EvaluationProjectMemberResponseId, @QuestionId, @TextAnswer, @SelectedScal) returning id",
                new { response.EvaluationProjectMemberResponseId, response.QuestionId, response.TextAnswer, response.SelectedScal });
        }

        public static EntityQuestionResponse GetByResponseIdAndQuestionId(int responseId, int questionId)
        {
            // Looks up by member answer and question together, so it finds the row one question
            // got within one submission.
            return Db.First<EntityQuestionResponse>("select id, evaluation_project_member_response_id, question_id, text_answer, selected_scal " +
                "from EvaluationQuestionResponse where evaluation_project_member_response_id = @responseId and question_id = @questionId",
                new { responseId, questionId });
        }
    }
}
