/*
 * Stores the e-mail templates used by animation plans in EMP_Template. Each language has one
 * translation row per (template_id, lng) that holds both subject and body. Create inserts and
 * reads the row back through Load. AddTranslation upserts, so a language never has more than one
 * row, and the two getters each read one column of it. Drop removes the translations before the
 * template.
 */
using Entities;

namespace Services
{
    /// <summary>
    /// E-mail templates of the animation plans (table EMP_Template, translations in EMP_TemplateTranslation).
    /// </summary>
    public static class ServicesEmpTemplate
    {
        /// <summary>
        /// The trailing space lets callers append a where clause directly.
        /// </summary>
        const string Select = "select template_id, project_id, author_id, label, description, subject, body, ext_id from EMP_Template ";

        public static EntityEmpTemplate Load(int templateId)
        {
            return Db.First<EntityEmpTemplate>(Select + "where template_id = @templateId", new { templateId });
        }

        public static EntityEmpTemplate LoadByExtId(string extId, int projectId)
        {
            // ext_id is scoped to the project here, so the same value may be used in other
            // projects.
            return Db.First<EntityEmpTemplate>(Select + "where ext_id = @extId and project_id = @projectId", new { extId, projectId });
        }

        public static EntityEmpTemplate Create(string label, string description, string subject, string body, int authorId, int projectId)
        {
            // ext_id is not set at creation; Update sets it.
            int templateId = Db.Scalar<int>("insert into EMP_Template (label, description, subject, body, author_id, project_id) " +
                "values (@label, @description, @subject, @body, @authorId, @projectId) returning template_id",
                new { label, description, subject, body, authorId, projectId });
            return Load(templateId);
        }

        public static int Update(string label, string description, string subject, string body, int templateId, string extId)
        {
            // Every field is overwritten from the arguments, so a null argument clears that
            // column. Returns the affected row count.
            return Db.Execute("update EMP_Template set label = @label, description = @description, subject = @subject, body = @body, ext_id = @extId " +
                "where template_id = @templateId", new { label, description, subject, body, extId, templateId });
        }

        public static bool Drop(int templateId)
        {
            Db.Execute("delete from EMP_TemplateTranslation where template_id = @templateId", new { templateId });
            return Db.Execute("delete from EMP_Template where template_id = @templateId", new { templateId }) > 0;
        }

        public static int AddTranslation(string lng, string subject, string body, int templateId)
        {
            // A second call for the same language replaces subject and body together; passing null
            // for one of them clears it.
            return Db.Execute("insert into EMP_TemplateTranslation (template_id, lng, subject, body) values (@templateId, @lng, @subject, @body) " +
                "on conflict (template_id, lng) do update set subject = excluded.subject, body = excluded.body", new { templateId, lng, subject, body });
        }

        public static string GetTranslatedSubject(string lng, int templateId)
        {
            // Matches the language exactly, with no fallback to the template's base subject or
            // body.
            return Db.First<string>("select subject from EMP_TemplateTranslation where template_id = @templateId and lng = @lng", new { templateId, lng });
        }

        public static string GetTranslatedBody(string lng, int templateId)
        {
            return Db.First<string>("select body from EMP_TemplateTranslation where template_id = @templateId and lng = @lng", new { templateId, lng });
        }
    }
}
