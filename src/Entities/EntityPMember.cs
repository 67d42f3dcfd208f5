/*
 * Holds a member's data within one project: names, culture and flags, the linked EntityMember, and
 * lists of organizations, competencies and extended properties, each starting empty.
 * TranslatedExtPropValue scans ExtendedProperties for the first entry whose key matches ordinally.
 */
using System.Collections.Generic;
using System.Linq;

namespace Entities
{
    public class EntityPMember
    {
        public int PMemberId { get; set; }
        public int MemberId { get; set; }
        public int ProjectId { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string FullName { get; set; }
        public string RevertedFullName { get; set; }
        public string Culture { get; set; }
        public bool IsDisabled { get; set; }
        public bool IsHidden { get; set; }
        public bool IsOwner { get; set; }
        /// <summary>Registration status, filled by lists of registered members.</summary>
        public string Status { get; set; }
        public EntityMember Member { get; set; }
        public List<EntityOrganization> Organizations { get; set; } = new List<EntityOrganization>();
        public List<EntityCompetency> Competencies { get; set; } = new List<EntityCompetency>();
        public List<EntityExtentedProperty> ExtendedProperties { get; set; } = new List<EntityExtentedProperty>();

        /// <summary>Translated value of the extended property key (the raw value when no translation), null when absent.</summary>
        public string TranslatedExtPropValue(string key)
        {
            // The null-conditional stops a list set to null from throwing; the key is then treated
            // as absent.
            var prop = ExtendedProperties?.FirstOrDefault(x => x.Key == key);
            // Only the first matching entry counts, so a later entry with the same key is ignored
            // even if it has a translation. Example: an entry with Value set and TranslatedValue
            // null yields Value.
            return prop == null ? null : (prop.TranslatedValue ?? prop.Value);
        }
    }
}
