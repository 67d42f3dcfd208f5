using kernel.Enums;
using Services;

namespace kernel
{
    /// <summary>
    /// An event (session) message with its capacity, its type and the resource it is linked to (row of IdeaEvent).
    /// </summary>
    public class Event : Message
    {
        public int EventId => MessageId;

        public int Capacity { get; set; }

        /// <summary>The event type (code chosen in the event form).</summary>
        public string Type
        {
            get { return EventType; }
            set { EventType = value; }
        }

        public Event()
        {
        }

        public Event(int eventId) : base(eventId)
        {
        }

        protected override void OnLoaded(int messageId)
        {
            Capacity = Db.Scalar<int?>("select capacity from Message where message_id = @messageId", new { messageId }) ?? 0;
        }

        /// <summary>Inserts the event and loads it; returns its id.</summary>
        public int Create(int projectId, int authorId, string title, string content, bool allowComments, string destinationType, int destinationId, MessageType type)
        {
            return Insert(projectId, authorId, title, content, allowComments, destinationType, destinationId, type == MessageType.ConversationEvent ? "E" : type.ToString());
        }

        public override void Update()
        {
            base.Update();
            Db.Execute("update Message set capacity = @Capacity, event_type = @EventType where message_id = @MessageId", new { Capacity, EventType, MessageId });
        }

        /// <summary>The resource linked to the event, null when there is none.</summary>
        public EventIdea GetLinkedIdeaId()
        {
            return Db.First<EventIdea>("select idea_id from IdeaEvent where event_id = @MessageId order by idea_id limit 1", new { MessageId });
        }

        /// <summary>Links the event to a resource, replacing the previous link.</summary>
        public void LinkToIdea(int ideaId)
        {
            Db.Execute("delete from IdeaEvent where event_id = @MessageId", new { MessageId });
            Db.Execute("insert into IdeaEvent (event_id, idea_id) values (@MessageId, @ideaId)", new { MessageId, ideaId });
        }

        public void UnlinkFromIdea(int ideaId)
        {
            Db.Execute("delete from IdeaEvent where event_id = @MessageId and idea_id = @ideaId", new { MessageId, ideaId });
        }
    }
}
