/*
 * Loads, creates and queries project competencies in the Competencies table through Db, and lists
 * the ideas linked to a competency through the IdeaCompetencies join table. The loading
 * constructor copies a found row onto the new instance, and Create inserts a row and keeps the
 * values it wrote.
 */
using System.Collections.Generic;
using System.Linq;
using Entities;
using Services;

namespace kernel
{
    /// <summary>
    /// A competency of a project (row of Competencies) that ideas teach and members hold.
    /// </summary>
    public class Competencies : EntityCompetency
    {
        public int ProjectId { get; set; }

        public Competencies()
        {
        }

        public Competencies(int competenciesId)
        {
            var row = Db.First<Competencies>("select competencies_id, project_id, label, descriptif from Competencies where competencies_id = @competenciesId", new { competenciesId });
            // When no row matches, the instance keeps its defaults, so CompetenciesId stays 0.
            if (row != null)
            {
                CompetenciesId = row.CompetenciesId;
                ProjectId = row.ProjectId;
                Label = row.Label;
                Descriptif = row.Descriptif;
            }
        }

        public int Create(int projectId, string label, string description)
        {
            // The returning clause gives the new id in the same statement; the instance is then
            // filled from the arguments, not reread.
            CompetenciesId = Db.Scalar<int>("insert into Competencies (project_id, label, descriptif) values (@projectId, @label, @description) returning competencies_id",
                new { projectId, label, description });
            ProjectId = projectId;
            Label = label;
            Descriptif = description;
            return CompetenciesId;
        }

        /// <summary>The ideas that teach the competency.</summary>
        public static List<EntityIdea> GetIdeas(int competenciesId)
        {
            // Ids come in ascending order, each idea is fetched with its own ServicesIdea.Get
            // call, and null lookups are dropped, so three linked ids with one missing idea give
            // two ideas in id order.
            return Db.Query<int>("select idea_id from IdeaCompetencies where competencies_id = @competenciesId order by idea_id", new { competenciesId })
                .Select(id => ServicesIdea.Get(id)).Where(x => x != null).ToList();
        }
    }
}
