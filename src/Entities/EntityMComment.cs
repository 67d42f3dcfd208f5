/*
 * A comment on a message, with its author, content and a Pinned flag.
 */
namespace Entities
{
    public class EntityMComment
    {
        public int CommentId { get; set; }
        public int MessageId { get; set; }
        public int AuthorId { get; set; }
        public string Content { get; set; }
        public bool Pinned { get; set; }
    }
}
