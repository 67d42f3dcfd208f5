using Services;

namespace DataProviders.Spoc
{
    /// <summary>
    /// A quiz of a spoc bean (row of SpocQuiz).
    /// </summary>
    public class SpocQuiz
    {
        public int QuizId { get; set; }
        public int MinCompletionScore { get; set; }

        public SpocQuiz(int quizId)
        {
            QuizId = quizId;
            MinCompletionScore = Db.Scalar<int?>("select min_completion_score from SpocQuiz where quiz_id = @quizId", new { quizId }) ?? 0;
        }
    }
}
