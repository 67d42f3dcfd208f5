namespace Socle.Contract.OrganisationBlock
{
    /// <summary>
    /// Filter of OrganisationService.SearchOrganisation; a null field does not filter.
    /// AllOrganisationBelow widens OrganisationId to the organisation and all its descendants.
    /// </summary>
    public class OrganisationSearchDTO
    {
        public int? ProjectId { get; set; }
        public bool? Disabled { get; set; }
        public int? OrganisationId { get; set; }
        public bool AllOrganisationBelow { get; set; }
    }
}
