/*
 * Reads and writes the IdeaLinkedIdea rows that place linked resources, grouped by section, inside
 * a main resource, and ranks those resources by recent views. Every link read uses one column list
 * and one sort order, so callers get links grouped by section position and then by position. Save
 * picks insert or update from the link's id. The three TopThree methods differ only by the
 * calendar period passed to date_trunc.
 */
using System.Collections.Generic;
using Entities;

namespace Services
{
    /// <summary>
    /// Resources linked into a main resource (modules, books): sections and the resources placed in them (IdeaLinkedIdea).
    /// </summary>
    public static class ServicesIdeaLinkedIdea
    {
        const string Select = "select l.id, l.main_idea_id, l.linked_idea_id, l.position, l.project_id, l.section_idea_id, l.section_position from IdeaLinkedIdea l ";

        /// <summary>
        /// Sorting by section, then by position inside it, with the id last, keeps the order stable
        /// when two links share both positions.
        /// </summary>
        const string Order = " order by l.section_position, l.position, l.id";

        public static List<EntityLinkedIdea> GetByMainIdeaId(int mainIdeaId) =>
            Db.Query<EntityLinkedIdea>(Select + "where l.main_idea_id = @mainIdeaId" + Order, new { mainIdeaId });

        public static List<EntityLinkedIdea> GetByMainIdeaId(int mainIdeaId, int projectId) =>
            Db.Query<EntityLinkedIdea>(Select + "where l.main_idea_id = @mainIdeaId and l.project_id = @projectId" + Order, new { mainIdeaId, projectId });

        public static List<EntityLinkedIdea> GetAllByMainIdeaId(int mainIdeaId) => GetByMainIdeaId(mainIdeaId);

        public static List<EntityLinkedIdea> GetAllById(int mainIdeaId, int projectId) => GetByMainIdeaId(mainIdeaId, projectId);

        public static List<EntityLinkedIdea> GetByLinkedIdeaId(int linkedIdeaId) =>
            Db.Query<EntityLinkedIdea>(Select + "where l.linked_idea_id = @linkedIdeaId" + Order, new { linkedIdeaId });

        /// <summary>Inserts the link, or updates it when it has an id.</summary>
        public static void Save(EntityLinkedIdea link)
        {
            // A null or non-positive id means a new row: Id null becomes 0 and is inserted, while
            // Id 7 updates row 7. After an insert the id returned by the database is written back
            // to the link, so saving the same object again updates it.
            if (System.Convert.ToInt32((object)link.Id ?? 0) > 0)
                Db.Execute("update IdeaLinkedIdea set main_idea_id = @MainIdeaId, linked_idea_id = @LinkedIdeaId, position = @Position, project_id = @ProjectId, " +
                    "section_idea_id = @SectionIdeaId, section_position = @SectionPosition where id = @Id", link);
            else
                link.Id = Db.Scalar<int>("insert into IdeaLinkedIdea (main_idea_id, linked_idea_id, position, project_id, section_idea_id, section_position) values " +
                    "(@MainIdeaId, @LinkedIdeaId, @Position, @ProjectId, @SectionIdeaId, @SectionPosition) returning id", link);
        }

        public static void Delete(int id) => Db.Execute("delete from IdeaLinkedIdea where id = @id", new { id });

        public static void DeleteAll(int mainIdeaId) => Db.Execute("delete from IdeaLinkedIdea where main_idea_id = @mainIdeaId", new { mainIdeaId });

        /// <summary>
        /// The inner join drops ideas with no view since the period started, so fewer than three
        /// can come back. Equal view counts go to the lowest idea id. With PostgreSQL's date_trunc,
        /// 'week' starts on Monday at midnight and 'month' on the first day of the month.
        /// </summary>
        public static List<EntityIdea> TopThreeCurrentWeekResources(int mainIdeaId, int projectId) => TopThree(mainIdeaId, projectId, "week");

        public static List<EntityIdea> TopThreeCurrentMonthResources(int mainIdeaId, int projectId) => TopThree(mainIdeaId, projectId, "month");

        public static List<EntityIdea> TopThreeCurrentYearResources(int mainIdeaId, int projectId) => TopThree(mainIdeaId, projectId, "year");

        /// <summary>The three resources of the main resource most viewed since the start of the current period.</summary>
        static List<EntityIdea> TopThree(int mainIdeaId, int projectId, string period) =>
            Db.Query<EntityIdea>("select " + ServicesIdea.Columns + " from Idea i join (select v.idea_id, count(*) n from IdeaView v where v.cdate >= date_trunc(@period, now()) " +
                "and v.idea_id in (select linked_idea_id from IdeaLinkedIdea where main_idea_id = @mainIdeaId) group by v.idea_id) s on s.idea_id = i.idea_id " +
                "where i.project_id = @projectId order by s.n desc, i.idea_id limit 3", new { mainIdeaId, projectId, period });
    }
}
