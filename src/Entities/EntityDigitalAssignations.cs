/*
 * A resource assigned to a project member, with its title and status.
 */
namespace Entities
{
    public class EntityDigitalAssignations
    {
        public int IdeaId { get; set; }
        public int ProjectMemberId { get; set; }
        public string Title { get; set; }
        public string Status { get; set; }
    }
}
