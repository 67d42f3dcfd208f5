/*
 * A checkbox with a label, div class, and start and end dates held as strings.
 */
namespace Models.Areas.Shared
{
    public class VMCheckboxAndDate
    {
        public string Label { get; set; }
        public string ClassDiv { get; set; }
        public bool Value { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
    }
}
