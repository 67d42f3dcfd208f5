/*
 * Extends EntityIdea with a spoc id, a designer list, info texts and a Sections list that starts
 * empty.
 */
using System.Collections.Generic;

namespace Entities
{
    public class EntitySpoc : EntityIdea
    {
        public int SpocId { get; set; }
        public int DesignerListId { get; set; }
        public string InfoGoal { get; set; }
        public string InfoStudent { get; set; }
        public List<EntitySpocSection> Sections { get; set; } = new List<EntitySpocSection>();
    }
}
