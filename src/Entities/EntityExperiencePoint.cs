/*
 * Data record tying a points value to a consumer, a tag, and an object type and verb pair, with no
 * logic.
 */
namespace Entities
{
    public class EntityExperiencePoint
    {
        public int ExperiencePointId { get; set; }
        public int ConsumerId { get; set; }
        public string ExtId { get; set; }
        public string Label { get; set; }
        public string Description { get; set; }
        public string ObjectType { get; set; }
        public string Verb { get; set; }
        public int TagId { get; set; }
        public int Points { get; set; }
    }
}
