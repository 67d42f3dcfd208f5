using Entities;
using Models.Areas.Shared;

namespace Models.Areas.BackOffice.EditorFor
{
    public class EditorForProject
    {
        /// <summary>
        /// Editor model pairing an EntityProject with its inputs; HasAgreement and GuestAccess are
        /// checkboxes.
        /// </summary>
        public EntityProject Project { get; set; }
        public VMTextBox Label { get; set; }
        public VMTextBox Copyright { get; set; }
        public VMTextBox DefaultKeywords { get; set; }
        public VMTextArea DefaultDescription { get; set; }
        public VMCheckbox HasAgreement { get; set; }
        public VMCheckbox GuestAccess { get; set; }
    }
}
