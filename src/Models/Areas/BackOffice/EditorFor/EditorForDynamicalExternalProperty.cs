/*
 * Editor model for an external property definition: its EntityExtPropDef plus one control per
 * setting. Text boxes cover identifying and ordering fields, drop-downs cover type and family, a
 * list box covers destination, and checkboxes cover the display, mandatory, search, report,
 * editing and learn flags.
 */
using Entities;
using Models.Areas.Shared;

namespace Models.Areas.BackOffice.EditorFor
{
    public class EditorForDynamicalExternalProperty
    {
        public EntityExtPropDef ExternalProperty { get; set; }
        public VMTextBox Key { get; set; }
        public VMTextBox Title { get; set; }
        public VMTextBox ExternalId { get; set; }
        public VMTextBox SortOrder { get; set; }
        public VMDropDownList Type { get; set; }
        public VMDropDownList Family { get; set; }
        public VMListBox Destination { get; set; }
        public VMCheckbox DisplayOutsideForm { get; set; }
        public VMCheckbox Mandatory { get; set; }
        public VMCheckbox EnableForSearch { get; set; }
        public VMCheckbox EnableForSearchGuest { get; set; }
        public VMCheckbox DisplayInReport { get; set; }
        public VMCheckbox Editable { get; set; }
        public VMCheckbox ForcedInLearn { get; set; }
    }
}
