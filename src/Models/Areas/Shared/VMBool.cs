/*
 * Wraps one boolean so it can be bound as a field.
 */
namespace Models.Areas.Shared
{
    public class VMBool
    {
        public bool Value { get; set; }
    }
}
