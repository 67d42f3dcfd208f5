/*
 * Session counts: the total, then those not started, in process, canceled and done, each counted
 * separately.
 */
namespace Models.Areas.BackOffice
{
    public class VMSessionCounter
    {
        public int CountAll { get; set; }
        public int CountNotStarted { get; set; }
        public int CountInProcess { get; set; }
        public int CountCanceled { get; set; }
        public int CountDone { get; set; }
    }
}
