/*
 * One chart dataset: its values as strings, a single background color or a list of colors, and
 * extra tooltip text.
 */
using System.Collections.Generic;

namespace Models.Areas.Shared
{
    /// <summary>One dataset of a chart.</summary>
    public class VMChartReportData
    {
        public VMChartReportData()
        {
        }

        public VMChartReportData(string title, string backgroundColor)
        {
            Title = title;
            BackgroundColor = backgroundColor;
        }

        public string Title { get; set; }
        public string BackgroundColor { get; set; }
        /// <summary>
        /// Has no default and starts null, unlike Datas and TooltipAddionalInfo.
        /// </summary>
        public List<string> BackgroundColors { get; set; }
        public List<string> Datas { get; set; } = new List<string>();
        public List<string> TooltipAddionalInfo { get; set; } = new List<string>();
    }
}
