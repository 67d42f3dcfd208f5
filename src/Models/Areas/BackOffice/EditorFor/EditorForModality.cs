/*
 * Edits a modality held as EntityTag: title, external id, description, a type drop-down and an
 * illustration picker.
 */
using Entities;
using Models.Areas.Shared;

namespace Models.Areas.BackOffice.EditorFor
{
    public class EditorForModality
    {
        public EntityTag Modality { get; set; }
        public VMTextBox Title { get; set; }
        public VMTextBox ExternalId { get; set; }
        public VMTextArea Description { get; set; }
        public VMDropDownList Types { get; set; }
        public VMStudioConnectorGeneric Illustration { get; set; }
    }
}
