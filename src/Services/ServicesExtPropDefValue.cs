/*
 * Reads and changes the single allowed values of an extended property definition and their
 * translated labels. Select is internal and is reused by ServicesExtPropDef.GetValues, so both
 * classes map values the same way. Translations live in ObjectLng under the kind ExtPropDefValue.
 * GetTranslatedValue goes from project and key to the definition, then from the value text to its
 * value row, then to that row's label in the given language.
 */
using Entities;

namespace Services
{
    /// <summary>
    /// Allowed values of an extended property (ExtPropDefValue) and their translated labels.
    /// </summary>
    public static class ServicesExtPropDefValue
    {
        internal const string Select = "select v.extpropdefvalue_id as ext_prop_def_value_id, v.extpropdef_id as ext_prop_def_id, v.value from ExtPropDefValue v ";

        public static EntityExtPropDefValue Get(int id) => Db.First<EntityExtPropDefValue>(Select + "where v.extpropdefvalue_id = @id", new { id });

        public static EntityExtPropDefValue GetByValue(int extPropDefId, string value) =>
            Db.First<EntityExtPropDefValue>(Select + "where v.extpropdef_id = @extPropDefId and v.value = @value", new { extPropDefId, value });

        /// <summary>Sets the value; with dropTranslations its translated labels are removed too.</summary>
        public static int Update(int id, string value, bool dropTranslations)
        {
            // Translations are keyed by value id, not by text, so they stay after the text changes
            // unless dropTranslations clears them.
            if (dropTranslations)
                Db.Execute("delete from ObjectLng where kind = 'ExtPropDefValue' and object_id = @id", new { id });
            return Db.Execute("update ExtPropDefValue set value = @value where extpropdefvalue_id = @id", new { id, value });
        }

        public static bool Drop(int id)
        {
            // Translations go first so none stay attached to a removed id.
            Db.Execute("delete from ObjectLng where kind = 'ExtPropDefValue' and object_id = @id", new { id });
            return Db.Execute("delete from ExtPropDefValue where extpropdefvalue_id = @id", new { id }) > 0;
        }

        public static int AddTranslation(string lng, string value, int id) => LngStore.Set("ExtPropDefValue", "label", lng, value, id);

        public static string GetTranslatedLabel(string lng, int id) => LngStore.Get("ExtPropDefValue", "label", lng, id);

        /// <summary>The label in lng of the value of the project's property key, null when it has none.</summary>
        public static string GetTranslatedValue(int projectId, string key, string lng, string value) =>
            Db.First<string>("select t.value from ExtPropDef d join ExtPropDefValue v on v.extpropdef_id = d.extpropdef_id join ObjectLng t on t.kind = 'ExtPropDefValue' " +
                "and t.object_id = v.extpropdefvalue_id and t.field = 'label' and t.lng = @lng where d.project_id = @projectId and d.ep_key = @key and v.value = @value",
                new { projectId, key, lng, value });
    }
}
