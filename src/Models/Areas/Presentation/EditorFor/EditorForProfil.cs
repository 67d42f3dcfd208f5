/*
 * Form model for a member profile: names, avatar, emails, LinkedIn, phone, a gender drop-down and
 * a competencies list box. It also carries password fields; CurrentPasswordForEmail sits beside
 * its hashed form.
 */
using Models.Areas.Shared;

namespace Models.Areas.Presentation.EditorFor
{
    public class EditorForProfil
    {
        public int ProjectMemberId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string AvatarPath { get; set; }
        public string NewEmail { get; set; }
        public string AdditionalEmail { get; set; }
        public string Linkedin { get; set; }
        public string PhoneNumber { get; set; }
        public string HashedPassword { get; set; }
        public string CurrentPasswordForEmail { get; set; }
        public string HashedCurrentPasswordForEmail { get; set; }
        public VMDropDownList Gender { get; set; }
        public VMListBox Competencies { get; set; }
    }
}
