/*
 * Describes an organization of a project with raw and translated labels, an optional list and a
 * disabled flag. ParentOrganisationId is a plain int, so an unset parent reads as 0 rather than
 * null.
 */
using System;

namespace Entities
{
    public class EntityOrganization
    {
        public int OrganizationId { get; set; }
        public int ProjectId { get; set; }
        public int ParentOrganisationId { get; set; }
        public int? ListId { get; set; }
        public string ExtId { get; set; }
        public string Label { get; set; }
        public string TranslatedLabel { get; set; }
        public string LabelAndExtId { get; set; }
        public bool IsDisabled { get; set; }
        public DateTime CreationDate { get; set; }
        public string Illustration { get; set; }
    }
}
