/*
 * Carries a resource's personalised thematic page between storage and the editor, with optional
 * publication start and end dates also shown as short date strings.
 */
using System;
using System.Collections.Generic;

namespace Entities
{
    /// <summary>Personalised page of a resource: colours, video, community link, publication window and referents.</summary>
    public class EntityThematic
    {
        public int ThematicId { get; set; }
        public int ThemeId { get; set; }
        public int ResourceId { get; set; }
        public string ResourceTitle { get; set; }
        public int Template { get; set; }
        public string Color { get; set; }
        public string Community { get; set; }
        public string CommunityName { get; set; }
        public bool EnableNews { get; set; }
        public string PathVideo { get; set; }
        public bool Publish { get; set; }
        public DateTime? PublishStartDate { get; set; }
        public DateTime? PublishEndDate { get; set; }
        /// <summary>
        /// Null when no start date is set; otherwise the date in the current culture's short
        /// pattern. PublishEndDateString works the same way.
        /// </summary>
        public string PublishStartDateString => PublishStartDate?.ToShortDateString();
        public string PublishEndDateString => PublishEndDate?.ToShortDateString();
        public List<string> Referents { get; set; } = new List<string>();
        public List<EntityPMember> EntitiesReferents { get; set; } = new List<EntityPMember>();
    }
}
