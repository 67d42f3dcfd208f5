/*
 * Records which row and column a respondent picked in a matrix question, tied to a question
 * response. Reads those selections back by response alone, or filtered by row or by column.
 */
using Entities;
using Services;
using System;
using System.Collections.Generic;

namespace Business
{
    public static class BusinessEvaluationMatrixResponse
    {
        public static int Create(int EvaluationQuestionResponseId, int ColumnId, int RowId)
        {
            int EvaluationMatrixResponseId = ServicesEvaluationMatrixResponse.Create(new EntityMatrixResponse()
            {
                EvaluationQuestionResponseId = EvaluationQuestionResponseId,
                MatrixColumnId = ColumnId,
                MatrixRowId = RowId
            });
            // The service result is taken as the new id. A value of zero or below becomes an
            // exception, so Create returns a positive id or throws.
            if (EvaluationMatrixResponseId > 0)
                return EvaluationMatrixResponseId;
            else
                throw new Exception("Failed to Create MatrixResponse");
        }
        
        /// <summary>
        /// Returns a list, so one row can show several selected columns, depending on what was
        /// stored.
        /// </summary>
        public static List<EntityMatrixResponse> GetByResponseIdAndRowId(int responseId, int RowId)
        {
            return ServicesEvaluationMatrixResponse.GetByResponseIdAndRowId(responseId, RowId);
        }

        public static List<EntityMatrixResponse> GetByResponseIdAndColumnId(int responseId, int ColumnId)
        {
            return ServicesEvaluationMatrixResponse.GetByResponseIdAndColumnId(responseId, ColumnId);
        }

        public static List<EntityMatrixResponse> GetByResponseId(int responseId)
        {
            return ServicesEvaluationMatrixResponse.GetByResponseId(responseId);
        }
    }
}
