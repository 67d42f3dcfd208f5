/*
 * A chart model whose labels and datasets start as empty lists, so callers can add to them without
 * a null check.
 */
using System.Collections.Generic;

namespace Models.Areas.Shared
{
    /// <summary>A chart: labels of the x axis and one dataset per graphic.</summary>
    public class VMChartReport
    {
        public VMChartReport()
        {
        }

        /// <summary>
        /// Sets title, type and height; Labels and Graphics still start empty.
        /// </summary>
        public VMChartReport(string title, string type, int height)
        {
            Title = title;
            Type = type;
            Height = height;
        }

        public string Title { get; set; }
        public string Type { get; set; }
        public int Height { get; set; }
        public List<string> Labels { get; set; } = new List<string>();
        public List<VMChartReportData> Graphics { get; set; } = new List<VMChartReportData>();
        /// <summary>
        /// Display switches for data labels and for the extra tooltip text held in each dataset.
        /// </summary>
        public bool ShowDataLabel { get; set; }
        public bool TooltipAdditionalData { get; set; }
    }
}
