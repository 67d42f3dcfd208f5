/*
 * Gathers what the back-office article editor needs: the article entity plus one control per
 * field, including rich content, destinations, a dated highlight, illustration and video pickers,
 * a popup, language and system-tag drop-downs, a resource lookup and themes.
 */
using Entities;
using Models.Areas.Shared;

namespace Models.Areas.BackOffice.EditorFor
{
    public class EditorForArticle
    {
        public EntityArticle Article { get; set; }
        public VMTextBox Title { get; set; }
        public VMCkeditor Content { get; set; }
        public VMCheckbox Comment { get; set; }
        public VMDestinations Destinations { get; set; }
        public VMCheckboxAndDate Highlighted { get; set; }
        public VMStudioConnectorGeneric Illustration { get; set; }
        public VMStudioConnectorGeneric Video { get; set; }
        public VMPopup IsPopup { get; set; }
        public VMDropDownList Languages { get; set; }
        public VMDropDownList SystemTags { get; set; }
        public VMAutoComplete ResourceAutoComplete { get; set; }
        public VMListBox Themes { get; set; }
    }
}
