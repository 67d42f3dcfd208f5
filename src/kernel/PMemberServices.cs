using System.Collections.Generic;
using Entities;
using Services;

namespace kernel
{
    /// <summary>
    /// Lookups on a project member.
    /// </summary>
    public static class PMemberServices
    {
        /// <summary>The competencies the project member holds.</summary>
        public static List<EntityCompetency> GetCompetencies(int projectMemberId)
        {
            return Db.Query<EntityCompetency>("select c.competencies_id, c.label from PMCompetencies pc join Competencies c on c.competencies_id = pc.competencies_id "
                + "where pc.pm_id = @projectMemberId order by c.label", new { projectMemberId });
        }
    }
}
