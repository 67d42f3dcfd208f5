/*
 * Plain data record for an evaluation; FamilyId is nullable, so an evaluation can carry no family
 * id.
 */
namespace Entities
{
    public class EntityEvaluation
    {
        public int Id { get; set; }
        public string ExternalId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public int? FamilyId { get; set; }
    }
}
