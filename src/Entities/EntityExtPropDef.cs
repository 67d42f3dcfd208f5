/*
 * Defines an extended property of a project: its key, raw and translated labels, type string and
 * kind, an optional family and a sort order. Flags cover public display on resources, learn,
 * reports, editing, mandatory entry, and use as a search filter for members and guests. Every
 * field is a plain settable property, and nothing here enforces the flags.
 */
using kernel.Enums;

namespace Entities
{
    public class EntityExtPropDef
    {
        public int ExtPropDefId { get; set; }
        public int ProjectId { get; set; }
        public int? FamilyId { get; set; }
        public string ExtId { get; set; }
        public string Key { get; set; }
        public string Label { get; set; }
        public string TranslatedLabel { get; set; }
        public string Type { get; set; }
        public ExtPropDefKind Kind { get; set; }
        public int SortOrder { get; set; }
        public bool IsIdeaPublic { get; set; }
        public bool ForcedInLearn { get; set; }
        public bool DisplayInReport { get; set; }
        public bool Editable { get; set; }
        public bool Mandatory { get; set; }
        public bool IsSearchFilter { get; set; }
        public bool IsSearchFilterGuest { get; set; }
    }
}
