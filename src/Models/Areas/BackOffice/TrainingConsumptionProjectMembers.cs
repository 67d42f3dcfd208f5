/*
 * Holds aggregate training figures for project members: a total, last-month counts of done and
 * in-progress resources, and a decimal increase for each.
 */
namespace Models.Areas.BackOffice
{
    public class TrainingConsumptionProjectMembers
    {
        public int TotalTrainingConsumption { get; set; }
        public int CountResourceDoneLastMonth { get; set; }
        public int CountResourceInProcessLastMonth { get; set; }
        public decimal IncreaseDone { get; set; }
        public decimal IncreaseInProcess { get; set; }
    }
}
