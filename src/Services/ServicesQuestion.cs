/*
 * Reads and writes evaluation questions in EvaluationQuestion, plus one typed detail per question:
 * an opinion scale, a multiple choice with its choices, or a matrix with its rows and columns.
 * Every detail table is keyed by the question id, so the base question is created first and its
 * returned id is then passed to the matching Create…Question method and to the choice, row or
 * column creators. Get reads the base row and then loads only the detail that matches its Type.
 * Delete removes the detail rows of all three kinds before the base row.
 */
using System.Collections.Generic;
using Entities;
using kernel.Enums;

namespace Services
{
    /// <summary>
    /// Evaluation questions and their typed parts: opinion scale, multiple choice (with choices) and matrix (rows, columns).
    /// A matrix and a multiple choice are keyed by their question id.
    /// </summary>
    public static class ServicesQuestion
    {
        /// <summary>
        /// Aliases question_id as id and sort_order as "order" so the rows carry the names of the
        /// entity's Id and Order; the quotes are needed because order is an SQL keyword.
        /// </summary>
        const string Select =
            "select q.question_id as id, q.evaluation_id, q.title, q.description, q.is_required, q.sort_order as \"order\", q.type from EvaluationQuestion q";

        /// <summary>
        /// Loads one question with its typed part, or returns whatever First yields when no row has
        /// this id, with no detail lookup.
        /// </summary>
        public static EntityQuestion Get(int id)
        {
            var question = Db.First<EntityQuestion>(Select + " where q.question_id = @id", new { id });
            if (question != null)
            {
                // Only the detail matching Type is loaded and the other two stay unset. For
                // example, a Matrix question gets GetMatrix(id), which also fills the rows and
                // columns; a type outside these three gets no detail.
                if (question.Type == QuestionType.Matrix)
                    question.Matrix = GetMatrix(id);
                else if (question.Type == QuestionType.MultipleChoice)
                    question.MultipleChoice = GetMultipleChoice(id);
                else if (question.Type == QuestionType.OpinionScale)
                    question.OpinionScale = GetEntityOpinionScale(id);
            }
            return question;
        }

        /// <summary>
        /// Returns the base rows only, with no typed detail attached. question_id breaks ties in
        /// sort_order, so two questions with the same order always come back in id order.
        /// </summary>
        public static List<EntityQuestion> GetByEvaluationId(int evaluationId) =>
            Db.Query<EntityQuestion>(Select + " where q.evaluation_id = @evaluationId order by q.sort_order, q.question_id", new { evaluationId });

        public static EntityQuestion Create(EntityQuestion question)
        {
            // The enum is stored as its int value, and the new question_id is read back through
            // the returning clause in the same statement.
            var id = Db.Scalar<int>("insert into EvaluationQuestion (evaluation_id, title, description, is_required, sort_order, type) " +
                "values (@EvaluationId, @Title, @Description, @IsRequired, @Order, @type) returning question_id",
                new { question.EvaluationId, question.Title, question.Description, question.IsRequired, question.Order, type = (int)question.Type });
            // Re-reads the stored row so the caller gets the database's values, including the new
            // Id that the detail Create methods need.
            return Get(id);
        }

        /// <summary>
        /// Neither evaluation_id nor any detail row changes here. If Type changes, the old detail
        /// rows stay in their tables, and Get then loads only the detail of the new type.
        /// </summary>
        public static void Update(EntityQuestion question) =>
            Db.Execute("update EvaluationQuestion set title = @Title, description = @Description, is_required = @IsRequired, sort_order = @Order, type = @type " +
                "where question_id = @Id", new { question.Title, question.Description, question.IsRequired, question.Order, type = (int)question.Type, question.Id });

        /// <summary>
        /// Returns true only when the base row was deleted; the three detail deletes run even when
        /// no question has this id.
        /// </summary>
        public static bool Delete(int id)
        {
            // Details go first, for every type, so no detail row is left keyed by a removed
            // question id; deleting a kind the question never had just affects no rows.
            DeleteOpinionScaleQuestion(id);
            DeleteMultipleChoiceQuestion(id);
            DeleteMatrixQuestion(id);
            return Db.Execute("delete from EvaluationQuestion where question_id = @id", new { id }) > 0;
        }

