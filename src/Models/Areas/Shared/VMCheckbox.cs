/*
 * A checkbox with a label, value and change handler; the second constructor sets only the value.
 */
namespace Models.Areas.Shared
{
    public class VMCheckbox
    {
        public VMCheckbox()
        {
        }

        public VMCheckbox(bool value)
        {
            Value = value;
        }

        public string Label { get; set; }
        public bool Value { get; set; }
        public string OnChange { get; set; }
    }
}
