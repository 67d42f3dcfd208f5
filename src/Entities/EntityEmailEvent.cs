/*
 * An event email for a project member: the event, who assigned it, its type and its language.
 */
namespace Entities
{
    public class EntityEmailEvent
    {
        public EntityEvent Event { get; set; }
        public EntityPMember ProjectMember { get; set; }
        public int AssignerId { get; set; }
        public string EmailEventType { get; set; }
        public string Language { get; set; }
    }
}
