/*
 * Edits a theme held as EntityTag. Two flags control whether parameters and translation may be
 * saved, and the controls cover text fields, rich content, colour, a parent drop-down, referents,
 * home-page and community checkboxes, and illustration and video pickers.
 */
using Entities;
using Models.Areas.Shared;

namespace Models.Areas.BackOffice.EditorFor
{
    public class EditorForTheme
    {
        public EntityTag Theme { get; set; }
        public bool CanSaveParameters { get; set; }
        public bool CanSaveTranslation { get; set; }
        public VMTextBox Title { get; set; }
        public VMTextBox ExternalId { get; set; }
        public VMTextBox Position { get; set; }
        public VMCkeditor Content { get; set; }
        public VMColorPicker Color { get; set; }
        public VMDropDownList Parents { get; set; }
        public VMListBox Referents { get; set; }
        public VMCheckbox DisplayOnHomePage { get; set; }
        public VMCheckbox EnableCommunity { get; set; }
        public VMStudioConnectorGeneric Illustration { get; set; }
        public VMStudioConnectorGeneric Video { get; set; }
    }
}
