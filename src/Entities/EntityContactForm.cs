/*
 * The fields of a contact form: the sender, their company and role, their contact details, staff
 * size, consent flags, the message and a numeric type.
 */
namespace Entities
{
    public class EntityContactForm
    {
        public int Id { get; set; }
        /// <summary>
        /// Nullable, so a form need not belong to a project.
        /// </summary>
        public int? ProjectId { get; set; }
        public string Gender { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Company { get; set; }
        public string Function { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string CollaboratorsNumber { get; set; }
        /// <summary>
        /// Nullable, so this flag can also be left unset.
        /// </summary>
        public bool? Subscruption { get; set; }
        public bool CommercialInfos { get; set; }
        public bool UrgentNeed { get; set; }
        public string Message { get; set; }
        public int Type { get; set; }
    }
}
