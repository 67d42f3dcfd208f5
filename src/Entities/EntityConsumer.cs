/*
 * An API consumer, identified by its id and domain name.
 */
namespace Entities
{
    public class EntityConsumer
    {
        public int ConsumerId { get; set; }
        public string DomainName { get; set; }
    }
}
