/*
 * Pairs a project member id with the id of a project manager.
 */
namespace Entities
{
    public class EntityPMemberManager
    {
        public int ProjectMemberId { get; set; }
        public int ProjectManagerId { get; set; }
    }
}
