/*
 * Wraps ServicesEvaluation with the back-office rules for evaluations. Reads and deletes pass
 * straight through, and Exist checks whether an external id is already held by another record.
 * Save turns an editor model into either a create or an update. Delete and Save each construct a
 * TraceLogManager with an action word, the entity kind, the id and a deferred title delegate.
 */
using System.Web;
using System.Collections.Generic;
using Business;
using Entities;
using Models.Areas.BackOffice.EditorFor;
using kernel.Enums;
using Services;

namespace Business
{
    public static class BusinessEvaluation
    {
        public static List<EntityEvaluation> GetAll()
        {
            return ServicesEvaluation.GetAll();
        }

        public static EntityEvaluation Get(int id)
        {
            return ServicesEvaluation.Get(id);
        }

        public static EntityEvaluation Get(string extId)
        {
            return ServicesEvaluation.Get(extId);
        }

        /// <summary>
        /// Returns true only when the external id belongs to a record with a different Id. For
        /// example, asking with Id 5 gives true if "X" is held by record 7 and false if record 5
        /// holds it, so an edited record never clashes with itself.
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
            // Loaded before the delete so that the title is still available to the trace delegate
            // once the row is gone.
            var evaluation = Get(id);
            var result = ServicesEvaluation.Delete(id);
            if (result)
            {
                new TraceLogManager("deleted", "evaluation", id,
                    () => evaluation.Title, false);
            }

            return result;
        }

        public static EntityEvaluation Save(EditorForEvaluation editor, HttpRequestBase request)
        {
            EntityEvaluation evaluation = null;

            int? family = null;
            // A missing or non-numeric family value leaves FamilyId null, so "12" links family 12
            // while "" or "abc" clears the link.
            if (int.TryParse(editor.Family?.Value, out int familyId))
            {
                family = familyId;
            }

            // An editor with no evaluation, or with one whose Id is 0, is treated as a new record.
            var isNew = editor?.Evaluation == null;
            isNew = isNew || editor.Evaluation.Id == 0;

            if (editor != null)
            {
                if (isNew)
                {
                    evaluation = ServicesEvaluation.Create(new EntityEvaluation
                    {
                        ExternalId = editor.ExternalId?.Value,
                        Title = editor.Title.Value,
                        Description = editor.Description?.Value,
                        FamilyId = family,
                    });
                    new TraceLogManager("created", "evaluation", evaluation?.Id,
                        () => evaluation?.Title, false);
                }
                else
                {
                    evaluation = editor.Evaluation;
                    evaluation.ExternalId = editor.ExternalId?.Value;
                    evaluation.Title = editor.Title.Value;
                    evaluation.Description = editor.Description?.Value;
                    evaluation.FamilyId = family;
                    ServicesEvaluation.Update(editor.Evaluation);
                    new TraceLogManager("updated", "evaluation", evaluation.Id,
                        () => evaluation.Title, false);
                }

                // Both branches end by reloading from the service, so the caller gets the stored
                // state rather than the object that was edited.
                evaluation = Get(evaluation.Id);
            }

            return evaluation;
        }
    }
}
