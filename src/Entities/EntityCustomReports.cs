/*
 * A report defined for a project: external id, title, description and the name of its file.
 */
namespace Entities
{
    public class EntityCustomReports
    {
        public int Id { get; set; }
        public int ProjectId { get; set; }
        public string ExtId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string FileName { get; set; }
    }
}
