namespace Socle.Contract.OrganisationBlock
{
    /// <summary>
    /// An organisation with its destination list (Organisation.listid).
    /// </summary>
    public class OrganisationDTO
    {
        public int? Id { get; set; }
        public int ProjectId { get; set; }
        public string Label { get; set; }
        public int? DestinationId { get; set; }
    }
}
