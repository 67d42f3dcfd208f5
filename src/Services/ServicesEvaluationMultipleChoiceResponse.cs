/*
 * Reads and writes the rows that record which choices were ticked in one question answer, each row
 * tying a question answer id to a choice id. Create returns the new row's id from the insert's
 * returning clause. One read lists every choice ticked in an answer, and the other looks up the
 * row for one answer and one choice.
 */
using System.Collections.Generic;
using Entities;

namespace Services
{
    /// <summary>
    /// The choices ticked in the answer to a multiple choice question (table EvaluationMultipleChoiceResponse).
    /// </summary>
    public static class ServicesEvaluationMultipleChoiceResponse
    {
        const string Select = "select id, evaluation_question_response_id, choice_id from EvaluationMultipleChoiceResponse ";

        public static int Create(EntityMultipleChoiceResponse response)
        {
            return Db.Scalar<int>("insert into EvaluationMultipleChoiceResponse (evaluation_question_response_id, choice_id) " +
                "values (@EvaluationQuestionResponseId, @ChoiceId) returning id", new { response.EvaluationQuestionResponseId, response.ChoiceId });
        }

        public static List<EntityMultipleChoiceResponse> GetByResponseId(int responseId)
        {
            // Rows come back in id order, so ticked choices appear in the order they were
            // inserted.
            return Db.Query<EntityMultipleChoiceResponse>(Select + "where evaluation_question_response_id = @responseId order by id", new { responseId });
        }

        public static EntityMultipleChoiceResponse GetByResponseIdAndChoiceId(int responseId, int choiceId)
        {
            return Db.First<EntityMultipleChoiceResponse>(Select + "where evaluation_question_response_id = @responseId and choice_id = @choiceId",
                new { responseId, choiceId });
        }
    }
}
