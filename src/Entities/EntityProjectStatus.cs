/*
 * A status option, given as a label and an integer value.
 */
namespace Entities
{
    public class EntityProjectStatus
    {
        public string Label { get; set; }
        public int Value { get; set; }
    }
}
