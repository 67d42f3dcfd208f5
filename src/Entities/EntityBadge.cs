/*
 * A badge tied to a consumer, a project member and a tag, with its labels, images, and the verb
 * and object type it carries.
 */
namespace Entities
{
    public class EntityBadge
    {
        public int BadgeId { get; set; }
        public int ConsumerId { get; set; }
        public int ProjectMemberId { get; set; }
        public string ExtId { get; set; }
        public string Label { get; set; }
        public string Description { get; set; }
        public string ImageSrc { get; set; }
        public string Illustration { get; set; }
        public string Object_Type { get; set; }
        public string Verb { get; set; }
        public int TagId { get; set; }
    }
}
