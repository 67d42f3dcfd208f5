/*
 * A checkbox value paired with a color.
 */
namespace Models.Areas.Shared
{
    public class VMCheckboxAndColor
    {
        public bool Value { get; set; }
        public string Color { get; set; }
    }
}
