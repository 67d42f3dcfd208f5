/*
 * A color picker with a label, placement and value.
 */
namespace Models.Areas.Shared
{
    public class VMColorPicker
    {
        public string Label { get; set; }
        public string Placement { get; set; }
        public string Value { get; set; }
    }
}
