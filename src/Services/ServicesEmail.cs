/*
 * Reads and writes a project's e-mail templates in the Email table, with subject and body
 * overrides for each language kept through LngStore under Kind. Get and GetAll go through Select,
 * which left-joins the subject and body translation rows for @lng and falls back to the base
 * column when a translation is missing or empty. Create and Update write only the base columns,
 * and the Add*Translation methods write the overrides. Delete removes translation rows before the
 * template row. LoadFromXml fills subject and body from a file instead of the database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Entities;

namespace Services
{
    /// <summary>
    /// E-mail templates of a project (table Email) with subject and body translations (ObjectLng, kind "Email").
    /// </summary>
    public static class ServicesEmail
    {
        /// <summary>
        /// The SQL in Select and Delete writes 'Email' as a literal rather than using this
        /// constant, so any change to this value must be made in those queries as well.
        /// </summary>
        const string Kind = "Email";

        /// <summary>
        /// The where clause is appended after the joins, so it can also carry an order by.
        /// nullif(value, '') turns an empty translation into null, which lets coalesce fall back to
        /// e.subject or e.body. visible &lt;&gt; 0 reads the stored integer as a boolean.
        /// </summary>
        static string Select(string where) =>
            "select e.id, e.project_id, e.title, coalesce(nullif(ts.value, ''), e.subject) as subject, coalesce(nullif(tb.value, ''), e.body) as body, " +
            "e.ext_id as external_id, e.informations, e.context, e.visible <> 0 as visible from Email e " +
            "left join ObjectLng ts on ts.kind = 'Email' and ts.object_id = e.id and ts.field = 'subject' and ts.lng = @lng " +
            "left join ObjectLng tb on tb.kind = 'Email' and tb.object_id = e.id and tb.field = 'body' and tb.lng = @lng " + where;

        public static List<EntityEmail> GetAll(string lng, int projectId)
        {
            // lng ?? string.Empty keeps @lng bound to a non-null string for both joins.
            return Db.Query<EntityEmail>(Select("where e.project_id = @projectId order by e.title"), new { lng = lng ?? string.Empty, projectId });
        }

        public static EntityEmail Get(int id)
        {
            // Select references @lng, so the parameter must be bound even for a lookup by id.
            return Db.First<EntityEmail>(Select("where e.id = @id"), new { id, lng = string.Empty });
        }

        /// <summary>
        /// The template of the project with this external id, subject and body in the culture when translated.
        /// </summary>
        public static EntityEmail Get(int projectId, string extId, string culture)
        {
            return Db.First<EntityEmail>(Select("where e.project_id = @projectId and e.ext_id = @extId"), new { projectId, extId, lng = culture ?? string.Empty });
        }

        public static EntityEmail Create(int projectId, string title, string subject, string body, string extId, string infos)
        {
            // The insert does not set context or visible. It returns the new id, and the row is
            // then read back through Get so the caller gets the same column shape as the other
            // reads.
            int id = Db.Scalar<int>("insert into Email (project_id, title, subject, body, ext_id, informations) " +
                "values (@projectId, @title, @subject, @body, @extId, @infos) returning id", new { projectId, title, subject, body, extId, infos });
            return Get(id);
        }

        public static int Update(EntityEmail email)
        {
            // Overwrites every editable column from the entity, nulls included. Visible is stored
            // as 1 or 0, which matches visible <> 0 in Select. Subject and Body go to the base
            // columns, so an entity read with a language carries the translated text at that
            // point. Returns the affected row count, which is 0 for an unknown id.
            return Db.Execute("update Email set title = @Title, subject = @Subject, body = @Body, ext_id = @ExternalId, informations = @Informations, " +
                "context = @Context, visible = case when @Visible then 1 else 0 end where id = @Id",
                new { email.Title, email.Subject, email.Body, email.ExternalId, email.Informations, email.Context, email.Visible, email.Id });
        }

        public static bool Delete(int id)
        {
            // Translation rows are removed first so none is left for the deleted id. The returned
            // flag reflects only the Email delete.
            Db.Execute("delete from ObjectLng where kind = 'Email' and object_id = @id", new { id });
            return Db.Execute("delete from Email where id = @id", new { id }) > 0;
        }

        /// <summary>
        /// Translations are read and written through LngStore with Kind and the field name
        /// 'subject' or 'body', the same field values that Select joins on.
        /// </summary>
        public static string GetTranslatedSubject(string lng, int id)
        {
            return LngStore.Get(Kind, "subject", lng, id);
        }

        public static string GetTranslatedBody(string lng, int id)
        {
            return LngStore.Get(Kind, "body", lng, id);
        }

        public static int AddSubjectTranslation(string lng, string translation, int id)
        {
            // Returns whatever LngStore.Set returns.
            return LngStore.Set(Kind, "subject", lng, translation, id);
        }

        public static int AddBodyTranslation(string lng, string translation, int id)
        {
            return LngStore.Set(Kind, "body", lng, translation, id);
        }

        /// <summary>
        /// Fills the subject and body of the e-mail from an XML template file, read as kernel.Email reads it; the path is
        /// taken from the program's base folder when fromBaseDirectory is true. The e-mail comes back unchanged when the
        /// file does not exist.
        /// </summary>
        public static EntityEmail LoadFromXml(string path, string culture, bool fromBaseDirectory, EntityEmail email)
        {
            // Backslashes become the platform separator, so Windows-style relative paths also
            // resolve on other systems. A null path becomes empty.
            string fullPath = (path ?? string.Empty).Replace('\\', Path.DirectorySeparatorChar);
            // Path.Combine returns the second argument unchanged when it is rooted, so an absolute
            // path ignores fromBaseDirectory. GetFullPath then resolves . and .. segments. With
            // fromBaseDirectory false, an empty path reaches GetFullPath, which throws
            // ArgumentException.
            fullPath = Path.GetFullPath(fromBaseDirectory ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fullPath) : fullPath);
            if (!File.Exists(fullPath))
            {
                // A missing file returns the argument as given, which may be null.
                return email;
            }
            var template = new kernel.Email();
            template.LoadFromXml(fullPath, culture);
            // A null email is replaced only once the file exists. A null Subject or Body from the
            // template keeps the entity's current value.
            email = email ?? new EntityEmail();
            email.Subject = template.Subject ?? email.Subject;
            email.Body = template.Body ?? email.Body;
            return email;
        }
    }
}
