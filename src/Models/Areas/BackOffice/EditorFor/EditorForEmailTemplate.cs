/*
 * Editor model for an email template over EntityEmpTemplate: label, subject, external id,
 * description and a rich-text body.
 */
using Entities;
using Models.Areas.Shared;

namespace Models.Areas.BackOffice.EditorFor
{
    public class EditorForEmailTemplate
    {
        public EntityEmpTemplate EmailTemplate { get; set; }
        public VMTextBox Label { get; set; }
        public VMTextBox Subject { get; set; }
        public VMTextBox ExternalId { get; set; }
        public VMTextArea Description { get; set; }
        public VMCkeditor Body { get; set; }
    }
}
