/*
 * Handles evaluation families, which carry a numeric order. Reads and deletes forward to
 * ServicesEvaluationFamily, and Exist checks external ids against other records. Save either
 * creates a family from an editor model or updates the stored one, and constructs a
 * TraceLogManager for the change.
 */
using System.Web;
using System.Collections.Generic;
using Entities;
using Models.Areas.BackOffice.EditorFor;
using Services;

namespace Business
{
    public static class BusinessEvaluationFamily
    {
        public static List<EntityEvaluationFamily> GetAll()
        {
            return ServicesEvaluationFamily.GetAll();
        }

        public static EntityEvaluationFamily Get(int id)
        {
            return ServicesEvaluationFamily.Get(id);
        }

        public static EntityEvaluationFamily Get(string extId)
        {
            return ServicesEvaluationFamily.Get(extId);
        }

        /// <summary>
        /// True only when a family with a different Id already uses the external id, so passing the
        /// record's own Id ignores a match on itself.
        /// </summary>
        public static bool Exist(int Id, string externalId)
        {
            var dataLoader = Get(externalId);
            if (dataLoader != null && dataLoader.Id != Id)
                return true;
            return false;
        }

        public static bool Delete(int id)
        {
            // Fetched first so that the title can still be handed to the trace delegate after the
            // deletion.
            var evaluationFamily = Get(id);
            var result = ServicesEvaluationFamily.Delete(id);
            if (result)
            {
                new TraceLogManager("deleted", "evaluationFamily", id,
                    () => evaluationFamily.Title, false);
            }

            return result;
        }

        public static EntityEvaluationFamily Save(EditorForEvaluationFamily editor, HttpRequestBase request)
        {
            EntityEvaluationFamily evaluationFamily = null;

            // An order that is missing or not a number falls back to 0, the value TryParse leaves
            // in its out parameter on failure.
            int.TryParse(editor.Order?.Value, out int order);
            var isNew = editor?.EvaluationFamily == null;
            isNew = isNew || editor.EvaluationFamily.Id == 0;

            if (editor != null)
            {
                if (isNew)
                {
                    evaluationFamily = ServicesEvaluationFamily.Create(new EntityEvaluationFamily
                    {
                        ExternalId = editor.ExternalId?.Value,
                        Title = editor.Title.Value,
                        Description = editor.Description?.Value,
                        Order = order,
                    });
                    new TraceLogManager("created", "evaluationFamily",
                        evaluationFamily.Id, () => evaluationFamily?.Title, false);
                }
                else
                {
                    // The stored row is reloaded and only the editable fields are overwritten, so
                    // any other stored fields keep their saved values.
                    editor.EvaluationFamily = Get(editor.EvaluationFamily.Id);
                    editor.EvaluationFamily.ExternalId = editor?.ExternalId?.Value;
                    editor.EvaluationFamily.Description = editor?.Description?.Value;
                    editor.EvaluationFamily.Title = editor?.Title?.Value;
                    editor.EvaluationFamily.Order = order;
                    ServicesEvaluationFamily.Update(editor.EvaluationFamily);
                    // Creation returns the service result, whereas this path returns the instance
                    // just written, with no reload after Update.
                    evaluationFamily = editor.EvaluationFamily;
                    new TraceLogManager("updated", "evaluationFamily",
                        evaluationFamily.Id, () => evaluationFamily.Title, false);
                }
            }

            return evaluationFamily;
        }
    }
}
