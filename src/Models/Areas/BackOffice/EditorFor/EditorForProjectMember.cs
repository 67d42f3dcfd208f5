/*
 * Backs the back-office form of a project member. It holds the EntityPMember plus controls for
 * identity, contact details, passwords, gender, job, avatar, competencies, destinations and role
 * checkboxes. It also carries plain strings for culture, digit, token, hashed passwords, the
 * current password for email and a permission value, and an optional organization id.
 */
using Entities;
using Models.Areas.Shared;

namespace Models.Areas.BackOffice.EditorFor
{
    public class EditorForProjectMember
    {
        public EntityPMember ProjectMember { get; set; }
        public VMTextBox FirstName { get; set; }
        public VMTextBox LastName { get; set; }
        public VMTextBox Email { get; set; }
        public VMTextBox AdditionalEmail { get; set; }
        public VMTextBox NewEmail { get; set; }
        public VMTextBox Password { get; set; }
        public VMTextBox NewPassword { get; set; }
        public VMTextBox ExternalId { get; set; }
        public VMTextBox Linkedin { get; set; }
        public VMTextBox Phone { get; set; }
        public VMDropDownList Gender { get; set; }
        public VMDropDownList Jobs { get; set; }
        public VMStudioConnectorGeneric Avatar { get; set; }
        public VMListBox Competencies { get; set; }
        public VMDestinations DestinationsProjectMembers { get; set; }
        public VMCheckbox IsInstructor { get; set; }
        public VMCheckbox IsReferent { get; set; }
        public VMCheckbox IsManager { get; set; }
        public VMCheckbox IsOrganizationInChargeOf { get; set; }
        public VMCheckbox IsSupervisor { get; set; }
        public string Culture { get; set; }
        public string Digit { get; set; }
        public string Token { get; set; }
        /// <summary>
        /// The hashed password and its confirmation are kept as plain strings, apart from the
        /// Password and NewPassword boxes.
        /// </summary>
        public string HashedPassword { get; set; }
        public string HashedConfirmPassword { get; set; }
        public string CurrentPasswordForEmail { get; set; }
        public string PermissionValue { get; set; }
        /// <summary>
        /// Nullable, so a member can carry no organization id.
        /// </summary>
        public int? OrganizationId { get; set; }
    }
}
