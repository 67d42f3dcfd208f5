/*
 * Editor of a module: its resource, title box, content editor and one editor per section.
 */
using System.Collections.Generic;
using Entities;
using Models.Areas.Shared;

namespace Models.Areas.Studio.EditorFor
{
    public class EditorForModule
    {
        public EntityIdea Resource { get; set; }
        public VMTextBox Title { get; set; }
        public VMCkeditor Content { get; set; }
        public List<EditorForModuleSection> Sections { get; set; }
    }
}
