/*
 * A comment by an author on an idea, which can be pinned; its document list starts empty, not
 * null.
 */
using System.Collections.Generic;

namespace Entities
{
    public class EntityComment
    {
        public int CommentId { get; set; }
        public int AuthorId { get; set; }
        public string Content { get; set; }
        public int IdeaId { get; set; }
        public bool Pinned { get; set; }
        public List<EntityDocument> Documents { get; set; } = new List<EntityDocument>();
    }
}
