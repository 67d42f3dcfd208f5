using System.Collections.Generic;
using Services;

namespace kernel
{
    /// <summary>
    /// A system tag (Tag of type 2) of a project.
    /// </summary>
    public class SysTag
    {
        public int TagId { get; set; }
        public int SysTagId { get; set; }
        public string Label { get; set; }

        public SysTag()
        {
        }

        /// <summary>Loads the system tag of that label in the project (TagId 0 when there is none).</summary>
        public SysTag(int projectId, string label)
        {
            var row = Db.First<SysTag>("select tag_id, tag_id as sys_tag_id, label from Tag where project_id = @projectId and type = 2 and lower(label) = lower(@label) limit 1",
                new { projectId, label });
            if (row != null)
            {
                TagId = row.TagId;
                SysTagId = row.SysTagId;
                Label = row.Label;
            }
        }

        internal static List<SysTag> GetByIdea(int ideaId)
        {
            return Db.Query<SysTag>("select t.tag_id, t.tag_id as sys_tag_id, t.label from IdeaTag it join Tag t on t.tag_id = it.tag_id where it.idea_id = @ideaId and t.type = 2 order by t.tag_id",
                new { ideaId });
        }
    }
}
