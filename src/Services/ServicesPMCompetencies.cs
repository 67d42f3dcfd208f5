/*
 * Adds and removes the link between a project member and a competency in PMCompetencies; a
 * repeated add is skipped by on conflict do nothing, so the assigner stays the one recorded first.
 */
namespace Services
{
    /// <summary>
    /// Competencies held by project members (table PMCompetencies).
    /// </summary>
    public static class ServicesPMCompetencies
    {
        public static void AddCompetencies(int competencyId, int projectMemberId, int assignerId) =>
            Db.Execute("insert into PMCompetencies (pm_id, competencies_id, assigner_id) values (@projectMemberId, @competencyId, @assignerId) on conflict do nothing",
                new { competencyId, projectMemberId, assignerId });

        /// <summary>
        /// Removing a link that does not exist deletes no rows.
        /// </summary>
        public static void RemoveCompetencies(int competencyId, int projectMemberId) =>
            Db.Execute("delete from PMCompetencies where pm_id = @projectMemberId and competencies_id = @competencyId", new { competencyId, projectMemberId });
    }
}
