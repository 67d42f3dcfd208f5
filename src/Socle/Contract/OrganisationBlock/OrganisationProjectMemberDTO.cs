namespace Socle.Contract.OrganisationBlock
{
    /// <summary>
    /// A project member's link to an organisation (table PMemberOrganisation) with its role.
    /// </summary>
    public class OrganisationProjectMemberDTO
    {
        public int? OrganisationId { get; set; }
        public int? ProjectMemberId { get; set; }
        public int? Role { get; set; }
    }
}
