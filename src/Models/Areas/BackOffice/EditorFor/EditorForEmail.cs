/*
 * Editor model for an email: the entity plus text boxes for its identifying fields and context, a
 * rich-text body, an information area and a visibility checkbox.
 */
using Entities;
using Models.Areas.Shared;

namespace Models.Areas.BackOffice.EditorFor
{
    public class EditorForEmail
    {
        public EntityEmail Email { get; set; }
        public VMTextBox Title { get; set; }
        public VMTextBox Subject { get; set; }
        public VMTextBox ExternalId { get; set; }
        public VMTextBox Context { get; set; }
        public VMCkeditor Body { get; set; }
        public VMTextArea Informations { get; set; }
        public VMCheckbox Visible { get; set; }
    }
}
