/*
 * A date range with start and end held as strings.
 */
namespace Models.Areas.Shared
{
    public class VMDateFromTo
    {
        public string StartDate { get; set; }
        public string EndDate { get; set; }
    }
}
