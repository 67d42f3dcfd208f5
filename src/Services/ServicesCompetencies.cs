/*
 * Reads, updates and deletes competencies, and keeps their per-language label and description in
 * CompetenciesTranslation. That table holds one row per competency and language, with both a label
 * and a description column. AddTranslation and AddDescrTranslation each upsert that row and touch
 * only their own column, so either one can be set first. Delete removes the translations and
 * detaches child competencies before it deletes the competency row.
 */
using Entities;

namespace Services
{
    /// <summary>
    /// Competencies (table Competencies) with their label and description translations (CompetenciesTranslation).
    /// </summary>
    public static class ServicesCompetencies
    {
        /// <summary>
        /// disabled is stored as an integer and is read as a boolean through "&lt;&gt; 0". The
        /// trailing space lets callers append "where".
        /// </summary>
        const string Select =
            "select competencies_id, project_id, parent_id, label, descriptif, ext_id, type, disabled <> 0 as disabled, author_id from Competencies ";

        public static EntityCompetency Get(int competencyId)
        {
            return Db.First<EntityCompetency>(Select + "where competencies_id = @competencyId", new { competencyId });
        }

        public static EntityCompetency GetByExtId(int projectId, string extId)
        {
            // Matches on project and external id only, without a type filter.
            return Db.First<EntityCompetency>(Select + "where project_id = @projectId and ext_id = @extId", new { projectId, extId });
        }

        public static int Update(EntityCompetency competency)
        {
            // Every listed column is overwritten, with nulls included, and the boolean Disabled is
            // stored as 1 or 0. Returns the number of rows changed, so 0 when the id is unknown.
            return Db.Execute("update Competencies set label = @Label, descriptif = @Descriptif, ext_id = @ExtId, type = @Type, " +
                "disabled = case when @Disabled then 1 else 0 end where competencies_id = @CompetenciesId",
                new { competency.Label, competency.Descriptif, competency.ExtId, competency.Type, competency.Disabled, competency.CompetenciesId });
        }

        public static int Delete(int competenciesId)
        {
            // Two statements run in one command: translations go first, and children become
            // top-level instead of being deleted.
            Db.Execute("delete from CompetenciesTranslation where competencies_id = @competenciesId; " +
                "update Competencies set parent_id = null where parent_id = @competenciesId", new { competenciesId });
            // Returns the number of competency rows deleted, which is 0 when the id is unknown.
            return Db.Execute("delete from Competencies where competencies_id = @competenciesId", new { competenciesId });
        }

        public static int AddTranslation(string lng, string translation, int competenciesId)
        {
            // The upsert relies on a unique (competencies_id, lng) pair. For example,
            // AddTranslation("en", "Leadership", 5) followed by AddDescrTranslation("en", "…", 5)
            // leaves one row holding both values, and an existing description is kept here.
            return Db.Execute("insert into CompetenciesTranslation (competencies_id, lng, label) values (@competenciesId, @lng, @translation) " +
                "on conflict (competencies_id, lng) do update set label = excluded.label", new { competenciesId, lng, translation });
        }

        public static int AddDescrTranslation(string lng, string translation, int competenciesId)
        {
            return Db.Execute("insert into CompetenciesTranslation (competencies_id, lng, description) values (@competenciesId, @lng, @translation) " +
                "on conflict (competencies_id, lng) do update set description = excluded.description", new { competenciesId, lng, translation });
        }

        public static string GetTranslatedLabel(string lng, int competencyId)
        {
            // When only a description was saved for this language, the row exists but its label is
            // null.
            return Db.First<string>("select label from CompetenciesTranslation where competencies_id = @competencyId and lng = @lng", new { competencyId, lng });
        }

        public static string GetTranslatedDescription(string lng, int competencyId)
        {
            return Db.First<string>("select description from CompetenciesTranslation where competencies_id = @competencyId and lng = @lng", new { competencyId, lng });
        }
    }
}
