/*
 * One value entry of an extended property definition, keyed by ExtPropDefId, with raw and
 * translated labels.
 */
namespace Entities
{
    public class EntityExtPropDefValue
    {
        public int ExtPropDefValueId { get; set; }
        public int ExtPropDefId { get; set; }
        public string Value { get; set; }
        public string Label { get; set; }
        public string TranslatedLabel { get; set; }
    }
}
