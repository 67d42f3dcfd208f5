/*
 * Describes a project: title, kind, domain and URLs, a Lucene index path, and flags for agreement
 * and guest access.
 */
using kernel.Enums;

namespace Entities
{
    public class EntityProject
    {
        public int ProjectId { get; set; }
        public string Title { get; set; }
        public ProjectKind Kind { get; set; }
        public string Domain { get; set; }
        public string Url { get; set; }
        public string LuceneIndexPath { get; set; }
        public string AuthenticationUrl { get; set; }
        public bool HasAgreement { get; set; }
        public bool HasGuestAccess { get; set; }
    }
}
