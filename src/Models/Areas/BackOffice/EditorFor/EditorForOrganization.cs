/*
 * Editor model for an organization: the entity plus controls for title, external id, address, rich
 * content, a parent drop-down, two colour pickers and an illustration.
 */
using Entities;
using Models.Areas.Shared;

namespace Models.Areas.BackOffice.EditorFor
{
    public class EditorForOrganization
    {
        public EntityOrganization Organization { get; set; }
        public VMTextBox Title { get; set; }
        public VMTextBox ExternalId { get; set; }
        public VMTextBox Address { get; set; }
        /// <summary>
        /// This is a plain string, not a control like the members around it.
        /// </summary>
        public string Description { get; set; }
        public VMCkeditor Content { get; set; }
        public VMDropDownList Parents { get; set; }
        public VMColorPicker PrimaryColor { get; set; }
        public VMColorPicker SecondaryColor { get; set; }
        public VMStudioConnectorGeneric Illustration { get; set; }
    }
}
