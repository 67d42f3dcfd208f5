/*
 * One notification: title, link or click script, whether it is new and whether it opens a new tab.
 */
namespace Models.Areas.Presentation
{
    public class VMNotificationItem
    {
        public string Title { get; set; }
        public string Href { get; set; }
        public string OnClick { get; set; }
        public bool IsNew { get; set; }
        public bool OpenNewTab { get; set; }
    }
}
