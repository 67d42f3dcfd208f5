/*
 * Identifies an author by project member id alone.
 */
namespace Entities
{
    public class EntityAuthors
    {
        public int ProjectMemberId { get; set; }
    }
}
