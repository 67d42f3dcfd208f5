/*
 * Manages a project's custom reports. GetAll merges the translated title and description in SQL
 * through two joins on ObjectLng, and the other reads use the plain column list. The translation
 * getters and setters go through LngStore with Kind and the field names "title" and "descr", the
 * same values that GetAll's joins match on.
 */
using System.Collections.Generic;
using Entities;

namespace Services
{
    /// <summary>
    /// Custom reports (table CustomReports) with their title and description translations (ObjectLng).
    /// </summary>
    public static class ServicesCustomReports
    {
        /// <summary>
        /// Must equal the literal 'CustomReports' used in GetAll's joins, or stored translations
        /// will not be found there.
        /// </summary>
        const string Kind = "CustomReports";

        /// <summary>
        /// Untranslated columns; the trailing space lets callers append "where".
        /// </summary>
        const string Select = "select id, project_id, title, file_name, description, ext_id from CustomReports ";

        /// <summary>
        /// The reports of the project, with title and description in the language when translated.
        /// </summary>
        public static List<EntityCustomReports> GetAll(string lng, int projectId)
        {
            // Each field has its own join, and an empty or missing translation falls back to the
            // base column. For example, a report titled "Sales" with the fr title "Ventes" shows
            // "Ventes" for lng "fr" but is still sorted by "Sales", because ordering uses r.title.
            return Db.Query<EntityCustomReports>(
                "select r.id, r.project_id, coalesce(nullif(tt.value, ''), r.title) as title, r.file_name, " +
                "coalesce(nullif(td.value, ''), r.description) as description, r.ext_id from CustomReports r " +
                "left join ObjectLng tt on tt.kind = 'CustomReports' and tt.object_id = r.id and tt.field = 'title' and tt.lng = @lng " +
                "left join ObjectLng td on td.kind = 'CustomReports' and td.object_id = r.id and td.field = 'descr' and td.lng = @lng " +
                "where r.project_id = @projectId order by r.title", new { lng = lng ?? string.Empty, projectId });
        }

        public static EntityCustomReports Get(int id)
        {
            return Db.First<EntityCustomReports>(Select + "where id = @id", new { id });
        }

        public static EntityCustomReports GetByFileName(string fileName, int projectId)
        {
            // The file name is only unique within a project, so the project is part of the match.
            return Db.First<EntityCustomReports>(Select + "where file_name = @fileName and project_id = @projectId", new { fileName, projectId });
        }

        public static EntityCustomReports GetByExtId(int projectId, string extId)
        {
            return Db.First<EntityCustomReports>(Select + "where ext_id = @extId and project_id = @projectId", new { extId, projectId });
        }

        public static EntityCustomReports Create(string title, string fileName, string description, string extId, int projectId)
        {
            // Inserts the row, then reads it back through Get using the returned id.
            int id = Db.Scalar<int>("insert into CustomReports (title, file_name, description, ext_id, project_id) " +
                "values (@title, @fileName, @description, @extId, @projectId) returning id", new { title, fileName, description, extId, projectId });
            return Get(id);
        }

        public static int Update(EntityCustomReports report)
        {
            // Overwrites all four fields, nulls included, and returns the number of rows changed.
            return Db.Execute("update CustomReports set title = @Title, file_name = @FileName, description = @Description, ext_id = @ExtId where id = @Id",
                new { report.Title, report.FileName, report.Description, report.ExtId, report.Id });
        }

        public static string GetTranslatedTitle(int id, string lng)
        {
            // "title" is the field name that GetAll's title join matches.
            return LngStore.Get(Kind, "title", lng, id);
        }

        public static int AddTranslationTitle(int id, string lng, string translation)
        {
            return LngStore.Set(Kind, "title", lng, translation, id);
        }

        public static string GetTranslatedDescr(int id, string lng)
        {
            // "descr" is the field name that GetAll's description join matches.
            return LngStore.Get(Kind, "descr", lng, id);
        }

        public static int AddDescrTranslation(int id, string lng, string translation)
        {
            return LngStore.Set(Kind, "descr", lng, translation, id);
        }
    }
}
