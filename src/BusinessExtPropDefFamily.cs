/*
 * Manages families of external property definitions scoped to a project. Listing, lookup by
 * external id and creation fall back to BusinessCommon.CurrentProjectId when no project is given.
 * Save creates the record or takes the existing one, then writes the editor fields through a
 * reload and Update in both cases. It then stores title and description translations from the
 * request through BusinessTranslations, and finally constructs a TraceLogManager for the change.
 */
using System.Web;
using System.Collections.Generic;
using Entities;
using Models.Areas.BackOffice.EditorFor;
using Services;

namespace Business
{
    public static class BusinessExtPropDefFamily
    {
        public static List<EntityExtPropDefFamily> GetAll()
        {
            return ServicesExtPropDefFamily.GetAll(BusinessCommon.CurrentProjectId);
        }

        public static EntityExtPropDefFamily Get(int id)
        {
            return ServicesExtPropDefFamily.Get(id);
        }

        /// <summary>
        /// The external id is looked up within the given project, or within the current one when
        /// projectId is null.
        /// </summary>
        public static EntityExtPropDefFamily Get(string extId, int? projectId = null)
        {
            if (!projectId.HasValue)
                projectId = BusinessCommon.CurrentProjectId;
            return ServicesExtPropDefFamily.Get(projectId.Value, extId);
        }

        public static bool Exist(int Id, string externalId)
        {
            var dataLoader = Get(externalId);
            // Besides belonging to a record with another Id, the match must sit in the current
            // project to count as a clash.
            if (dataLoader != null && dataLoader.Id != Id && dataLoader.ProjectId == BusinessCommon.CurrentProjectId)
                return true;
            return false;
        }

        public static bool Delete(int id)
        {
            var extPropDef = Get(id);
            var result = ServicesExtPropDefFamily.Delete(id);
            if (result)
            {
                new TraceLogManager("deleted", "extpropfamily", id,
                    () => extPropDef.Title, false);
            }

            return result;
        }

        public static EntityExtPropDefFamily Create(string extId, string title, string description, int order, int? projectId = null)
        {
            if (!projectId.HasValue)
                projectId = BusinessCommon.CurrentProjectId;
            return ServicesExtPropDefFamily.Create(extId, title, description, order, projectId.Value);
        }

        public static int Update(EntityExtPropDefFamily ExtPropDefFamily)
        {
            return ServicesExtPropDefFamily.Update(ExtPropDefFamily);
        }

        public static EntityExtPropDefFamily Save(EditorForDynamicalExternalPropertyFamily editor, HttpRequestBase request = null, int? projectId = null)
        {
            // Here the project only affects creation; existing records are reloaded and updated by
            // id alone.
            if (!projectId.HasValue)
                projectId = BusinessCommon.CurrentProjectId;
            EntityExtPropDefFamily extPropDefFamily = null;

            // A missing or non-numeric order becomes 0.
            int.TryParse(editor.Order?.Value, out int order);
            var isNew = editor?.ExtPropDefFamily == null;
            isNew = isNew || editor.ExtPropDefFamily.Id == 0;

            if (editor != null)
            {
                if (isNew)
                {
                    // The new record is created with the editor values, and the shared step below
                    // then reloads it and writes the same fields again.
                    extPropDefFamily = Create(editor.ExternalId?.Value, editor.Title.Value, editor.Description?.Value, order, projectId);
                }
                else
                {
                    extPropDefFamily = editor.ExtPropDefFamily;
                }

                // New and existing records both go through this reload-and-update step, so the
                // stored row is what gets edited and returned.
                editor.ExtPropDefFamily = Get(extPropDefFamily.Id);
                editor.ExtPropDefFamily.ExtId = editor?.ExternalId?.Value;
                editor.ExtPropDefFamily.Description = editor?.Description?.Value;
                editor.ExtPropDefFamily.Title = editor?.Title?.Value;
                editor.ExtPropDefFamily.Order = order;
                // Update runs before translations are saved. The two translation callbacks take
                // the id of this reloaded record, one writing title translations and the other
                // description translations.
                Update(editor.ExtPropDefFamily);

                // translation
                BusinessTranslations.Save(request, (lng, value) => AddTitleTranslation(lng, value, editor.ExtPropDefFamily.Id),
                    (lng, value) => AddDescriptionTranslation(lng, value, editor.ExtPropDefFamily.Id));

                // The trace entry is built after the translations, with "created" or "updated"
                // chosen by isNew.
                if (isNew)
                {
                    new TraceLogManager("created", "extpropfamily", extPropDefFamily.Id,
                        () => extPropDefFamily?.Title, false);
                }
                else
                {
                    new TraceLogManager("updated", "extpropfamily",
                        extPropDefFamily.Id, () => extPropDefFamily.Title, false);
                }
            }

            return editor.ExtPropDefFamily;
        }

        /// <summary>
        /// Translation reads and writes go straight to ServicesExtPropDefFamily, keyed by language
        /// code and record id.
        /// </summary>
        public static string GetTranslatedTitle(string Lng, int Id)
        {
            return ServicesExtPropDefFamily.GetTranslatedTitle(Lng, Id);
        }

        public static string GetTranslatedDescription(string Lng, int Id)
        {
            return ServicesExtPropDefFamily.GetTranslatedDescription(Lng, Id);
        }

        public static int AddTitleTranslation(string Lng, string TitleTranslation, int Id)
        {
            return ServicesExtPropDefFamily.AddTitleTranslation(Lng, TitleTranslation, Id);
        }

        public static int AddDescriptionTranslation(string Lng, string DescrTranslation, int Id)
        {
            return ServicesExtPropDefFamily.AddDescriptionTranslation(Lng, DescrTranslation, Id);
        }
    }
}
