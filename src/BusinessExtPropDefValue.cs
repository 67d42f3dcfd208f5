/*
 * Handles the allowed values of an external property definition. Lookups, adds and drops forward
 * to the services. Save adds a new value or reloads an existing one, then writes a trimmed copy of
 * the text together with its label translations. GetTranslationForValue falls back to the raw
 * value when no translation exists.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Entities;
using Models.Areas.BackOffice.EditorFor;
using Services;

namespace Business
{
    public static class BusinessExtPropDefValue
    {
        #region "Get"

        public static EntityExtPropDefValue Get(int extPropDefId)
        {
            return ServicesExtPropDefValue.Get(extPropDefId);
        }

        public static EntityExtPropDefValue GetByValue(int extPropDefId, string extPropDefValue)
        {
            return ServicesExtPropDefValue.GetByValue(extPropDefId, extPropDefValue);
        }

        public static string GetTranslatedLabel(string lng, int extPropDefValueId)
        {
            return ServicesExtPropDefValue.GetTranslatedLabel(lng, extPropDefValueId);
        }

        #endregion

        #region "Add"

        public static int AddTranslation(string lng, string translation, int extPropDefValueId)
        {
            return ServicesExtPropDefValue.AddTranslation(lng, translation, extPropDefValueId);
        }

        public static EntityExtPropDefValue Save(EditorForDynamicalExternalPropertyValue editor, HttpRequestBase request)
        {
            if (editor != null)
            {
                // A missing value entity, or one whose ExtPropDefValueId is 0, means the value is
                // new, so it is first added under editor.ExtPropDefId.
                if (editor?.ExternalPropertyValue == null || editor.ExternalPropertyValue.ExtPropDefValueId == 0)
                {
                    var extPropDefValueId = ServicesExtPropDef.AddValue(editor.ExtPropDefId, editor.Value.Value);
                    // Reloading by the new id gives the editor the stored entity before the
                    // trimmed text is applied below.
                    editor.ExternalPropertyValue = Get(extPropDefValueId);
                }
                else
                {
                    editor.ExternalPropertyValue = Get(editor.ExternalPropertyValue.ExtPropDefValueId);
                }

                // Trimming happens after creation, so a new value is first added with its raw
                // text, such as "  Red ", and then updated to "Red".
                editor.ExternalPropertyValue.Value = editor.Value?.Value?.Trim();
                // The update runs before translations, and both translation callbacks given to
                // BusinessTranslations.Save write the same per-language label for this value id.
                ServicesExtPropDefValue.Update(editor.ExternalPropertyValue.ExtPropDefValueId, editor.ExternalPropertyValue.Value, false);

                // translation
                BusinessTranslations.Save(request, (lng, value) => AddTranslation(lng, value, editor.ExternalPropertyValue.ExtPropDefValueId),
                    (lng, value) => AddTranslation(lng, value, editor.ExternalPropertyValue.ExtPropDefValueId));
            }

            return editor?.ExternalPropertyValue;
        }

        public static List<EntityExtPropDefValue> GetValues(int extPropDefId, bool loadTranslatedLabel = true)
        {
            return ServicesExtPropDef.GetValues(extPropDefId, loadTranslatedLabel);
        }

        #endregion

        #region "Translations"

        public static string GetTranslationForValue(int projectId, string key, string lng, string value)
        {
            var translation = ServicesExtPropDefValue.GetTranslatedValue(projectId, key, lng, value);
            // A null, empty or whitespace-only translation returns the input value instead, so an
            // untranslated value is shown exactly as given.
            return string.IsNullOrWhiteSpace(translation) ? value : translation;
        }

        #endregion

        #region "Add Value"

        public static int AddValue(int extPropDefId, string key)
        {
            return ServicesExtPropDef.AddValue(extPropDefId, key);
        }

        #endregion

        #region "Drop"

        public static bool Drop(int id)
        {
            return ServicesExtPropDefValue.Drop(id);
        }

        #endregion
    }
}
