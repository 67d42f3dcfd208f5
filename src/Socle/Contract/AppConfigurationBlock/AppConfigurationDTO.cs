/*
 * Data holder for one project setting. The parameterless constructor serves mappers, and the
 * three-argument one builds an unsaved setting whose Id stays null.
 */
namespace Socle.Contract.AppConfigurationBlock
{
    /// <summary>
    /// A project-scoped setting (table AppConfiguration), keyed by code and project.
    /// </summary>
    public class AppConfigurationDTO
    {
        public AppConfigurationDTO()
        {
        }

        public AppConfigurationDTO(int projectId, string code, string value)
        {
            ProjectId = projectId;
            Code = code;
            // Label starts out equal to Code, and the caller can change it afterwards.
            Label = code;
            Value = value;
        }

        /// <summary>
        /// Id stays null until AppConfigurationService.CreateAppConfiguration writes the new id
        /// back.
        /// </summary>
        public int? Id { get; set; }
        public int? ProjectId { get; set; }
        public string Code { get; set; }
        public string Label { get; set; }
        public string Value { get; set; }
    }
}
