/*
 * Links a project member to a document id under a code string.
 */
namespace Entities
{
    public class EntityProjectMemberDocument
    {
        public int DocumentId { get; set; }
        public int ProjectMemberId { get; set; }
        public string Code { get; set; }
    }
}
