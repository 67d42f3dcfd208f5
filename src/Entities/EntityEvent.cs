using System;
using System.Collections.Generic;

namespace Entities
{
    /// <summary>A session: a message of event type with its capacity, place and linked resource.</summary>
    public class EntityEvent : EntityMessage
    {
        private EntityIdea resource;

        public int EventId
        {
            get { return MessageId; }
            set { MessageId = value; }
        }

        /// <summary>The event type (OPEN, REQUEST, CANCELED...): the message's EventType.</summary>
        public string Type
        {
            get { return EventType; }
            set { EventType = value; }
        }

        public int Capacity { get; set; }
        public bool? CommunityEnabled { get; set; }
        public string ExtId { get; set; }
        public EntityPMember Author { get; set; }
        public string AuthorFName { get; set; }
        public List<EntityList> Destinations { get; set; } = new List<EntityList>();

        /// <summary>Loader of the linked resource, called with the event id the first time Resource is read.</summary>
        public Func<int, EntityIdea> GetResource { get; set; }

        public EntityIdea Resource
        {
            get { return resource ?? (resource = GetResource?.Invoke(EventId)); }
            set { resource = value; }
        }
    }
}
