namespace Socle.Contract.FeatureBlock
{
    /// <summary>
    /// Filter of FeatureService.SearchFeature; a null field does not filter.
    /// </summary>
    public class FeatureSearchDTO
    {
        public string Code { get; set; }
        public int? ProjectId { get; set; }
    }
}
