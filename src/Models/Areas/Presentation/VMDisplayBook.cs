/*
 * Id and title of a book to display.
 */
namespace Models.Areas.Presentation
{
    public class VMDisplayBook
    {
        public int BookId { get; set; }
        public string Title { get; set; }
    }
}
