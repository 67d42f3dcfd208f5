/*
 * Holds a hub project and a portal project together with a member record from each, so that batch
 * tasks can pass all four as one value; the constructor only copies its arguments into the
 * settable properties.
 */
using Entities;
using kernel;
using kernel.Enums;
using System;

namespace Business.Batch.Tasks.Object
{
    public class TaskBatchObject
    {
        public EntityProject HubProject { get; set; }
        public EntityProject PortalProject { get; set; }
        public EntityPMember HubProjectMember { get; set; }
        public EntityPMember PortalProjectMember { get; set; }

        public TaskBatchObject(EntityProject _HubProject, EntityProject _PortalProject, EntityPMember _HubProjectMember, EntityPMember _PortalProjectMember)
        {
            HubProject = _HubProject;
            PortalProject = _PortalProject;
            HubProjectMember = _HubProjectMember;
            PortalProjectMember = _PortalProjectMember;
        }
    }
}
