using System.Collections.Generic;

namespace Socle.Contract.OrganisationBlock
{
    /// <summary>
    /// Filter of OrganisationService.SearchProjectMemberOrganisation; a null field does not filter.
    /// AllMemberBelow widens the organisation filter to the organisations' descendants.
    /// </summary>
    public class OrganisationProjectMemberSearchDTO
    {
        public int? ProjectMemberId { get; set; }
        public int? OrganizationId { get; set; }
        public List<int> OrganizationIds { get; set; }
        public bool AllMemberBelow { get; set; }
    }
}
