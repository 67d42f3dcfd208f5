/*
 * Editor model for a destination held as EntityList: label, external id, description and a system
 * checkbox.
 */
using Entities;
using Models.Areas.Shared;

namespace Models.Areas.BackOffice.EditorFor
{
    public class EditorForDestination
    {
        public EntityList Destination { get; set; }
        public VMTextBox Label { get; set; }
        public VMTextBox ExternalId { get; set; }
        public VMTextArea Description { get; set; }
        public VMCheckbox System { get; set; }
    }
}
