/*
 * Key and value pair behind the extended-property lookups of EntityIdea and EntityMessage.
 */
namespace Entities
{
    public class EntityIdeaExtProp
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
