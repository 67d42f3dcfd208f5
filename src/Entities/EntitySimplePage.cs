/*
 * Describes a page of a project with a code, title, layout and flags for connected and guest
 * modes; Id is nullable.
 */
namespace Entities
{
    public class EntitySimplePage
    {
        public int? Id { get; set; }
        public int ProjectId { get; set; }
        public string Code { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Layout { get; set; }
        public bool ConnectedMode { get; set; }
        public bool GuestMode { get; set; }
    }
}
