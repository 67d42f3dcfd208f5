/*
 * Editor model for an evaluation family: the entity plus title, external id, order and description
 * controls.
 */
using Entities;
using Models.Areas.Shared;

namespace Models.Areas.BackOffice.EditorFor
{
    public class EditorForEvaluationFamily
    {
        public EntityEvaluationFamily EvaluationFamily { get; set; }
        public VMTextBox Title { get; set; }
        public VMTextBox ExternalId { get; set; }
        public VMTextBox Order { get; set; }
        public VMTextArea Description { get; set; }
    }
}
