/*
 * Editor model for a studio media item held as EntityModality: name, external id, URL, thumbnail,
 * position, view text, a kind drop-down, and enabled and display-as-media checkboxes.
 */
using Entities;
using Models.Areas.Shared;

namespace Models.Areas.BackOffice.EditorFor
{
    public class EditorForStudioMedia
    {
        public EntityModality StudioMedia { get; set; }
        public VMTextBox Name { get; set; }
        public VMTextBox ExternalId { get; set; }
        public VMTextBox Url { get; set; }
        public VMTextBox Thumbnail { get; set; }
        public VMTextBox Position { get; set; }
        public VMTextArea View { get; set; }
        public VMDropDownList Kind { get; set; }
        public VMCheckbox Enabled { get; set; }
        public VMCheckbox DisplayAsMedia { get; set; }
    }
}
