/*
 * Form model for registering in a project: gender and job lists, name and email boxes, and the
 * hashed password with its hashed confirmation.
 */
using Models.Areas.Shared;

namespace Models.Areas.Presentation.EditorFor
{
    public class EditorForRegister
    {
        public int ProjectId { get; set; }
        public VMDropDownList Gender { get; set; }
        public VMDropDownList Job { get; set; }
        public VMTextBox FirstName { get; set; }
        public VMTextBox LastName { get; set; }
        public VMTextBox Email { get; set; }
        public string HashedPassword { get; set; }
        public string HashedConfirmPassword { get; set; }
    }
}
