/*
 * Editor of one module section: entity, position, title, content, illustration, text and
 * background colors, the Madantory checkbox with its list box of resources, and the linked
 * resources joined into one string.
 */
using Entities;
using Models.Areas.Shared;

namespace Models.Areas.Studio.EditorFor
{
    public class EditorForModuleSection
    {
        public EntityIdea Section { get; set; }
        public int Position { get; set; }
        public VMTextBox Title { get; set; }
        public VMCkeditor Content { get; set; }
        public VMStudioConnectorGeneric Illustration { get; set; }
        public VMColorPicker Color { get; set; }
        public VMColorPicker TextColor { get; set; }
        public VMCheckbox Madantory { get; set; }
        public VMListBox MadantoryResources { get; set; }
        public string LinkedResourcesJoin { get; set; }
    }
}
