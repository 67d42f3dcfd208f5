/*
 * Settings of a gauge meter: an illustration plus text, used, appended, color and total values,
 * all as strings.
 */
namespace Models.Areas.Presentation
{
    public class VMGaugeMeter
    {
        public string Illustration { get; set; }
        public string DataText { get; set; }
        public string DataUsed { get; set; }
        public string DataAppend { get; set; }
        public string DataColor { get; set; }
        public string DataTotal { get; set; }
    }
}
