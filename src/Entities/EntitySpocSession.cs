/*
 * Links a session to a section and an instructor list by their ids.
 */
namespace Entities
{
    public class EntitySpocSession
    {
        public int SessionId { get; set; }
        public int SectionId { get; set; }
        public int InstructorListId { get; set; }
    }
}
