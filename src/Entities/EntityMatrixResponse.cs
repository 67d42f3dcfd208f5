/*
 * One selected cell of a question response, given by row and column ids.
 */
namespace Entities
{
    public class EntityMatrixResponse
    {
        public int EvaluationQuestionResponseId { get; set; }
        public int MatrixRowId { get; set; }
        public int MatrixColumnId { get; set; }
    }
}
