/*
 * Key and value pair with an optional translated value, read by
 * EntityPMember.TranslatedExtPropValue.
 */
namespace Entities
{
    public class EntityExtentedProperty
    {
        public string Key { get; set; }
        public string Value { get; set; }
        public string TranslatedValue { get; set; }
    }
}
