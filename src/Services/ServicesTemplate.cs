/*
 * Reads and writes studio templates, whose names may be replaced by a translated title kept in
 * ObjectLng. Every read shares one select that left-joins the title translation for an lng
 * parameter, so each query must bind lng; the reads other than TemplateGet bind an empty string.
 * Create inserts a row and then rereads it through TemplateGet, and Delete removes the template's
 * translations before the template row.
 */
using System.Collections.Generic;
using Entities;

namespace Services
{
    /// <summary>
    /// Studio templates (views resources are built with), with translated titles.
    /// </summary>
    public static class ServicesTemplate
    {
        /// <summary>
        /// The left join keeps templates that have no translation, and coalesce then falls back to
        /// t.name; enabled is an integer column, as Create and the filter show.
        /// </summary>
        const string Select =
            "select t.template_id as id, coalesce(l.value, t.name) as name, t.enabled, t.position, t.view, t.kind, t.thumbnail, t.ext_id from StudioTemplate t " +
            "left join ObjectLng l on l.kind = 'Template' and l.field = 'title' and l.object_id = t.template_id and l.lng = @lng";

        /// <summary>The template, its name translated in lng when a translation exists.</summary>
        public static EntityTemplate TemplateGet(string lng, int templateId) =>
            Db.First<EntityTemplate>(Select + " where t.template_id = @templateId", new { lng = lng ?? "", templateId });

        /// <summary>
        /// A null enabled returns every template; otherwise any nonzero stored value counts as
        /// enabled.
        /// </summary>
        public static List<EntityTemplate> TemplateGetAll(bool? enabled = null) =>
            Db.Query<EntityTemplate>(Select + " where (@enabled::boolean is null or (t.enabled <> 0) = @enabled) order by t.position, t.name", new { lng = "", enabled });

        public static List<EntityTemplate> TemplateGetAllEnabled() => TemplateGetAll(true);

        public static EntityTemplate GetByExtId(string extId) => Db.First<EntityTemplate>(Select + " where t.ext_id = @extId", new { lng = "", extId });

        public static EntityTemplate Create(string name, bool enabled, string view, int kind)
        {
            // enabled is written as 1 or 0 to match the integer test in TemplateGetAll.
            var id = Db.Scalar<int>("insert into StudioTemplate (name, enabled, view, kind) values (@name, @enabled, @view, @kind) returning template_id",
                new { name, enabled = enabled ? 1 : 0, view, kind });
            return TemplateGet(null, id);
        }

        public static bool Update(EntityTemplate template) =>
            Db.Execute("update StudioTemplate set name = @Name, enabled = @Enabled, position = @Position, view = @View, kind = @Kind, thumbnail = @Thumbnail, " +
                "ext_id = @ExtId where template_id = @Id",
                new { template.Name, template.Enabled, template.Position, template.View, template.Kind, template.Thumbnail, template.ExtId, template.Id }) > 0;

        public static bool Delete(int templateId)
        {
            // ObjectLng rows refer to the template only by kind and object_id, so they are removed
            // here first.
            Db.Execute("delete from ObjectLng where kind = 'Template' and object_id = @templateId", new { templateId });
            return Db.Execute("delete from StudioTemplate where template_id = @templateId", new { templateId }) > 0;
        }

        public static bool AddTitleTranslation(string lng, string translation, int templateId) => LngStore.Set("Template", "title", lng, translation, templateId) > 0;

        public static bool AddDescriptionTranslation(string lng, string translation, int templateId) => LngStore.Set("Template", "descr", lng, translation, templateId) > 0;

        public static string GetTranslatedTitle(string lng, int templateId) => LngStore.Get("Template", "title", lng, templateId);
    }
}
