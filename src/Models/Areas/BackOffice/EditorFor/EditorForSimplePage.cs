/*
 * Editor model for a simple page: the entity plus title, code, layout and description, with VMBool
 * controls for guest and connected modes.
 */
using Entities;
using Models.Areas.Shared;

namespace Models.Areas.BackOffice.EditorFor
{
    public class EditorForSimplePage
    {
        public EntitySimplePage SimplePage { get; set; }
        public VMTextBox Title { get; set; }
        public VMTextBox Code { get; set; }
        public VMTextBox Layout { get; set; }
        public VMTextArea Description { get; set; }
        public VMBool GuestMode { get; set; }
        public VMBool ConnectedMode { get; set; }
    }
}
