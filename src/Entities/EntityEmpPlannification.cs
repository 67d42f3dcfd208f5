/*
 * An email plan linked to an object by its id and a type string, with a label, a description and
 * an external id.
 */
namespace Entities
{
    public class EntityEmpPlannification
    {
        public int PlannificationId { get; set; }
        public int ObjectId { get; set; }
        public string ObjectType { get; set; }
        public string Label { get; set; }
        public string Description { get; set; }
        public string ExtId { get; set; }
    }
}
