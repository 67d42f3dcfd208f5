namespace Socle.Contract.FeatureBlock
{
    /// <summary>
    /// One feature switch of a project (table FEATURE).
    /// </summary>
    public class FeatureDTO
    {
        public int Id { get; set; }
        public int ProjectId { get; set; }
        public string Code { get; set; }
        public string Label { get; set; }
        public string Description { get; set; }
        public bool Enabled { get; set; }
    }
}
