namespace Services
{
    /// <summary>
    /// Answers of quiz questions.
    /// </summary>
    public static class ServicesQuizAnswer
    {
        internal const string Select = "select a.answer_id, a.quiz_id, a.question_id, a.label, a.correct, a.cdate as creation_date from QuizAnswer a";

        /// <summary>A new empty answer in the quiz; its question is set by Update.</summary>
        public static QuizAnswerRow Create(int quizId)
        {
            var id = Db.Scalar<int>("insert into QuizAnswer (quiz_id) values (@quizId) returning answer_id", new { quizId });
            return Db.First<QuizAnswerRow>(Select + " where a.answer_id = @id", new { id });
        }

        public static void Update(QuizAnswerRow answer) =>
            Db.Execute("update QuizAnswer set question_id = @QuestionId, label = @Label, correct = @Correct, cdate = @CreationDate where answer_id = @AnswerId", answer);
    }
}
