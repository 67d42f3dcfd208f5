/*
 * A text box with a label, value and extra class; the second constructor sets only the value.
 */
namespace Models.Areas.Shared
{
    public class VMTextBox
    {
        public VMTextBox()
        {
        }

        public VMTextBox(string value)
        {
            Value = value;
        }

        public string Label { get; set; }
        public string Value { get; set; }
        public string AdditionalClass { get; set; }
    }
}
