/*
 * Records the ticked cells of matrix-question answers, one row per (response, row, column) cell.
 * Create adds a single cell and returns its id. The queries return the cells of one response,
 * optionally narrowed to a row or a column, ordered by id. No update or delete is offered here.
 */
using System.Collections.Generic;
using Entities;

namespace Services
{
    /// <summary>
    /// The cells (row, column) ticked in the answer to a matrix question (table EvaluationMatrixResponse).
    /// </summary>
    public static class ServicesEvaluationMatrixResponse
    {
        /// <summary>
        /// The trailing space lets callers append a where clause directly.
        /// </summary>
        const string Select = "select id, evaluation_question_response_id, matrix_row_id, matrix_column_id from EvaluationMatrixResponse ";

        public static int Create(EntityMatrixResponse response)
        {
            // Each call inserts a new row, even for a cell that is already recorded.
            return Db.Scalar<int>("insert into EvaluationMatrixResponse (evaluation_question_response_id, matrix_row_id, matrix_column_id) " +
                "values (@EvaluationQuestionResponseId, @MatrixRowId, @MatrixColumnId) returning id",
                new { response.EvaluationQuestionResponseId, response.MatrixRowId, response.MatrixColumnId });
        }

        public static List<EntityMatrixResponse> GetByResponseId(int responseId)
        {
            return Db.Query<EntityMatrixResponse>(Select + "where evaluation_question_response_id = @responseId order by id", new { responseId });
        }

        public static List<EntityMatrixResponse> GetByResponseIdAndRowId(int responseId, int rowId)
        {
            // Returns the cells ticked in one row of the answer, for example the columns chosen
            // for row 3.
            return Db.Query<EntityMatrixResponse>(Select + "where evaluation_question_response_id = @responseId and matrix_row_id = @rowId order by id",
                new { responseId, rowId });
        }

        public static List<EntityMatrixResponse> GetByResponseIdAndColumnId(int responseId, int columnId)
        {
            // Returns the cells ticked in one column of the answer, across all of its rows.
            return Db.Query<EntityMatrixResponse>(Select + "where evaluation_question_response_id = @responseId and matrix_column_id = @columnId order by id",
                new { responseId, columnId });
        }
    }
}
