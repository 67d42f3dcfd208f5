namespace Socle.Contract.AppConfigurationBlock
{
    /// <summary>
    /// Filter of AppConfigurationService.SearchAppConfiguration; a null field does not filter.
    /// </summary>
    public class AppConfigurationSearchDTO
    {
        public string Code { get; set; }
        public int? ProjectId { get; set; }
    }
}
