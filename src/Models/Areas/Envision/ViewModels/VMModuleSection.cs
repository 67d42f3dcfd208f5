/*
 * One section of a module: its entity, colors, position, whether it is mandatory and completed,
 * and its resources.
 */
using System.Collections.Generic;
using Entities;

namespace Models.Areas.Envision.ViewModels
{
    public class VMModuleSection
    {
        public EntityIdea Section { get; set; }
        public string Color { get; set; }
        public string TextColor { get; set; }
        public int Position { get; set; }
        public bool MandatoryForValidation { get; set; }
        public bool SectionCompleted { get; set; }
        public List<EntityIdea> Resources { get; set; }
    }
}
