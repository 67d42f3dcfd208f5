/*
 * Describes a place of a project: name, address, integer capacity and a PlaceType.
 */
using kernel.Enums;

namespace Entities
{
    public class EntityPlace
    {
        public int Id { get; set; }
        public int ProjectId { get; set; }
        public string ExtId { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public int Capacity { get; set; }
        public PlaceType Type { get; set; }
    }
}
