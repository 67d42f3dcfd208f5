/*
 * Wraps one string value for a text area.
 */
namespace Models.Areas.Shared
{
    public class VMTextArea
    {
        public VMTextArea()
        {
        }

        public VMTextArea(string value)
        {
            Value = value;
        }

        public string Value { get; set; }
    }
}
