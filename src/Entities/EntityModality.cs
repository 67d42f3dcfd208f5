/*
 * Describes a modality with view, URL and thumbnail strings; Kind is a raw int rather than an
 * enum, and Position is an integer.
 */
namespace Entities
{
    public class EntityModality
    {
        public int Id { get; set; }
        public string ExtId { get; set; }
        public string Name { get; set; }
        public string View { get; set; }
        public string Url { get; set; }
        public string Thumbnail { get; set; }
        public int Kind { get; set; }
        public int Position { get; set; }
        public bool Enabled { get; set; }
        public bool DisplayAsMedia { get; set; }
    }
}
