namespace Socle.Contract.OrganisationBlock
{
    /// <summary>
    /// The editable fields of an organisation; AncestorId is the parent organisation (null for a root).
    /// </summary>
    public class ShortOrganisationDTO
    {
        public int? Id { get; set; }
        public int ProjectId { get; set; }
        public string Label { get; set; }
        public string Description { get; set; }
        public int? AncestorId { get; set; }
        public string Address { get; set; }
        public string ExternalId { get; set; }
        public bool Disabled { get; set; }
        public string Illustration { get; set; }
    }
}
