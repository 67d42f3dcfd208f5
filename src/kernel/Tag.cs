/*
 * Loads a tag row by id, deletes a tag together with its idea links, and finds or creates a tag by
 * label. GetOrCreate matches within one project and one type, so the same label can exist once per
 * type.
 */
using Services;

namespace kernel
{
    /// <summary>
    /// A tag of a project (row of Tag): keyword (type 0), category (type 1) or system tag (type 2).
    /// </summary>
    public class Tag
    {
        public int TagId { get; set; }
        public int ProjectId { get; set; }
        public string Label { get; set; }
        public int Type { get; set; }
        public bool Undeletable { get; set; }

        public Tag()
        {
        }

        public Tag(int tagId)
        {
            // The numeric undeletable column is compared with zero so it maps onto the bool
            // property.
            var row = Db.First<Tag>("select tag_id, project_id, label, type, undeletable <> 0 as undeletable from Tag where tag_id = @tagId", new { tagId });
            // With no matching row every property keeps its default, so TagId stays 0 and Drop
            // later returns false.
            if (row != null)
            {
                TagId = row.TagId;
                ProjectId = row.ProjectId;
                Label = row.Label;
                Type = row.Type;
                Undeletable = row.Undeletable;
            }
        }

        /// <summary>Deletes the tag and its links to ideas; false when it does not exist.</summary>
        public bool Drop()
        {
            if (TagId <= 0)
            {
                return false;
            }
            // IdeaTag rows are removed first, so no link is left pointing at the deleted tag.
            Db.Execute("delete from IdeaTag where tag_id = @TagId", new { TagId });
            return Db.Execute("delete from Tag where tag_id = @TagId", new { TagId }) > 0;
        }

        internal static int GetOrCreate(int projectId, string label, int type)
        {
            // Labels are compared in lower case, so "Math" and "math" resolve to the same tag id.
            var id = Db.Scalar<int?>("select tag_id from Tag where project_id = @projectId and type = @type and lower(label) = lower(@label) limit 1",
                new { projectId, type, label });
            return id ?? Db.Scalar<int>("insert into Tag (project_id, label, type) values (@projectId, @label, @type) returning tag_id",
                new { projectId, label, type });
        }
    }
}
