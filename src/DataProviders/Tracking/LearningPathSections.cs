namespace DataProviders.Tracking
{
    /// <summary>
    /// A section of a learning path, with the path it belongs to.
    /// </summary>
    public class LearningPathSections
    {
        public int LearningPathId { get; set; }
        public string LearningPathTitle { get; set; }
        public int SectionId { get; set; }
        public string Title { get; set; }
        public int Position { get; set; }
    }
}
