/*
 * Carries the criteria of a resource search: project and member ids, keyword, category, tag,
 * status and language filters, sort field and order, flags, and a row count. ExtendedPropertyKey
 * and ExtendedPropertyValue form a key and value pair next to the ExtendedProperties flag. All
 * strings are free text with no checks here. projectKind is nullable, so null stays distinct from
 * every ProjectKind value.
 */
using kernel.Enums;

namespace Entities
{
    public class EntityResourceSearch
    {
        public int ProjectId { get; set; }
        public int MemberId { get; set; }
        public int ProjectMemberId { get; set; }
        public int AuthorId { get; set; }
        public string Keywords { get; set; }
        public string Category { get; set; }
        public string SystemTag { get; set; }
        public string TagList { get; set; }
        public string Status { get; set; }
        public string Language { get; set; }
        public string Sort { get; set; }
        public string SortOrder { get; set; }
        public bool Bookmarked { get; set; }
        public bool Highlighted { get; set; }
        public bool ExtendedProperties { get; set; }
        public string ExtendedPropertyKey { get; set; }
        public string ExtendedPropertyValue { get; set; }
        public string ExtPropPublish { get; set; }
        public bool IgnoreUnpublished { get; set; }
        public int RowCount { get; set; }
        public ProjectKind? projectKind { get; set; }
    }
}
