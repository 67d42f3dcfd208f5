/*
 * Names a session, a section and a project member by id, with an absence flag and a comment box.
 */
using Models.Areas.Shared;

namespace Models.Areas.BackOffice.EditorFor
{
    public class EditorForDeclareAbsence
    {
        public int SessionId { get; set; }
        public int SectionId { get; set; }
        public int ProjectMemberId { get; set; }
        public bool Absence { get; set; }
        public VMTextArea Comment { get; set; }
    }
}
