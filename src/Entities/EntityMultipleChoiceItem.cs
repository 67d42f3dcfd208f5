/*
 * One choice, with a title and an integer Order.
 */
namespace Entities
{
    public class EntityMultipleChoiceItem
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public int Order { get; set; }
    }
}
