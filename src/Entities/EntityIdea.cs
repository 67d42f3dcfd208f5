/*
 * Describes a resource: its content, publication, highlight and view data, tag and link lists, and
 * extended properties. The two training properties load lazily. The first read calls
 * Services.IdeaAsgn.GetTraining with IdeaId and a flag, caches the result even when it is null,
 * and later reads reuse it. Setting either property stores the value and marks it as read, so no
 * lookup runs after that. The lists start empty, so callers can add to them without a null check,
 * though a setter can still assign null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using kernel.Enums;

namespace Entities
{
    public class EntityIdea
    {
        public int IdeaId { get; set; }
        public int ProjectId { get; set; }
        public int? ParentIdeaId { get; set; }
        public int AuthorId { get; set; }
        public EntityPMember Author { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public string Code { get; set; }
        public string ExtId { get; set; }
        public string ExtLink { get; set; }
        public string Status { get; set; }
        public bool Published { get; set; }
        public string Illustration { get; set; }
        public string ThumbnailUrl { get; set; }
        public string ThumbnailPreviewUrl { get; set; }
        public string Language { get; set; }
        public string Format { get; set; }
        public int ViewCount { get; set; }
        public double Rate { get; set; }
        public int? MediaId { get; set; }
        public DateTime CreationDate { get; set; }
        public bool Highlighted { get; set; }
        /// <summary>
        /// HighlightedFrom and HighlightedTo are optional bounds, and nothing here checks them
        /// against Highlighted or against each other.
        /// </summary>
        public DateTime? HighlightedFrom { get; set; }
        public DateTime? HighlightedTo { get; set; }
        public bool IsSessionLibre { get; set; }
        public string CommunityId { get; set; }
        public ProjectKind ProjectKind { get; set; }

        /// <summary>
        /// Cached results behind the two lazy training properties; null is a valid cached result.
        /// </summary>
        EntityIdeaAsgn resourceTraining, activeSessionResourceTraining;
        /// <summary>
        /// The read flags separate "not loaded yet" from "loaded and null", so a resource with no
        /// record does not call the service again on each read.
        /// </summary>
        bool resourceTrainingRead, activeSessionResourceTrainingRead;

        public EntityTag Modality { get; set; }

        /// <summary>The signed-in member's training record on the resource, read once from IdeaAsgn unless set.</summary>
        public EntityIdeaAsgn ResourceTraining
        {
            get
            {
                if (!resourceTrainingRead)
                {
                    // Passes false for this lookup, while ActiveSessionResourceTraining passes
                    // true for the same IdeaId.
                    resourceTraining = Services.IdeaAsgn.GetTraining(IdeaId, false);
                    // The flag is set only after the call returns, so if the service throws, the
                    // flag stays unset and the next read retries.
                    resourceTrainingRead = true;
                }
                return resourceTraining;
            }
            // Setting the property marks it as read, so even an explicit null stops any later
            // lookup.
            set { resourceTraining = value; resourceTrainingRead = true; }
        }

        /// <summary>The signed-in member's training record tied to a session not yet ended, read once unless set.</summary>
        public EntityIdeaAsgn ActiveSessionResourceTraining
        {
            get
            {
                if (!activeSessionResourceTrainingRead)
                {
                    // Same lookup with true, cached separately from ResourceTraining.
                    activeSessionResourceTraining = Services.IdeaAsgn.GetTraining(IdeaId, true);
                    activeSessionResourceTrainingRead = true;
                }
                return activeSessionResourceTraining;
            }
            set { activeSessionResourceTraining = value; activeSessionResourceTrainingRead = true; }
        }

        /// <summary>
        /// These lists start empty, so reads need no null check unless a setter assigns null.
        /// </summary>
        public List<EntityTag> Themes { get; set; } = new List<EntityTag>();
        public List<EntityTag> Keywords { get; set; } = new List<EntityTag>();
        public List<EntityTag> SystemTags { get; set; } = new List<EntityTag>();
        public List<EntityCompetency> Competencies { get; set; } = new List<EntityCompetency>();
        public List<EntityList> Destinations { get; set; } = new List<EntityList>();
        public List<EntityResourceReferents> Referents { get; set; } = new List<EntityResourceReferents>();
        public List<EntityComment> Comments { get; set; } = new List<EntityComment>();
        /// <summary>
        /// When several entries share a key, GetExtPropKey returns the value of the first one in
        /// list order.
        /// </summary>
        public List<EntityIdeaExtProp> IdeaExpPropList { get; set; } = new List<EntityIdeaExtProp>();

        /// <summary>Value of the extended property key, null when the resource has none.</summary>
        public string GetExtPropKey(string key) => IdeaExpPropList?.FirstOrDefault(x => x.Key == key)?.Value;

        /// <summary>
        /// Returns false both when the list is null and when no key matches; keys compare with
        /// ordinal, case-sensitive string equality.
        /// </summary>
        public bool HasExtPropKey(string key) => IdeaExpPropList?.Any(x => x.Key == key) ?? false;
    }
}
