/*
 * Stores quiz questions in QuizQuestion, places them in quizzes through QuizQuestionLink, and
 * lists their answers using the answer service's select. A question is created with only an author
 * and a label, and the rest is filled in by Update. A missing quiz_id reads as 0 and is written
 * back as null.
 */
using System.Collections.Generic;

namespace Services
{
    /// <summary>
    /// Quiz questions, their answers and their place in quizzes (table QuizQuestionLink).
    /// </summary>
    public static class ServicesQuizQuestion
    {
        internal const string Select =
            "select q.question_id, coalesce(q.quiz_id, 0) as quiz_id, q.author_id, q.label, q.correct_message, q.incorrect_message, q.force_check_box, q.select_any, " +
            "q.cdate as creation_date from QuizQuestion q";

        public static QuizQuestionRow Create(int authorId, string label)
        {
            var id = Db.Scalar<int>("insert into QuizQuestion (author_id, label) values (@authorId, @label) returning question_id", new { authorId, label });
            return Db.First<QuizQuestionRow>(Select + " where q.question_id = @id", new { id });
        }

        public static void Update(QuizQuestionRow question) =>
            Db.Execute("update QuizQuestion set quiz_id = nullif(@QuizId, 0), label = @Label, correct_message = @CorrectMessage, incorrect_message = @IncorrectMessage, " +
                "force_check_box = @ForceCheckBox, select_any = @SelectAny, cdate = @CreationDate where question_id = @QuestionId", question);

        /// <summary>
        /// Appends the question after the quiz's highest position: with positions 1, 2 and 3 it
        /// gets 4, and in an empty quiz it gets 1. The not exists guard makes a repeated add change
        /// nothing.
        /// </summary>
        public static void AddQuestionToQuiz(int quizId, int questionId) =>
            Db.Execute("insert into QuizQuestionLink (quiz_id, question_id, position) select @quizId, @questionId, " +
                "(select coalesce(max(position), 0) + 1 from QuizQuestionLink where quiz_id = @quizId) " +
                "where not exists (select 1 from QuizQuestionLink where quiz_id = @quizId and question_id = @questionId)", new { quizId, questionId });

        /// <summary>
        /// Answers come back in answer_id order.
        /// </summary>
        public static List<QuizAnswerRow> GetAnswers(int questionId) =>
            Db.Query<QuizAnswerRow>(ServicesQuizAnswer.Select + " where a.question_id = @questionId order by a.answer_id", new { questionId });
    }
}
