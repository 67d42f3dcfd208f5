/*
 * Plain data record of a template: numeric Id plus ExtId, name, view and thumbnail strings, and
 * integer kind and position.
 */
namespace Entities
{
    public class EntityTemplate
    {
        public int Id { get; set; }
        public string ExtId { get; set; }
        public string Name { get; set; }
        public string View { get; set; }
        public string Thumbnail { get; set; }
        public int Kind { get; set; }
        public int Position { get; set; }
        /// <summary>
        /// Enabled is an int, not a bool.
        /// </summary>
        public int Enabled { get; set; }
    }
}
