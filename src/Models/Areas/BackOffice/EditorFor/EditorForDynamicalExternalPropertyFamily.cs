/*
 * Editor model for a family of external properties: the family entity with title, external id,
 * order and description controls.
 */
using Entities;
using Models.Areas.Shared;

namespace Models.Areas.BackOffice.EditorFor
{
    public class EditorForDynamicalExternalPropertyFamily
    {
        public EntityExtPropDefFamily ExtPropDefFamily { get; set; }
        public VMTextBox Title { get; set; }
        public VMTextBox ExternalId { get; set; }
        public VMTextBox Order { get; set; }
        public VMTextArea Description { get; set; }
    }
}
