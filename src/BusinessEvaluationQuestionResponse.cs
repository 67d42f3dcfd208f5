/*
 * Creates and looks up one question's answer within a member's response, keyed by response id and
 * question id. The text answer and scale value are both optional.
 */
using Entities;
using Services;
using System;

namespace Business
{
    public static class BusinessEvaluationQuestionResponse
    {
        public static EntityQuestionResponse GetByResponseIdAndQuestionId(int responseId, int questionId)
        {
            return ServicesEvaluationQuestionResponse.GetByResponseIdAndQuestionId(responseId, questionId);
        }

        /// <summary>
        /// TextAnswer and SelectedScal default to null, so callers pass only what the question
        /// uses. A non-positive id from the service is thrown as an exception.
        /// </summary>
        public static int Create(int EvaluationProjectMemberResponseId, int QuestionId, string TextAnswer = null, int? SelectedScal = null)
        {
            int EvaluationQuestionResponseId = ServicesEvaluationQuestionResponse.Create(new EntityQuestionResponse()
            {
                EvaluationProjectMemberResponseId = EvaluationProjectMemberResponseId,
                QuestionId = QuestionId,
                TextAnswer = TextAnswer,
                SelectedScal = SelectedScal,             
            });
            if (EvaluationQuestionResponseId > 0)
                return EvaluationQuestionResponseId;
            else
                throw new Exception("Failed to Create QuestionResponse");
        }
    }
}
