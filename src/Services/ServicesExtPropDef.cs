/*
 * Handles a project's extended property definitions: reading them with a label translated into a
 * requested language, updating them, dropping them with their dependents, and managing their
 * allowed values. Every read shares Select, whose translated_label falls back to the base label
 * when ObjectLng has no label in @lng, so each call must bind lng. The lookups by id, ext id and
 * lowercase key pass an empty lng. Allowed values are inserted here but read through
 * ServicesExtPropDefValue.Select, so that class's columns decide how the values are mapped.
 */
using System.Collections.Generic;
using System.Linq;
using Entities;

namespace Services
{
    /// <summary>
    /// Definitions of the extended properties of a project (ExtPropDef) and their allowed values (ExtPropDefValue).
    /// </summary>
    public static class ServicesExtPropDef
    {
        /// <summary>
        /// The stored label and its translation come back in one statement. d.ep_key is aliased to
        /// key and d.extpropdef_id to ext_prop_def_id so the columns map onto the entity.
        /// </summary>
        const string Select = "select d.extpropdef_id as ext_prop_def_id, d.project_id, d.ep_key as key, d.label, d.type, d.kind, d.is_idea_public, d.forced_in_learn, d.ext_id, " +
            "d.family_id, d.sort_order, d.display_in_report, d.editable, d.mandatory, d.is_search_filter, d.is_search_filter_guest, " +
            "coalesce((select value from ObjectLng t where t.kind = 'ExtPropDef' and t.object_id = d.extpropdef_id and t.field = 'label' and t.lng = @lng), d.label) as translated_label " +
            "from ExtPropDef d ";

        public static EntityExtPropDef Get(int id) => Db.First<EntityExtPropDef>(Select + "where d.extpropdef_id = @id", new { id, lng = "" });

        public static EntityExtPropDef GetByExtId(int projectId, string extId) =>
            Db.First<EntityExtPropDef>(Select + "where d.project_id = @projectId and d.ext_id = @extId", new { projectId, extId, lng = "" });

        /// <summary>The definition whose label, or label translated in lng, is the given one.</summary>
        public static EntityExtPropDef GetByLabel(int projectId, string label, string lng) =>
            Db.First<EntityExtPropDef>(Select + "where d.project_id = @projectId and (d.label = @label or exists (select 1 from ObjectLng t where t.kind = 'ExtPropDef' " +
                "and t.object_id = d.extpropdef_id and t.field = 'label' and t.lng = @lng and t.value = @label)) order by d.extpropdef_id", new { projectId, label, lng });

        public static IEnumerable<EntityExtPropDef> GetByKey(string key, int projectId, string lng = null) =>
            Db.Query<EntityExtPropDef>(Select + "where d.project_id = @projectId and d.ep_key = @key order by d.extpropdef_id", new { projectId, key, lng = lng ?? "" });

        /// <summary>
        /// Keys are compared case-insensitively, so keys that differ only in case come back
        /// together, ordered by id.
        /// </summary>
        public static IEnumerable<EntityExtPropDef> GetByKeyLower(string key, int projectId) =>
            Db.Query<EntityExtPropDef>(Select + "where d.project_id = @projectId and lower(d.ep_key) = lower(@key) order by d.extpropdef_id", new { projectId, key, lng = "" });

        /// <summary>
        /// Kind is cast to int for the parameter. Every listed column is overwritten, so a field
        /// left unset on the entity is written as it stands.
        /// </summary>
        public static void Update(EntityExtPropDef extPropDef) =>
            Db.Execute("update ExtPropDef set ep_key = @Key, label = @Label, type = @Type, is_idea_public = @IsIdeaPublic, forced_in_learn = @ForcedInLearn, " +
                "ext_id = @ExtId, kind = @Kind, family_id = @FamilyId, sort_order = @SortOrder, display_in_report = @DisplayInReport, editable = @Editable, " +
                "mandatory = @Mandatory, is_search_filter = @IsSearchFilter, is_search_filter_guest = @IsSearchFilterGuest where extpropdef_id = @ExtPropDefId",
                new
                {
                    extPropDef.Key, extPropDef.Label, extPropDef.Type, extPropDef.IsIdeaPublic, extPropDef.ForcedInLearn, extPropDef.ExtId, Kind = (int)extPropDef.Kind,
                    extPropDef.FamilyId, extPropDef.SortOrder, extPropDef.DisplayInReport, extPropDef.Editable, extPropDef.Mandatory, extPropDef.IsSearchFilter,
                    extPropDef.IsSearchFilterGuest, extPropDef.ExtPropDefId
                });

        /// <summary>Deletes the definition with its values and translations.</summary>
        public static bool Drop(int id)
        {
            // Value translations are deleted while the ExtPropDefValue rows still exist, because
            // the subquery finds the value ids through those rows; once the values are gone, those
            // ObjectLng rows could no longer be matched.
            Db.Execute("delete from ObjectLng where kind = 'ExtPropDefValue' and object_id in (select extpropdefvalue_id from ExtPropDefValue where extpropdef_id = @id); " +
                "delete from ExtPropDefValue where extpropdef_id = @id; delete from ObjectLng where kind = 'ExtPropDef' and object_id = @id", new { id });
            return Db.Execute("delete from ExtPropDef where extpropdef_id = @id", new { id }) > 0;
        }

        public static int AddTranslation(string lng, string value, int id) => LngStore.Set("ExtPropDef", "label", lng, value, id);

        public static string GetTranslatedLabel(string lng, int id) => LngStore.Get("ExtPropDef", "label", lng, id);

        public static int AddValue(int extPropDefId, string value) =>
            Db.Scalar<int>("insert into ExtPropDefValue (extpropdef_id, value) values (@extPropDefId, @value) returning extpropdefvalue_id", new { extPropDefId, value });

        /// <summary>The allowed values, with their label translated in the current culture when asked.</summary>
        public static List<EntityExtPropDefValue> GetValues(int extPropDefId, bool loadTranslatedLabel)
        {
            var values = Db.Query<EntityExtPropDefValue>(ServicesExtPropDefValue.Select + "where v.extpropdef_id = @extPropDefId order by v.extpropdefvalue_id", new { extPropDefId });
            // When translations are asked for, each value costs one more lookup; if no translation
            // exists in Common.CurrentCulture, the raw value is used as the label.
            if (loadTranslatedLabel)
                values.ForEach(x => x.TranslatedLabel = ServicesExtPropDefValue.GetTranslatedLabel(Common.CurrentCulture, x.ExtPropDefValueId) ?? x.Value);
            return values;
        }
    }
}
