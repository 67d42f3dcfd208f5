/*
 * Names a resource by id, with drop-downs to choose a book and a chapter.
 */
using Models.Areas.Shared;

namespace Models.Areas.BackOffice.EditorFor
{
    public class EditorForSendToBook
    {
        public int ResourceId { get; set; }
        public VMDropDownList Books { get; set; }
        public VMDropDownList Chapters { get; set; }
    }
}
