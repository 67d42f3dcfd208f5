/*
 * Links a resource to a project member, by ids only.
 */
namespace Entities
{
    public class EntityResourceReferents
    {
        public int ResourceId { get; set; }
        public int ProjectMemberId { get; set; }
    }
}
