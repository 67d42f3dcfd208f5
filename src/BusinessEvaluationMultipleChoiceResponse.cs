/*
 * Stores and reads the choices selected for a multiple-choice question response, with each
 * selected choice held as its own record linked to the question response id.
 */
using Entities;
using Services;
using System;
using System.Collections.Generic;

namespace Business
{
    public static class BusinessEvaluationMultipleChoiceResponse
    {
        /// <summary>
        /// Returns a single entity for the response and choice pair, unlike the list that
        /// GetByResponseId returns.
        /// </summary>
        public static EntityMultipleChoiceResponse GetByResponseIdAndChoiceId(int responseId, int choiceId)
        {
            return ServicesEvaluationMultipleChoiceResponse.GetByResponseIdAndChoiceId(responseId, choiceId);
        }

        public static List<EntityMultipleChoiceResponse> GetByResponseId(int responseId)
        {
            return ServicesEvaluationMultipleChoiceResponse.GetByResponseId(responseId);
        }

        public static int Create(int EvaluationQuestionResponseId, int ChoiceId)
        {
            int EvaluationMultipleChoiceResponseId = ServicesEvaluationMultipleChoiceResponse.Create(new EntityMultipleChoiceResponse()
            {
                EvaluationQuestionResponseId = EvaluationQuestionResponseId,
                ChoiceId = ChoiceId,   
            });
            // A non-positive id from the service becomes an exception, so Create returns a
            // positive id or throws.
            if (EvaluationMultipleChoiceResponseId > 0)
                return EvaluationMultipleChoiceResponseId;
            else
                throw new Exception("Failed to Create MultipleChoiceResponse");
        }
    }
}
