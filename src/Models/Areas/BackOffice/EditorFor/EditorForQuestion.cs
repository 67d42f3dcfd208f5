/*
 * Editor model for one question of the evaluation named by EvaluationId: the question entity, text
 * boxes for title, order, FromValue and LastValue and three scale labels, a description, a type
 * drop-down, and required, multiple-selection and randomize checkboxes.
 */
using Entities;
using Models.Areas.Shared;

namespace Models.Areas.BackOffice.EditorFor
{
    public class EditorForQuestion
    {
        public EntityQuestion Question { get; set; }
        public int EvaluationId { get; set; }
        public VMTextBox Title { get; set; }
        public VMTextBox Order { get; set; }
        public VMTextBox FromValue { get; set; }
        public VMTextBox LastValue { get; set; }
        public VMTextBox LowScaleLabel { get; set; }
        public VMTextBox MediumScaleLabel { get; set; }
        public VMTextBox HeightScaleLabel { get; set; }
        public VMTextArea Description { get; set; }
        public VMDropDownList Type { get; set; }
        public VMCheckbox IsRequired { get; set; }
        public VMCheckbox IsMultipleSelection { get; set; }
        public VMCheckbox IsRandomize { get; set; }
    }
}
