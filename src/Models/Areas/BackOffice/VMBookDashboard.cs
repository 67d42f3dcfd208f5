/*
 * Figures for the dashboard of one book: its title, counts of chapters, views and visitors, a
 * chart of visits by month, and top-three resource lists for the current week, month and year.
 */
using System.Collections.Generic;
using Entities;
using Models.Areas.Shared;

namespace Models.Areas.BackOffice
{
    public class VMBookDashboard
    {
        public string BookTitle { get; set; }
        public int CountChapters { get; set; }
        public int CountBookViews { get; set; }
        public int CountBookVisitors { get; set; }
        public VMChartReport VisitsByMonth { get; set; }
        public List<EntityIdea> TopThreeCurrentWeekResources { get; set; }
        public List<EntityIdea> TopThreeCurrentMonthResources { get; set; }
        public List<EntityIdea> TopThreeCurrentYearResources { get; set; }
    }
}
