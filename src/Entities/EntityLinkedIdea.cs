namespace Entities
{
    /// <summary>Link of a resource inside a book or module (main idea), in a section at a position.</summary>
    public class EntityLinkedIdea
    {
        public EntityLinkedIdea()
        {
        }

        public EntityLinkedIdea(int mainIdeaId, int linkedIdeaId, int position, int projectId, int sectionIdeaId, int sectionPosition)
        {
            MainIdeaId = mainIdeaId;
            LinkedIdeaId = linkedIdeaId;
            Position = position;
            ProjectId = projectId;
            SectionIdeaId = sectionIdeaId;
            SectionPosition = sectionPosition;
        }

        public int? Id { get; set; }
        public int MainIdeaId { get; set; }
        public int LinkedIdeaId { get; set; }
        public int Position { get; set; }
        public int ProjectId { get; set; }
        public int SectionIdeaId { get; set; }
        public int SectionPosition { get; set; }
    }
}
