/*
 * Wraps one string value for an editor field.
 */
namespace Models.Areas.Shared
{
    public class VMCkeditor
    {
        public VMCkeditor()
        {
        }

        public VMCkeditor(string value)
        {
            Value = value;
        }

        public string Value { get; set; }
    }
}
