/*
 * One matrix column, with a title and an integer Order.
 */
namespace Entities
{
    public class EntityMatrixColumn
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public int Order { get; set; }
    }
}