        /// <summary>
        /// Adds the scale detail of a question whose base row already exists; QuestionId must be
        /// that question's id.
        /// </summary>
        public static void CreateOpinionScaleQuestion(EntityOpinionScale scale) =>
            Db.Execute("insert into QuestionOpinionScale (question_id, from_value, last_value, low_scale_label, medium_scale_label, height_scale_label) " +
                "values (@QuestionId, @FromValue, @LastValue, @LowScaleLabel, @MediumScaleLabel, @HeightScaleLabel)",
                new { scale.QuestionId, scale.FromValue, scale.LastValue, scale.LowScaleLabel, scale.MediumScaleLabel, scale.HeightScaleLabel });

        /// <summary>
        /// Matches the scale by question id; when no scale row exists for it, nothing is changed.
        /// </summary>
        public static void UpdateOpinionScale(EntityOpinionScale scale) =>
            Db.Execute("update QuestionOpinionScale set from_value = @FromValue, last_value = @LastValue, low_scale_label = @LowScaleLabel, " +
                "medium_scale_label = @MediumScaleLabel, height_scale_label = @HeightScaleLabel where question_id = @QuestionId",
                new { scale.QuestionId, scale.FromValue, scale.LastValue, scale.LowScaleLabel, scale.MediumScaleLabel, scale.HeightScaleLabel });

        /// <summary>
        /// The id is a question id, not a scale id; the scale table has no id of its own.
        /// </summary>
        public static EntityOpinionScale GetEntityOpinionScale(int id) =>
            Db.First<EntityOpinionScale>("select question_id, from_value, last_value, low_scale_label, medium_scale_label, height_scale_label " +
                "from QuestionOpinionScale where question_id = @id", new { id });

        public static void DeleteOpinionScaleQuestion(int questionId) =>
            Db.Execute("delete from QuestionOpinionScale where question_id = @questionId", new { questionId });

        /// <summary>
        /// Takes plain values rather than an entity. The choices are added afterwards, one by one,
        /// with CreateQuestionChoice.
        /// </summary>
        public static void CreateMultipleChoiceQuestion(int questionId, bool isMultipleSelection, bool isRandomize) =>
            Db.Execute("insert into QuestionMultipleChoice (question_id, is_multiple_selection, is_randomize) values (@questionId, @isMultipleSelection, @isRandomize)",
                new { questionId, isMultipleSelection, isRandomize });

        public static void UpdateMultipleChoiceQuestion(EntityMultipleChoice multipleChoice) =>
            Db.Execute("update QuestionMultipleChoice set is_multiple_selection = @IsMultipleSelection, is_randomize = @IsRandomize where question_id = @QuestionId",
                new { multipleChoice.IsMultipleSelection, multipleChoice.IsRandomize, multipleChoice.QuestionId });

        /// <summary>
        /// Choices are attached only when the header row is found.
        /// </summary>
        public static EntityMultipleChoice GetMultipleChoice(int id)
        {
            var multipleChoice = Db.First<EntityMultipleChoice>("select question_id, is_multiple_selection, is_randomize from QuestionMultipleChoice where question_id = @id",
                new { id });
            if (multipleChoice != null)
                multipleChoice.Choices = GetMultipleChoices(id);
            return multipleChoice;
        }

        /// <summary>
        /// Choices come back in sort_order; choice_id is aliased to id so each item carries its own
        /// key, which UpdateChoice and DeleteChoice use.
        /// </summary>
        public static List<EntityMultipleChoiceItem> GetMultipleChoices(int id) =>
            Db.Query<EntityMultipleChoiceItem>("select choice_id as id, question_id, title, sort_order as \"order\" from QuestionChoice where question_id = @id order by sort_order",
                new { id });

        /// <summary>
        /// Choices are removed before the header so none are left under a question that has no
        /// multiple-choice row.
        /// </summary>
        public static void DeleteMultipleChoiceQuestion(int questionId)
        {
            Db.Execute("delete from QuestionChoice where question_id = @questionId", new { questionId });
            Db.Execute("delete from QuestionMultipleChoice where question_id = @questionId", new { questionId });
        }

