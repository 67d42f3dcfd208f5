/*
 * Editor model over EntityTemplate: text boxes for label, external id, thumbnail and position, a
 * view text area, a kind drop-down and an enabled checkbox.
 */
using Entities;
using Models.Areas.Shared;

namespace Models.Areas.BackOffice.EditorFor
{
    public class EditorForTemplate
    {
        public EntityTemplate Template { get; set; }
        public VMTextBox Label { get; set; }
        public VMTextBox ExternalId { get; set; }
        public VMTextBox Thumbnail { get; set; }
        public VMTextBox Position { get; set; }
        public VMTextArea View { get; set; }
        public VMDropDownList Kind { get; set; }
        public VMCheckbox Enabled { get; set; }
    }
}
