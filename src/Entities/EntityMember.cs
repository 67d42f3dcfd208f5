/*
 * Holds a member's account data, the record that EntityPMember links through its Member property:
 * emails, names, culture, external ids and avatar flags. AdditionalEmails has no initializer,
 * unlike the lists of EntityPMember, so it is null until assigned and needs a null check before
 * use.
 */
using System.Collections.Generic;

namespace Entities
{
    public class EntityMember
    {
        public int MemberId { get; set; }
        public string Email { get; set; }
        public string EmailCalcultated { get; set; }
        public List<string> AdditionalEmails { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string RevertedFullName { get; set; }
        public string Culture { get; set; }
        public string ExternalId { get; set; }
        public string ApiConsumerExtId { get; set; }
        public string AvatarFileName { get; set; }
        public bool CustomAvatar { get; set; }
        public bool IsExternal { get; set; }
    }
}
