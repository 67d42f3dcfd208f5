/*
 * Describes a list of a project with its author, ids, title and flags; SqlRequest is a plain
 * string with no checks here.
 */
namespace Entities
{
    public class EntityList
    {
        public int ListId { get; set; }
        public int ProjectId { get; set; }
        public int AuthorId { get; set; }
        public string ExtId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public bool IsSystem { get; set; }
        public bool IsDynamic { get; set; }
        public string SqlRequest { get; set; }
    }
}
