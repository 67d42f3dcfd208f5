namespace Entities
{
    /// <summary>A theme (category tag) of a project.</summary>
    public class EntityCategory : EntityTag
    {
        public int CategoryId { get; set; }
    }
}
