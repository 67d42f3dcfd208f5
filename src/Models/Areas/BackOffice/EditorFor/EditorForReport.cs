/*
 * Editor model for a custom report: the entity, title, external id, description and a plain
 * file-name string.
 */
using Entities;
using Models.Areas.Shared;

namespace Models.Areas.BackOffice.EditorFor
{
    public class EditorForReport
    {
        public EntityCustomReports Report { get; set; }
        public VMTextBox Title { get; set; }
        public VMTextBox ExternalId { get; set; }
        public VMTextArea Description { get; set; }
        public string FileName { get; set; }
    }
}
