/*
 * Saves evaluation questions together with the detail record for their type: opinion scale,
 * multiple choice or matrix. Save creates the question and its detail rows. On edit, it compares
 * the stored type with the submitted one and either drops the old details and creates new ones, or
 * updates the existing details in place. Choices, matrix rows and matrix columns are synchronized
 * by matching submitted items to stored ones by Id. Unmatched stored items are deleted, unmatched
 * submitted items are created, and every submitted item gets a 1-based order from its position.
 */
using System;
using System.Web;
using System.Collections.Generic;
using System.Linq;
using Entities;
using kernel.Enums;
using Models.Areas.BackOffice.EditorFor;
using Services;

namespace Business
{
    public static class BusinessQuestion
    {
        public static List<EntityQuestion> GetByEvaluationId(int evaluationId) =>
            ServicesQuestion.GetByEvaluationId(evaluationId);
        public static EntityQuestion Get(int id) => ServicesQuestion.Get(id);

        public static EntityQuestion Save(EditorForQuestion editor, HttpRequestBase request)
        {
            var isNew = editor?.Question == null || editor.Question.Id == 0;

            if (editor != null)
            {
                EntityQuestion evaluationQuestion = null;
                if (isNew)
                {
                    // Order and Type are parsed with Int32.Parse, so a missing or non-numeric
                    // value throws instead of falling back to a default.
                    evaluationQuestion = new EntityQuestion
                    {
                        EvaluationId = editor.EvaluationId,
                        Title = editor.Title.Value,
                        Description = editor.Description?.Value,
                        Order = Int32.Parse(editor.Order.Value),
                        Type = (QuestionType)Int32.Parse(editor.Type.Value),
                        IsRequired = editor.IsRequired.Value,
                    };

                    evaluationQuestion = ServicesQuestion.Create(evaluationQuestion);
                    // Detail rows need the id the service assigns, so they are created only after
                    // the question itself.
                    CreateQuestionByType(editor, evaluationQuestion.Id);

                    new TraceLogManager("created", "evaluationQuestion",
                        evaluationQuestion.Id, () => evaluationQuestion?.Title, false);
                    // The new-question branch returns here, so the update and the final return
                    // below only run for existing questions.
                    return evaluationQuestion;
                }
                else
                {
                    // The stored copy is read before any field changes so that its Type can be
                    // compared with the submitted one.
                    var savedQuestion = Get(editor.Question.Id);
                    evaluationQuestion = editor.Question;
                    editor.Question.Description = editor?.Description?.Value;
                    editor.Question.Title = editor?.Title?.Value;
                    // Order and IsRequired keep their current values when the editor leaves them
                    // null, while Type is reparsed on every update.
                    if (editor?.Order?.Value != null)
                    {
                        editor.Question.Order = Int32.Parse((editor?.Order?.Value));
                    }
                    if (editor?.IsRequired?.Value != null)
                    {
                        editor.Question.IsRequired = (bool)editor?.IsRequired?.Value;
                    }
                    
                    editor.Question.Type = (QuestionType)Int32.Parse(editor.Type.Value);
                    editor.Question.EvaluationId = editor.EvaluationId;
                    // A type change drops the details of the old type and builds fresh ones from
                    // the editor. For example, switching from MultipleChoice to Matrix deletes the
                    // multiple-choice details and creates matrix rows and columns.
                    if (savedQuestion.Type != editor.Question.Type)
                    {
                        switch (savedQuestion.Type)
                        {
                            case QuestionType.OpinionScale:
                                ServicesQuestion.DeleteOpinionScaleQuestion(editor.Question.Id);
                                break;
                            case QuestionType.MultipleChoice:
                                ServicesQuestion.DeleteMultipleChoiceQuestion(editor.Question.Id);
                                break;
                            case QuestionType.Matrix:
                                ServicesQuestion.DeleteMatrixQuestion(editor.Question.Id);
                                break;
                        }
                        
                        CreateQuestionByType(editor, evaluationQuestion.Id);
                    }
                    else
                    {
                        switch (editor.Question.Type)
                        {
                            case QuestionType.OpinionScale:
                                UpdateOpinionScaleQuestion(editor);
                                break;
                            case QuestionType.MultipleChoice:
                                UpdateMultipleChoiceQuestion(editor);
                                break;
                            case QuestionType.Matrix:
                                UpdateMatrixQuestion(editor);
                                break;
                        }
                    }

                    ServicesQuestion.Update(editor.Question);
                    new TraceLogManager("updated", "evaluationQuestion",
                        evaluationQuestion.Id, () => evaluationQuestion.Title, false);
                }
            }

            return editor.Question;
        }

