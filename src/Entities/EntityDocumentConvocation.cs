/*
 * A convocation sent to a trainee for a session of a project. It holds the title, the start and
 * end dates kept as strings, an HTML body, prerequisites, the session link, a file name and the
 * sessions it lists.
 */
using System.Collections.Generic;

namespace Entities
{
    public class EntityDocumentConvocation
    {
        public int ProjectId { get; set; }
        public int ProjectMemberId { get; set; }
        public int SessionId { get; set; }
        public string Title { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public string Html { get; set; }
        public string Prerequis { get; set; }
        public string SessionLink { get; set; }
        public string FileName { get; set; }
        public bool SetAvailable { get; set; }
        public EntityPMember Trainee { get; set; }
        public List<EntityMessage> Sessions { get; set; }
    }
}
