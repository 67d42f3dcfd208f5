/*
 * Backs the back-office editor of an action: the action entity, the id of its plannification, and
 * one view-model control per editable field, ranging from text boxes, a text area and a rich-text
 * editor to drop-downs and list boxes.
 */
using Entities;
using Models.Areas.Shared;

namespace Models.Areas.BackOffice.EditorFor
{
    public class EditorForAction
    {
        public EntityEmpAction Action { get; set; }
        public int PlannificationId { get; set; }
        public VMTextBox Label { get; set; }
        public VMTextBox Subject { get; set; }
        public VMTextBox ExternalId { get; set; }
        public VMTextBox CondDelta { get; set; }
        public VMTextBox CondRef { get; set; }
        public VMTextBox tActionDestExtra { get; set; }
        public VMTextArea Description { get; set; }
        public VMCkeditor Body { get; set; }
        public VMDropDownList DateOrder { get; set; }
        public VMDropDownList tActionBeforeAfter { get; set; }
        public VMListBox DestinationKind { get; set; }
        public VMListBox DestinationStatus { get; set; }
        public VMListBox tActionDest { get; set; }
    }
}