        /// <summary>
        /// Type is parsed again from the editor rather than taken from the entity, and a type
        /// without a case here gets no detail rows.
        /// </summary>
        private static void CreateQuestionByType(EditorForQuestion editor, int questionId)
        {
            var questionType = Int32.Parse(editor.Type.Value);

            switch (questionType)
            {
                case (int)QuestionType.OpinionScale:
                    // FromValue and LastValue must be numeric strings, or Int32.Parse throws.
                    ServicesQuestion.CreateOpinionScaleQuestion(new EntityOpinionScale
                    {
                        QuestionId = questionId,
                        FromValue = Int32.Parse(editor.FromValue.Value),
                        LastValue = Int32.Parse(editor.LastValue.Value),
                        LowScaleLabel = editor.LowScaleLabel.Value,
                        MediumScaleLabel = editor.MediumScaleLabel.Value,
                        HeightScaleLabel = editor.HeightScaleLabel.Value
                    });
                    break;

                case (int)QuestionType.MultipleChoice:
                    ServicesQuestion.CreateMultipleChoiceQuestion(questionId, editor.IsMultipleSelection.Value,
                        editor.IsRandomize.Value);
                    // Choices are numbered from 1 in list order, so three choices get orders 1, 2
                    // and 3.
                    for (var i = 0; i < editor.Question.MultipleChoice.Choices.Count; i++)
                    {
                        ServicesQuestion.CreateQuestionChoice(questionId, editor.Question.MultipleChoice.Choices[i].Title,
                            i + 1);
                    }
                    break;
                case (int)QuestionType.Matrix:
                    // The matrix is created with true as its second argument, matching
                    // UpdateMatrixQuestion, which sets IsMultipleSelection to true.
                    ServicesQuestion.CreateMatrixQuestion(questionId, true);

                    // Rows and columns are numbered separately, each starting at 1.
                    for (var i = 0; i < editor.Question.Matrix.Rows.Count; i++)
                    {
                        ServicesQuestion.CreateMatrixRow(questionId, editor.Question.Matrix.Rows[i].Title, i + 1);
                    }

                    for (var i = 0; i < editor.Question.Matrix.Columns.Count; i++)
                    {
                        ServicesQuestion.CreateMatrixColumn(questionId, editor.Question.Matrix.Columns[i].Title, i + 1);
                    }
                    break;
            }
        }

        private static void UpdateMatrixQuestion(EditorForQuestion editor)
        {
            // The submitted matrix is tied to the question id and set to multiple selection before
            // its rows, its columns and then the matrix itself are written.
            var entityMatrix = editor.Question.Matrix;
            entityMatrix.IsMultipleSelection = true;
            entityMatrix.QuestionId = editor.Question.Id;

            UpdateMatrixRows(entityMatrix.Rows, entityMatrix.QuestionId);
            UpdateMatrixColumns(entityMatrix.Columns, entityMatrix.QuestionId);
            ServicesQuestion.UpdateMatrixQuestion(entityMatrix);
        }

        private static void UpdateMatrixRows(List<EntityMatrixRow> matrixRows, int questionId)
        {
            // Stored rows are fetched by question id; GetMatrixRow names its parameter matrixId,
            // but callers here pass the question id.
            var savedMatrixRow = GetMatrixRow(questionId);
            // Stored rows whose Id appears nowhere in the submitted list are the ones to delete,
            // and this query runs when the foreach below enumerates it.
            var toRemove = savedMatrixRow.Where(saved => matrixRows.All(c => c.Id != saved.Id));
            for (var i = 0; i < matrixRows.Count; i++)
            {
                // For example, with stored ids {1, 2, 3} and submitted rows [3, X, 1], where X has
                // no stored Id, row 3 is updated to order 1, X is created at order 2, row 1 is
                // updated to order 3, and row 2 is deleted.
                if (savedMatrixRow.Any(c => c.Id == matrixRows[i].Id))
                {
                    matrixRows[i].Order = i + 1;
                    ServicesQuestion.UpdateMatrixRow(matrixRows[i]);
                }
                else
                {
                    ServicesQuestion.CreateMatrixRow(questionId, matrixRows[i].Title, i + 1);
                }
            }
            foreach (var entityMatrixRow in toRemove)
            {
                ServicesQuestion.DeleteMatrixRow(entityMatrixRow.Id);
            }
        }

