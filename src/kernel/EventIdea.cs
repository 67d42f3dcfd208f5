namespace kernel
{
    /// <summary>
    /// The resource (idea) linked to an event.
    /// </summary>
    public class EventIdea
    {
        public int IdeaId { get; set; }
    }
}
