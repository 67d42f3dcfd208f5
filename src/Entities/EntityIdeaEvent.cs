/*
 * Pairs a resource with an event id, the event's type and status, and an optional community flag.
 */
namespace Entities
{
    public class EntityIdeaEvent
    {
        public int IdeaId { get; set; }
        public int EventId { get; set; }
        public string Type { get; set; }
        public string Status { get; set; }
        public bool? CommunityEnabled { get; set; }
    }
}
