/*
 * Form model for the contact form: drop-down lists, text boxes, a text area and checkboxes, each
 * wrapping its value for the shared field models, plus an id and a type.
 */
using Models.Areas.Shared;

namespace Models.Areas.Presentation.EditorFor
{
    public class EditorForContactForm
    {
        public int Id { get; set; }
        /// <summary>
        /// Nullable, so the form can carry no project.
        /// </summary>
        public int? ProjectId { get; set; }
        public int Type { get; set; }
        public VMDropDownList Gender { get; set; }
        public VMDropDownList CollaboratorsNumber { get; set; }
        public VMTextBox FirstName { get; set; }
        public VMTextBox LastName { get; set; }
        public VMTextBox Company { get; set; }
        public VMTextBox Function { get; set; }
        public VMTextBox Email { get; set; }
        public VMTextBox Phone { get; set; }
        public VMTextArea Message { get; set; }
        public VMCheckbox CommercialInfos { get; set; }
        public VMCheckbox UrgentNeed { get; set; }
        public VMCheckbox Subscruption { get; set; }
    }
}
