using System;

namespace kernel
{
    /// <summary>
    /// The correction of a summary homework response by a corrector.
    /// </summary>
    public class SummaryHomeworkResponseCorrection
    {
        public int Id { get; set; }
        public int ResponseId { get; set; }
        public int CorrectorId { get; set; }
        public string CorrectionText { get; set; }
        public int? Score { get; set; }
        public string Status { get; set; }
        public DateTime? CorrectionDateTime { get; set; }
    }
}
