/*
 * Data for showing one module: resource, training assignment, color, progression, succeeded
 * resource ids, mandatory capsules and sections.
 */
using System.Collections.Generic;
using Entities;

namespace Models.Areas.Envision.ViewModels
{
    public class VMModule
    {
        public EntityIdea Resource { get; set; }
        public EntityIdeaAsgn ModuleTraining { get; set; }
        public string Color { get; set; }
        public int NumberSectionForValidation { get; set; }
        public int Progression { get; set; }
        /// <summary>
        /// Unlike the two lists below, this one starts null.
        /// </summary>
        public List<int> SuccededResources { get; set; }
        public List<int> MandatoryCapsules { get; set; } = new List<int>();
        public List<VMModuleSection> Sections { get; set; } = new List<VMModuleSection>();
    }
}
