using System.Collections.Generic;
using System.Linq;
using Entities;

namespace Services
{
    /// <summary>
    /// Referents (project members) of resources (table ResourceReferents).
    /// </summary>
    public static class ServicesResourceReferents
    {
        const string Select = "select r.idea_id as resource_id, r.pm_id as project_member_id from ResourceReferents r";

        /// <summary>Replaces the referents of the resource with the given project member ids.</summary>
        public static void SaveList(List<string> referents, int ideaId)
        {
            Db.Execute("delete from ResourceReferents where idea_id = @ideaId", new { ideaId });
            foreach (var pmId in (referents ?? new List<string>()).Select(x => int.TryParse(x, out var v) ? v : 0).Where(x => x > 0).Distinct())
                Db.Execute("insert into ResourceReferents (idea_id, pm_id) values (@ideaId, @pmId)", new { ideaId, pmId });
        }

        public static List<EntityResourceReferents> GetAll() => Db.Query<EntityResourceReferents>(Select + " order by r.idea_id");

        public static List<EntityResourceReferents> GetAllByResourceId(int resourceId) =>
            Db.Query<EntityResourceReferents>(Select + " where r.idea_id = @resourceId", new { resourceId });

        /// <summary>Resources the project member is referent of, optionally without trashed ones and filtered by an extended property of the resource.</summary>
        public static List<EntityResourceReferents> GetAllResourcesByReferentId(int projectMemberId, bool excludeTrash, string key, string value) =>
            Db.Query<EntityResourceReferents>(Select + " join Idea i on i.idea_id = r.idea_id where r.pm_id = @projectMemberId " +
                "and (not @excludeTrash or not exists (select 1 from IdeaList d join List l on l.list_id = d.list_id where d.idea_id = i.idea_id and l.ext_id = 'ETIPI_TRASH')) " +
                "and (coalesce(@key, '') = '' or exists (select 1 from IdeaExtProp e where e.idea_id = i.idea_id and e.ep_key = @key and e.ep_value = @value))",
                new { projectMemberId, excludeTrash, key, value });
    }
}
