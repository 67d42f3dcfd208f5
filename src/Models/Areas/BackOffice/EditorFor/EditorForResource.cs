/*
 * Backs the back-office resource editor. It carries an EntityIdea as the resource together with
 * its kind, publish flag, optional media id, code and switch-author id. It then holds one
 * view-model control per editable field: text boxes, rich content, text areas for descriptions and
 * instructions, language and system-tag drop-downs, list boxes for themes, competencies, referents
 * and co-authors, destinations, a dated highlight, illustration and video pickers, and checkboxes
 * for display and completion options.
 */
using Entities;
using Models.Areas.Shared;
using kernel.Enums;

namespace Models.Areas.BackOffice.EditorFor
{
    public class EditorForResource
    {
        public EntityIdea Resource { get; set; }
        public ResourceKind ResourceKind { get; set; }
        public bool Published { get; set; }
        /// <summary>
        /// Nullable, so a resource can carry no media id.
        /// </summary>
        public int? MediaId { get; set; }
        public string Code { get; set; }
        /// <summary>
        /// A plain int with no nullable marker, so it reads 0 until set. It is paired by name with
        /// the SwitchAuthor checkbox.
        /// </summary>
        public int SwitchAuthorId { get; set; }
        public VMTextBox Title { get; set; }
        public VMTextBox ExternalId { get; set; }
        public VMTextBox ExternalLink { get; set; }
        public VMTextBox ExternalLinkText { get; set; }
        public VMTextBox Keywords { get; set; }
        public VMTextBox MandatorySectionForCompletion { get; set; }
        public VMTextBox OverwriteLaunchPlayerText { get; set; }
        public VMTextBox SummayHomeworkMinimalNoteToPass { get; set; }
        public VMTextBox SummayHomeworkMinimalAuthorizedNote { get; set; }
        public VMCkeditor Content { get; set; }
        public VMTextArea ShortDescription { get; set; }
        public VMTextArea InfoGoal { get; set; }
        public VMTextArea InfoStudent { get; set; }
        public VMTextArea CorrectorInstructions { get; set; }
        public VMDropDownList Languages { get; set; }
        public VMDropDownList SystemTags { get; set; }
        public VMListBox Themes { get; set; }
        public VMListBox Competencies { get; set; }
        public VMListBox Referents { get; set; }
        public VMListBox CoAuthor { get; set; }
        public VMDestinations Destinations { get; set; }
        public VMCheckboxAndDate Highlighted { get; set; }
        public VMStudioConnectorGeneric Illustration { get; set; }
        public VMStudioConnectorGeneric Video { get; set; }
        public VMCheckbox Comment { get; set; }
        public VMCheckbox EnableCapsuleContent { get; set; }
        public VMCheckbox EnableCommunity { get; set; }
        public VMCheckbox FreeSession { get; set; }
        public VMCheckbox GenerateCertificate { get; set; }
        public VMCheckbox HidePlayer { get; set; }
        public VMCheckbox HidePlayerContent { get; set; }
        public VMCheckbox HideResourceTrainingStatus { get; set; }
        public VMCheckbox RequiredAppraisal { get; set; }
        public VMCheckbox SwitchAuthor { get; set; }
        public VMCheckbox UnrestrictedNavigation { get; set; }
        public VMCheckbox ValidateBeanFromResourceTraining { get; set; }
        public VMCheckbox WinningPopup { get; set; }
    }
}
