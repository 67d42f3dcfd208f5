/*
 * Builds TraceLog queries by joining fixed SQL fragments: a select of one project and object type,
 * optional tag and verb filters, then newest-first ordering capped at a count. Each method picks
 * its fragments and passes parameters whose names match the placeholders.
 */
using System.Collections.Generic;
using System.Linq;
using Entities;
using Services;

namespace kernel
{
    /// <summary>
    /// Reads the activity log (TraceLog) of a project, newest first.
    /// </summary>
    public static class TraceLog
    {
        /// <summary>
        /// Ends with a space so that the filter fragments can follow it directly.
        /// </summary>
        const string Select = "select t.tracelog_id as id, t.project_id, t.pm_id as project_member_id, t.verb, t.object as object_type, t.object_id, "
            + "t.json, t.cdate as creation_date from TraceLog t where t.project_id = @projectId and t.object = @objectType ";

        /// <summary>
        /// The union means an entry matches when the tag is either a tag or a category of the idea
        /// whose id is in t.object_id.
        /// </summary>
        const string OnTag = "and exists (select 1 from IdeaTag it where it.idea_id = t.object_id and it.tag_id = @tagId "
            + "union select 1 from IdeaCategory ic where ic.idea_id = t.object_id and ic.tag_id = @tagId) ";

        const string OnVerbs = "and t.verb = any(@verbs) ";

        /// <summary>
        /// tracelog_id orders entries that share the same cdate.
        /// </summary>
        const string Last = "order by t.cdate desc, t.tracelog_id desc limit @count";

        public static List<EntityTraceLog> Get(int projectId, string objectType, int count)
        {
            return Db.Query<EntityTraceLog>(Select + Last, new { projectId, objectType, count });
        }

        /// <summary>The entries of the verbs of a comma-separated list.</summary>
        public static List<EntityTraceLog> GetByVerbs(int projectId, string objectType, string verbList, int count)
        {
            return Db.Query<EntityTraceLog>(Select + OnVerbs + Last, new { projectId, objectType, verbs = Verbs(verbList), count });
        }

        /// <summary>The entries on ideas carrying the tag or category.</summary>
        public static List<EntityTraceLog> GetByTag(int projectId, string objectType, int tagId, int count)
        {
            return Db.Query<EntityTraceLog>(Select + OnTag + Last, new { projectId, objectType, tagId, count });
        }

        public static List<EntityTraceLog> GetByTagAndVerbs(int projectId, string objectType, int tagId, string verbList, int count)
        {
            return Db.Query<EntityTraceLog>(Select + OnTag + OnVerbs + Last, new { projectId, objectType, tagId, verbs = Verbs(verbList), count });
        }

        static string[] Verbs(string verbList)
        {
            // Example: " add, ,edit " gives ["add","edit"]. A null or blank list gives an empty
            // array, which no verb equals, so no rows are returned.
            return (verbList ?? string.Empty).Split(',').Select(x => x.Trim()).Where(x => x.Length > 0).ToArray();
        }
    }
}
