/*
 * Import row for a feature in which every field is a string, including ProjectId and Enabled, and
 * none is parsed here.
 */
namespace Entities
{
    public class EntityFeatureImport
    {
        public string ProjectId { get; set; }
        public string Code { get; set; }
        public string Label { get; set; }
        public string Description { get; set; }
        public string Enabled { get; set; }
    }
}
