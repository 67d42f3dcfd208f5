/*
 * One part of a newsletter: a tag, a quantity and a type string.
 */
namespace Entities
{
    public class EntityNewsLetterCompo
    {
        public int NewsLetterCompoId { get; set; }
        public int NewsLetterId { get; set; }
        public int TagId { get; set; }
        public int Quantity { get; set; }
        public string Type { get; set; }
    }
}
