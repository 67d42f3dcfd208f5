/*
 * Links one thematic page to one resource by their two numeric ids.
 */
namespace Entities
{
    public class EntityThematicResource
    {
        public int ThematicId { get; set; }
        public int ResourceId { get; set; }
    }
}
