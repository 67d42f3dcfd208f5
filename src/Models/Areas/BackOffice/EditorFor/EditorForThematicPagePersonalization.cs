/*
 * Mirrors the fields of EntityThematic as controls: colour, video, community link and name, news
 * switch, referents, publication with dates, and template choice. ThematicId and ThemeId identify
 * the record being edited.
 */
using Models.Areas.Shared;

namespace Models.Areas.BackOffice.EditorFor
{
    public class EditorForThematicPagePersonalization
    {
        public int ThematicId { get; set; }
        public int ThemeId { get; set; }
        public VMColorPicker Color { get; set; }
        public VMCheckbox AddVideo { get; set; }
        public VMCheckbox LinkToCommunity { get; set; }
        public VMCheckbox EnableNews { get; set; }
        public VMStudioConnectorGeneric VideoThematic { get; set; }
        public VMListBox Referents { get; set; }
        public VMTextBox Community { get; set; }
        public VMTextBox CommunityName { get; set; }
        public VMCheckboxAndDate Publish { get; set; }
        public VMDropDownList Template { get; set; }
    }
}
