/*
 * A member's homework answer to a resource: its text, status and submission time.
 */
using Models.Areas.Shared;
using System;

namespace Models.Areas.Presentation
{
    public class VMSummaryHomeworkResponse
    {
        public int ProjectMemberId { get; set; }
        public int ResourceId { get; set; }
        public VMTextArea ResponseText { get; set; }
        public string Status { get; set; }
        public DateTime SubmitDateTime { get; set; }
    }
}
