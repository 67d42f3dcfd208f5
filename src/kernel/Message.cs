/*
 * Message rows are read and written through this class, which fills the EntityMessage properties
 * of the current instance from the database. Load maps a row into a temporary Message, copies it
 * onto this instance, then calls OnLoaded so a derived type can read its own columns. Update, the
 * extended-property methods and the destination-list methods all key their queries on MessageId,
 * so the message must be loaded or inserted first. Insert creates the row, reloads it and returns
 * the new id.
 */
using System.Data;
using Entities;
using Services;

namespace kernel
{
    /// <summary>
    /// A message (row of Message: article, event, mission...) as an active record over EntityMessage,
    /// with its destination lists and extended properties.
    /// </summary>
    public class Message : EntityMessage
    {
        /// <summary>
        /// The aliases give each column the name it is read under. The `&lt;&gt; 0` tests turn
        /// integer flags into booleans, and coalesce turns a null destination_id or reminder_value
        /// into 0.
        /// </summary>
        const string Columns = "message_id, project_id, parent_id, author_id, title, content, status, event_type, cdate as creation_date, "
            + "allow_comments <> 0 as allow_comments, destination_type, coalesce(destination_id, 0) as destination_id, location, start_date, end_date, "
            + "reminder_on <> 0 as reminder_on, reminder_unit, coalesce(reminder_value, 0) as reminder_value, is_highlighted <> 0 as is_highlighted, highlighted_from, highlighted_to";

        public Message()
        {
        }

        public Message(int messageId)
        {
            Load(messageId);
        }

        public void Load(int messageId)
        {
            // A query cannot fill `this` directly, so the row is read into a separate Message and
            // copied over below.
            var row = Db.First<Message>("select " + Columns + " from Message where message_id = @messageId", new { messageId });
            if (row != null)
            {
                // Only properties declared on EntityMessage are copied, and indexers are skipped.
                // Fields that a derived class adds come through OnLoaded instead. When no row
                // matches, nothing changes and OnLoaded is not called.
                foreach (var property in typeof(EntityMessage).GetProperties())
                {
                    if (property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0)
                    {
                        property.SetValue(this, property.GetValue(row));
                    }
                }
                OnLoaded(messageId);
            }
        }

        /// <summary>Reads the columns a derived message adds.</summary>
        protected virtual void OnLoaded(int messageId)
        {
        }

        /// <summary>Saves the message's own columns.</summary>
        public virtual void Update()
        {
            // The `::int` casts store the booleans in integer columns. Project, author, status,
            // event type and highlight columns are not written here.
            Db.Execute("update Message set title = @Title, content = @Content, allow_comments = @AllowComments::int, destination_type = @DestinationType, "
                + "destination_id = @DestinationId, location = @Location, start_date = @StartDate, end_date = @EndDate, reminder_on = @ReminderOn::int, "
                + "reminder_unit = @ReminderUnit, reminder_value = @ReminderValue where message_id = @MessageId", this);
        }

        public string GetExtProp(string key)
        {
            return Db.First<string>("select ep_value from MessageExtProp where message_id = @MessageId and ep_key = @key", new { MessageId, key });
        }

        public void SetExtProp(string key, string value)
        {
            // The upsert keeps one value per message and key. Setting an existing key replaces its
            // value instead of adding a second row.
            Db.Execute("insert into MessageExtProp (message_id, ep_key, ep_value) values (@MessageId, @key, @value) "
                + "on conflict (message_id, ep_key) do update set ep_value = excluded.ep_value", new { MessageId, key, value });
        }

        public void DropExtProp(string key)
        {
            Db.Execute("delete from MessageExtProp where message_id = @MessageId and ep_key = @key", new { MessageId, key });
        }

        public DataSet GetDestination()
        {
            return Services.DataSetQuery.Fill("select d.list_id, l.title from MessageList d join List l on l.list_id = d.list_id where d.message_id = @MessageId", new { MessageId });
        }

        public void AddDestination(int listId)
        {
            // Adding a list that is already a destination does nothing, because of `on conflict do
            // nothing`.
            Db.Execute("insert into MessageList (message_id, list_id) values (@MessageId, @listId) on conflict do nothing", new { MessageId, listId });
        }

        public void RemoveDestination(int listId)
        {
            Db.Execute("delete from MessageList where message_id = @MessageId and list_id = @listId", new { MessageId, listId });
        }

        /// <summary>Inserts the message row of that type code and loads it; returns its id.</summary>
        protected int Insert(int projectId, int authorId, string title, string content, bool allowComments, string destinationType, int destinationId, string type)
        {
            // allowComments is stored as 1 or 0, and `returning` hands back the generated
            // message_id.
            int id = Db.Scalar<int>("insert into Message (project_id, author_id, title, content, allow_comments, destination_type, destination_id, type) "
                + "values (@projectId, @authorId, @title, @content, @allow, @destinationType, @destinationId, @type) returning message_id",
                new { projectId, authorId, title, content, allow = allowComments ? 1 : 0, destinationType, destinationId, type });
            // Reloading fills every property, including values the database set itself, and runs
            // OnLoaded for the derived type.
            Load(id);
            return id;
        }
    }
}