        /// <summary>
        /// The order is stored exactly as given and no other choice is renumbered.
        /// </summary>
        public static void CreateQuestionChoice(int questionId, string title, int order) =>
            Db.Execute("insert into QuestionChoice (question_id, title, sort_order) values (@questionId, @title, @order)", new { questionId, title, order });

        /// <summary>
        /// Matches on the choice's own id, so the question id of an existing choice never changes
        /// here.
        /// </summary>
        public static void UpdateChoice(EntityMultipleChoiceItem choice) =>
            Db.Execute("update QuestionChoice set title = @Title, sort_order = @Order where choice_id = @Id", new { choice.Title, choice.Order, choice.Id });

        public static void DeleteChoice(int id) => Db.Execute("delete from QuestionChoice where choice_id = @id", new { id });

        /// <summary>
        /// Creates only the matrix header; rows and columns are added separately with
        /// CreateMatrixRow and CreateMatrixColumn.
        /// </summary>
        public static void CreateMatrixQuestion(int questionId, bool isMultipleSelection) =>
            Db.Execute("insert into QuestionMatrix (question_id, is_multiple_selection) values (@questionId, @isMultipleSelection)", new { questionId, isMultipleSelection });

        public static void UpdateMatrixQuestion(EntityMatrix matrix) =>
            Db.Execute("update QuestionMatrix set is_multiple_selection = @IsMultipleSelection where question_id = @QuestionId",
                new { matrix.IsMultipleSelection, matrix.QuestionId });

        /// <summary>
        /// Rows and columns are loaded only when the header exists.
        /// </summary>
        public static EntityMatrix GetMatrix(int id)
        {
            var matrix = Db.First<EntityMatrix>("select question_id, is_multiple_selection from QuestionMatrix where question_id = @id", new { id });
            if (matrix != null)
            {
                matrix.Rows = GetMatrixRow(id);
                matrix.Columns = GetMatrixColumn(id);
            }
            return matrix;
        }

        /// <summary>
        /// Rows and columns go before the header, as with choices.
        /// </summary>
        public static void DeleteMatrixQuestion(int questionId)
        {
            Db.Execute("delete from QuestionMatrixRow where question_id = @questionId", new { questionId });
            Db.Execute("delete from QuestionMatrixColumn where question_id = @questionId", new { questionId });
            Db.Execute("delete from QuestionMatrix where question_id = @questionId", new { questionId });
        }

        /// <summary>
        /// Despite the parameter name, the filter is on question_id, so the caller passes the
        /// question id.
        /// </summary>
        public static List<EntityMatrixRow> GetMatrixRow(int matrixId) =>
            Db.Query<EntityMatrixRow>("select row_id as id, question_id, title, sort_order as \"order\" from QuestionMatrixRow where question_id = @matrixId order by sort_order",
                new { matrixId });

        public static void CreateMatrixRow(int questionId, string title, int order) =>
            Db.Execute("insert into QuestionMatrixRow (question_id, title, sort_order) values (@questionId, @title, @order)", new { questionId, title, order });

        public static void UpdateMatrixRow(EntityMatrixRow row) =>
            Db.Execute("update QuestionMatrixRow set title = @Title, sort_order = @Order where row_id = @Id", new { row.Title, row.Order, row.Id });

        public static void DeleteMatrixRow(int id) => Db.Execute("delete from QuestionMatrixRow where row_id = @id", new { id });

        public static List<EntityMatrixColumn> GetMatrixColumn(int matrixId) =>
            Db.Query<EntityMatrixColumn>("select column_id as id, question_id, title, sort_order as \"order\" from QuestionMatrixColumn where question_id = @matrixId order by sort_order",
                new { matrixId });

        public static void CreateMatrixColumn(int questionId, string title, int order) =>
            Db.Execute("insert into QuestionMatrixColumn (question_id, title, sort_order) values (@questionId, @title, @order)", new { questionId, title, order });

        public static void UpdateMatrixColumn(EntityMatrixColumn column) =>
            Db.Execute("update QuestionMatrixColumn set title = @Title, sort_order = @Order where column_id = @Id", new { column.Title, column.Order, column.Id });

        public static void DeleteMatrixColumn(int id) => Db.Execute("delete from QuestionMatrixColumn where column_id = @id", new { id });
    }
}
