/*
 * The member, parameters, culture and template name for a document signature email.
 */
namespace Entities
{
    public class EntityEmailDocumentSignature
    {
        public EntityPMember Member { get; set; }
        public string Params { get; set; }
        public string Culture { get; set; }
        public string EmailTemplate { get; set; }
    }
}
