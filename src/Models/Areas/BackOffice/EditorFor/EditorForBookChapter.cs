/*
 * Carries just a book id and a chapter id.
 */
namespace Models.Areas.BackOffice.EditorFor
{
    public class EditorForBookChapter
    {
        public int BookId { get; set; }
        public int ChapterId { get; set; }
    }
}
