/*
 * Editor model for a badge: the badge entity with text controls, drop-downs for the associated
 * action, object and tag, and an illustration picker.
 */
using Entities;
using Models.Areas.Shared;

namespace Models.Areas.BackOffice.EditorFor
{
    public class EditorForBadge
    {
        public EntityBadge Badge { get; set; }
        public VMTextBox Label { get; set; }
        public VMTextBox ExternalId { get; set; }
        public VMTextArea Description { get; set; }
        public VMDropDownList AssociateAction { get; set; }
        public VMDropDownList AssociateObject { get; set; }
        public VMDropDownList TagId { get; set; }
        public VMStudioConnectorGeneric Illustration { get; set; }
    }
}
