/*
 * Describes a tag or category of a project: labels, description, illustration and video fields, a
 * system type and flags, with an optional community and resource. ParentCategoryId is a plain int,
 * so an unset parent reads as 0. ResourceId and Resource are set independently, and setting one
 * leaves the other unchanged. EntitySysTag derives from this type.
 */
using kernel.Enums;

namespace Entities
{
    public class EntityTag
    {
        public int TagId { get; set; }
        public int ProjectId { get; set; }
        public int ParentCategoryId { get; set; }
        public string ExtId { get; set; }
        public string Label { get; set; }
        public string TranslatedLabel { get; set; }
        public string Description { get; set; }
        public string Illustration { get; set; }
        public SystemTagType Type { get; set; }
        public bool IsSystem { get; set; }
        public bool Undeletable { get; set; }
        public bool? DisplayOnHomePage { get; set; }
        public int SortCat { get; set; }
        public string DBColor { get; set; }
        public string Video { get; set; }
        public string VideoType { get; set; }
        public bool? CommunityEnabled { get; set; }
        public int? CommunityId { get; set; }
        public int? ResourceId { get; set; }
        public EntityIdea Resource { get; set; }
    }
}
