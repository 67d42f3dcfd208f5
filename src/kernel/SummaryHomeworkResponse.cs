using System;

namespace kernel
{
    /// <summary>
    /// The response of a project member to a summary homework resource.
    /// </summary>
    public class SummaryHomeworkResponse
    {
        public int Id { get; set; }
        public int ProjectMemberId { get; set; }
        public int ResourceId { get; set; }
        public string ResponseText { get; set; }
        public string Status { get; set; }
        public DateTime SubmitDateTime { get; set; }
    }
}
