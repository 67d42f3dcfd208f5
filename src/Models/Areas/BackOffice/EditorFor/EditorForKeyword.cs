/*
 * Edits a keyword, held as EntityTag, through label and external id boxes.
 */
using Entities;
using Models.Areas.Shared;

namespace Models.Areas.BackOffice.EditorFor
{
    public class EditorForKeyword
    {
        public EntityTag Keyword { get; set; }
        public VMTextBox Label { get; set; }
        public VMTextBox ExternalId { get; set; }
    }
}
