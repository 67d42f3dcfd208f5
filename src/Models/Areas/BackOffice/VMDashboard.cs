/*
 * Data for the back-office dashboard: four counters, two podium lists of resources, and chart
 * reports of connections and views by month and for this week. It also holds charts of the top
 * themes and modalities, training consumption, an organization tree and a list box.
 */
using System.Collections.Generic;
using Models.Areas.Shared;

namespace Models.Areas.BackOffice
{
    public class VMDashboard
    {
        public int CountActiveUser { get; set; }
        public int CountTodayConn { get; set; }
        public int CountAvailableResource { get; set; }
        public int CountConnectedUsers { get; set; }
        /// <summary>
        /// Each podium entry carries a resource title, a modality title and a launch count.
        /// </summary>
        public List<VMChartPodium> Top3TodayResources { get; set; }
        public List<VMChartPodium> Top3Resources { get; set; }
        public VMChartReport ConnexionsByMonth { get; set; }
        public VMChartReport ConnexionsThisWeek { get; set; }
        public VMChartReport ViewByMonth { get; set; }
        public VMChartReport ViewThisWeek { get; set; }
        public VMChartReport Top5Themes { get; set; }
        public VMChartReport TopFiveModality { get; set; }
        public TrainingConsumptionProjectMembers TrainingConsumption { get; set; }
        public VMOrganizationTree Organizations { get; set; }
        public VMListBox Lists { get; set; }
    }
}