        private static void UpdateMatrixColumns(List<EntityMatrixColumn> matrixColumns, int questionId)
        {
            // Columns follow the same matching as rows: kept columns take their position as order,
            // unknown ones are created, and stored ones missing from the submission are deleted.
            var savedMatrixColumn = GetMatrixColumn(questionId);
            var toRemove = savedMatrixColumn.Where(saved => matrixColumns.All(c => c.Id != saved.Id));
            for (var i = 0; i < matrixColumns.Count; i++)
            {
                if (savedMatrixColumn.Any(c => c.Id == matrixColumns[i].Id))
                {
                    matrixColumns[i].Order = i + 1;
                    ServicesQuestion.UpdateMatrixColumn(matrixColumns[i]);
                }
                else
                {
                    ServicesQuestion.CreateMatrixColumn(questionId, matrixColumns[i].Title, i + 1);
                }
            }
            foreach (var entitymatrixColumns in toRemove)
            {
                ServicesQuestion.DeleteMatrixColumn(entitymatrixColumns.Id);
            }
        }

        private static void UpdateMultipleChoiceQuestion(EditorForQuestion editor)
        {
            var multipleChoice = editor.Question.MultipleChoice;
            // The selection and randomize flags come from the editor fields, not from the
            // submitted MultipleChoice object.
            multipleChoice.IsMultipleSelection = editor.IsMultipleSelection.Value;
            multipleChoice.IsRandomize = editor.IsRandomize.Value;
            multipleChoice.QuestionId = editor.Question.Id;
            // Choices are synchronized before the multiple-choice record itself is updated.
            UpdateChoices(editor.Question.MultipleChoice);
            ServicesQuestion.UpdateMultipleChoiceQuestion(multipleChoice);
        }

        private static void UpdateChoices(EntityMultipleChoice multipleChoice)
        {
            var savedChoices = GetMultipleChoices(multipleChoice.QuestionId);
            // ToList fixes the set of choices to delete before any choice is created or updated in
            // the loop.
            var toRemove = savedChoices.Where(saved => multipleChoice.Choices.All(c => c.Id != saved.Id)).ToList();

            for (var i = 0; i < multipleChoice.Choices.Count; i++)
            {
                // A submitted choice matching a stored Id is reordered and updated; any other
                // choice is inserted with its position as order.
                if (savedChoices.Any(c => c.Id == multipleChoice.Choices[i].Id))
                {
                    multipleChoice.Choices[i].Order = i + 1;
                    ServicesQuestion.UpdateChoice(multipleChoice.Choices[i]);
                }
                else
                {
                    ServicesQuestion.CreateQuestionChoice(multipleChoice.QuestionId, multipleChoice.Choices[i].Title, i + 1);
                }
            }

            foreach (var entityMultipleChoiceItem in toRemove)
            {
                ServicesQuestion.DeleteChoice(entityMultipleChoiceItem.Id);
            }
        }

        private static void UpdateOpinionScaleQuestion(EditorForQuestion editor)
        {
            // The whole scale is rebuilt from the editor fields and written by question id, and
            // non-numeric bounds make Int32.Parse throw.
            ServicesQuestion.UpdateOpinionScale(new EntityOpinionScale
            {
                QuestionId = editor.Question.Id,
                FromValue = Int32.Parse(editor.FromValue.Value),
                LastValue = Int32.Parse(editor.LastValue.Value),
                HeightScaleLabel = editor.HeightScaleLabel.Value,
                MediumScaleLabel = editor.MediumScaleLabel.Value,
                LowScaleLabel = editor.LowScaleLabel.Value
            });
        }

        /// <summary>
        /// Read helpers that forward to ServicesQuestion; GetMultipleChoices and the matrix row and
        /// column getters feed the update matching above.
        /// </summary>
        public static EntityMultipleChoice GetMultipleChoice(int id) => ServicesQuestion.GetMultipleChoice(id);

        public static List<EntityMultipleChoiceItem> GetMultipleChoices(int id) => ServicesQuestion.GetMultipleChoices(id);

        public static EntityMatrix GetMatrix(int id) => ServicesQuestion.GetMatrix(id);

        public static List<EntityMatrixRow> GetMatrixRow(int matrixId) => ServicesQuestion.GetMatrixRow(matrixId);

        public static List<EntityMatrixColumn> GetMatrixColumn(int matrixId) => ServicesQuestion.GetMatrixColumn(matrixId);

        public static EntityOpinionScale GetEntityOpinionScale(int id) => ServicesQuestion.GetEntityOpinionScale(id);

        /// <summary>
        /// Only forwards to ServicesQuestion.Delete; unlike Save, no trace entry is constructed
        /// here.
        /// </summary>
        public static bool Delete(int id) => ServicesQuestion.Delete(id);
    }
}
