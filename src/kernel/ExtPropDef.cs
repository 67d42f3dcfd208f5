using System;
using kernel.Enums;

namespace kernel
{
    /// <summary>
    /// The definition of an extended property of a project, as created from the back office.
    /// </summary>
    public class ExtPropDef
    {
        public int ProjectId { get; set; }
        public string Key { get; set; }
        public string Type { get; set; }
        public string Label { get; set; }
        public bool IsIdeaPublic { get; set; }
        public bool IsArticlePublic { get; set; }
        public bool IsEventPublic { get; set; }
        public bool IsPMPublic { get; set; }
        public ExtPropDefKind Kind { get; set; }
        public DateTime CreationDate { get; set; }
    }
}
