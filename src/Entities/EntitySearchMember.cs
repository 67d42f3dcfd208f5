/*
 * Member search criteria: a project id and a single keyword string.
 */
namespace Entities
{
    public class EntitySearchMember
    {
        public int ProjectId { get; set; }
        public string Keyword { get; set; }
    }
}
