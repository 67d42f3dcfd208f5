/*
 * Plain row classes with public auto-properties and no behaviour, so a mapper can fill them by
 * property name. Beans, knowledge items, quizzes, questions and answers refer to each other only
 * through integer id values (SectionId, QuizId, QuestionId). Nothing here checks that those links
 * exist or are consistent. Unset value fields keep their language defaults: 0 for int, false for
 * bool, DateTime.MinValue for DateTime.
 */
using System;

namespace Services
{
    /// <summary>A bean (one step of a spoc section) as ServicesSpocSection.GetBeans and ServicesSpocBean read it.</summary>
    public class SpocBeanRow
    {
        /// <summary>
        /// BeanId identifies the bean, and SectionId ties it to its section by value only.
        /// </summary>
        public int BeanId { get; set; }
        public int SectionId { get; set; }
        public int AuthorId { get; set; }
        public string AuthorFName { get; set; }
        public string AuthorLName { get; set; }
        public string AuthorEmail { get; set; }
        public string Title { get; set; }
        public string Introduction { get; set; }
        public string Illustration { get; set; }
        public string CustomParameter { get; set; }
        public int Position { get; set; }
        public int Duration { get; set; }
        /// <summary>
        /// QuizId is a non-nullable int, so it cannot hold null; left unset it reads 0.
        /// </summary>
        public int QuizId { get; set; }
        /// <summary>
        /// IdeaId is nullable, so a bean can tell "no idea" (null) apart from an idea id.
        /// </summary>
        public int? IdeaId { get; set; }
        public bool DisplayCommunityLink { get; set; }
        public bool IsSynchronous { get; set; }
        public bool IsMission { get; set; }
        public string ValidationNext { get; set; }
        public bool CreatedFromIdea { get; set; }
        /// <summary>
        /// CreationDate and CreationAge are independent properties; nothing here derives the age
        /// text from the date.
        /// </summary>
        public DateTime CreationDate { get; set; }
        public string CreationAge { get; set; }
        public DateTime LastModificationDate { get; set; }
        public string LastModificationAge { get; set; }
    }

    /// <summary>A learning objective (knowledge) of a spoc section.</summary>
    public class SpocKnowledgeRow
    {
        /// <summary>
        /// Carries the same author and date fields as SpocBeanRow, keyed by KnowledgeId and tied to
        /// a section by SectionId.
        /// </summary>
        public int KnowledgeId { get; set; }
        public int SectionId { get; set; }
        public int AuthorId { get; set; }
        public string AuthorFName { get; set; }
        public string AuthorLName { get; set; }
        public string AuthorEmail { get; set; }
        public string Title { get; set; }
        public string Illustration { get; set; }
        public DateTime CreationDate { get; set; }
        public string CreationAge { get; set; }
        public DateTime LastModificationDate { get; set; }
        public string LastModificationAge { get; set; }
    }

    /// <summary>A quiz of a spoc bean.</summary>
    public class SpocQuizRow
    {
        /// <summary>
        /// The quiz carries its own ProjectId and SpocId besides QuizId, and AuthorId is stored as
        /// a bare id.
        /// </summary>
        public int QuizId { get; set; }
        public int ProjectId { get; set; }
        public int AuthorId { get; set; }
        public int SpocId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Results { get; set; }
        /// <summary>
        /// MinCompletionScore and NumberOfQuestions are plain ints; no range is enforced on them
        /// here.
        /// </summary>
        public int MinCompletionScore { get; set; }
        public int NumberOfQuestions { get; set; }
        /// <summary>
        /// These display and behaviour flags are plain bools and default to false when a row leaves
        /// them unset.
        /// </summary>
        public bool CompletionResponseMessaging { get; set; }
        public bool DisableRanking { get; set; }
        public bool DisableScore { get; set; }
        public bool DisplayQuestionCount { get; set; }
        public bool DisplayQuestionNumber { get; set; }
        public bool PerQuestionResponseAnswers { get; set; }
        public bool PerQuestionResponseMessaging { get; set; }
        public bool PreventUnanswered { get; set; }
        public bool RandomSortAnswers { get; set; }
        public bool RandomSortQuestions { get; set; }
        public DateTime CreationDate { get; set; }
    }

    /// <summary>A question of a quiz.</summary>
    public class QuizQuestionRow
    {
        public int QuestionId { get; set; }
        /// <summary>
        /// QuizId matches SpocQuizRow.QuizId by value.
        /// </summary>
        public int QuizId { get; set; }
        public int AuthorId { get; set; }
        public string Label { get; set; }
        public string CorrectMessage { get; set; }
        public string IncorrectMessage { get; set; }
        public bool ForceCheckBox { get; set; }
        public bool SelectAny { get; set; }
        public DateTime CreationDate { get; set; }
    }

    /// <summary>An answer of a quiz question.</summary>
    public class QuizAnswerRow
    {
        public int AnswerId { get; set; }
        /// <summary>
        /// The answer holds its QuizId directly, and QuestionId is nullable, so an answer row can
        /// exist with no question.
        /// </summary>
        public int QuizId { get; set; }
        public int? QuestionId { get; set; }
        public string Label { get; set; }
        public bool Correct { get; set; }
        public DateTime CreationDate { get; set; }
    }
}
