/*
 * Editor model for an evaluation: the entity plus title, external id, description and a family
 * drop-down.
 */
using Entities;
using Models.Areas.Shared;

namespace Models.Areas.BackOffice.EditorFor
{
    public class EditorForEvaluation
    {
        public EntityEvaluation Evaluation { get; set; }
        public VMTextBox Title { get; set; }
        public VMTextBox ExternalId { get; set; }
        public VMTextArea Description { get; set; }
        public VMDropDownList Family { get; set; }
    }
}
