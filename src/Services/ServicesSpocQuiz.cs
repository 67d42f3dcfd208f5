/*
 * Reads, creates and updates SpocQuiz rows and lists a quiz's questions. Create inserts only
 * project, author and title, then returns the full row through Get. Update writes back the spoc
 * link, the title and the settings, and leaves project and author as they are. Questions are
 * loaded with ServicesQuizQuestion's select, filtered through the QuizQuestionLink table.
 */
using System.Collections.Generic;

namespace Services
{
    /// <summary>
    /// Quizzes of spoc beans and their questions.
    /// </summary>
    public static class ServicesSpocQuiz
    {
        /// <summary>
        /// A null spoc_id is read as 0, and Update turns 0 back into null, so a quiz without a spoc
        /// round-trips unchanged.
        /// </summary>
        const string Select =
            "select quiz_id, project_id, author_id, coalesce(spoc_id, 0) as spoc_id, title, description, results, min_completion_score, number_of_questions, " +
            "completion_response_messaging, disable_ranking, disable_score, display_question_count, display_question_number, per_question_response_answers, " +
            "per_question_response_messaging, prevent_unanswered, random_sort_answers, random_sort_questions, cdate as creation_date from SpocQuiz";

        public static SpocQuizRow Get(int quizId) => Db.First<SpocQuizRow>(Select + " where quiz_id = @quizId", new { quizId });

        public static SpocQuizRow Create(int projectId, int authorId, string title)
        {
            var id = Db.Scalar<int>("insert into SpocQuiz (project_id, author_id, title) values (@projectId, @authorId, @title) returning quiz_id",
                new { projectId, authorId, title });
            return Get(id);
        }

        public static void Update(SpocQuizRow quiz) =>
            Db.Execute("update SpocQuiz set spoc_id = nullif(@SpocId, 0), title = @Title, description = @Description, results = @Results, " +
                "min_completion_score = @MinCompletionScore, number_of_questions = @NumberOfQuestions, completion_response_messaging = @CompletionResponseMessaging, " +
                "disable_ranking = @DisableRanking, disable_score = @DisableScore, display_question_count = @DisplayQuestionCount, " +
                "display_question_number = @DisplayQuestionNumber, per_question_response_answers = @PerQuestionResponseAnswers, " +
                "per_question_response_messaging = @PerQuestionResponseMessaging, prevent_unanswered = @PreventUnanswered, random_sort_answers = @RandomSortAnswers, " +
                "random_sort_questions = @RandomSortQuestions, cdate = @CreationDate where quiz_id = @QuizId", quiz);

        /// <summary>
        /// The order comes from the position on the link row, so one question can have a different
        /// place in each quiz that links it. The join refers to the alias q, which
        /// ServicesQuizQuestion.Select has to define.
        /// </summary>
        public static List<QuizQuestionRow> GetQuestions(int quizId) =>
            Db.Query<QuizQuestionRow>(ServicesQuizQuestion.Select + " join QuizQuestionLink l on l.question_id = q.question_id where l.quiz_id = @quizId order by l.position",
                new { quizId });
    }
}
