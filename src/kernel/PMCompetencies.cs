using System.Data;

namespace kernel
{
    /// <summary>
    /// The competencies held by project members (rows of PMCompetencies).
    /// </summary>
    public static class PMCompetencies
    {
        /// <summary>The members holding the competency (table "result": pm_id, competencies_id).</summary>
        public static DataSet PMCompetenciesById(int competenciesId)
        {
            return Services.DataSetQuery.Fill("select pm_id, competencies_id from PMCompetencies where competencies_id = @competenciesId", new { competenciesId });
        }
    }
}
