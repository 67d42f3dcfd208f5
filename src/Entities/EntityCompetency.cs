/*
 * A competency with an external id, a label, a description, a numeric type and a disabled flag.
 */
namespace Entities
{
    public class EntityCompetency
    {
        public int CompetenciesId { get; set; }
        public string ExtId { get; set; }
        public string Label { get; set; }
        public string Descriptif { get; set; }
        public int Type { get; set; }
        public bool Disabled { get; set; }
    }
}
