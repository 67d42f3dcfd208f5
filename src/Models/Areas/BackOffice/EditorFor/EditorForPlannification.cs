/*
 * Editor model for a plannification over EntityEmpPlannification: label, external id and
 * description.
 */
using Entities;
using Models.Areas.Shared;

namespace Models.Areas.BackOffice.EditorFor
{
    public class EditorForPlannification
    {
        public EntityEmpPlannification Plannification { get; set; }
        public VMTextBox Label { get; set; }
        public VMTextBox ExternalId { get; set; }
        public VMTextArea Description { get; set; }
    }
}
