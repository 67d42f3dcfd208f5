/*
 * Editor model for a competency: the entity plus label, external id, description and a type
 * drop-down.
 */
using Entities;
using Models.Areas.Shared;

namespace Models.Areas.BackOffice.EditorFor
{
    public class EditorForCompetency
    {
        public EntityCompetency Competency { get; set; }
        public VMTextBox Label { get; set; }
        public VMTextBox ExternalId { get; set; }
        public VMTextArea Descriptif { get; set; }
        public VMDropDownList Type { get; set; }
    }
}
