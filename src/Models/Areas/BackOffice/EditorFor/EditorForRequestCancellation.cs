/*
 * Names a session and a project member by id, with a status string and a comment box.
 */
using Models.Areas.Shared;

namespace Models.Areas.BackOffice.EditorFor
{
    public class EditorForRequestCancellation
    {
        public int SessionId { get; set; }
        public int ProjectMemberId { get; set; }
        public string StatusRequest { get; set; }
        public VMTextArea Comment { get; set; }
    }
}
