/*
 * Holds the application name of an API authentication.
 */
namespace Entities
{
    public class EntityAPIAuth
    {
        public string AppName { get; set; }
    }
}
