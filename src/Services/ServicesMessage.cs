/*
 * Reads and writes Message rows and the tables that hang off a message (extended properties,
 * destination lists, organisations, tags, categories, comments, event registrations, places)
 * through Db with parameterised SQL. Every message read goes through Query, which prefixes the
 * shared Columns list, so all readers map the same columns onto EntityMessage; ServicesPMember
 * reuses Columns too. Get adds the extended properties in a second query, and GetParents climbs
 * parent_id through repeated Get calls. Delete clears the dependent tables and detaches children
 * before it removes the Message row itself.
 */
using System.Collections.Generic;
using System.Linq;
using Entities;

namespace Services
{
    /// <summary>
    /// Messages (articles, sessions and other events): Message with its properties, destinations, organisations and tags.
    /// </summary>
    public static class ServicesMessage
    {
        /// <summary>
        /// is_highlighted is stored as a number and becomes a boolean by comparing it with 0, and
        /// cdate is aliased creation_date so it maps onto the entity. ServicesPMember rewrites
        /// "m.status" inside this text, so renaming that column here also changes what its
        /// registered-message readers select.
        /// </summary>
        internal const string Columns = "m.message_id, m.project_id, m.parent_id, m.author_id, m.title, m.content, m.ext_id, m.status, m.event_type, " +
            "m.start_date, m.end_date, m.capacity, m.location, (m.is_highlighted <> 0) as is_highlighted, m.highlighted_from, m.highlighted_to, m.cdate as creation_date";

        /// <summary>
        /// where is appended verbatim after the alias m, so it may begin with a join as well as a
        /// where clause; values must go through param and not be concatenated into it.
        /// </summary>
        static List<EntityMessage> Query(string where, object param) => Db.Query<EntityMessage>("select " + Columns + " from Message m " + where, param);

        /// <summary>The message with its extended properties.</summary>
        public static EntityMessage Get(int messageId)
        {
            // FirstOrDefault gives null when no row has the id, and the extended properties are
            // read only for a message that was found.
            var message = Query("where m.message_id = @messageId", new { messageId }).FirstOrDefault();
            if (message != null)
                message.MessageExpPropList = Db.Query<EntityIdeaExtProp>("select ep_key as key, ep_value as value from MessageExtProp where message_id = @messageId order by ep_key",
                    new { messageId });
            return message;
        }

        /// <summary>
        /// Several messages of a project may share an ext id; ordering by message_id makes the
        /// lowest id win, e.g. ids 12 and 40 both with ext id "X" give message 12.
        /// </summary>
        public static EntityMessage GetByExtId(int projectId, string extId) =>
            Query("where m.project_id = @projectId and m.ext_id = @extId order by m.message_id", new { projectId, extId }).FirstOrDefault();

        /// <summary>
        /// Matches a message through one of its MessageExtProp rows instead of ext_id; as in
        /// GetByExtId, the lowest matching message_id is returned when several match.
        /// </summary>
        public static EntityMessage GetByExtValue(string key, string value, int projectId) =>
            Query("join MessageExtProp e on e.message_id = m.message_id where e.ep_key = @key and e.ep_value = @value and m.project_id = @projectId order by m.message_id",
                new { key, value, projectId }).FirstOrDefault();

        /// <summary>Children of the message; with a resource, only those linked to it.</summary>
        public static List<EntityMessage> GetByParentId(int parentId, int? resourceId = null) =>
            Query("where m.parent_id = @parentId and (@resourceId::int is null or exists (select 1 from IdeaEvent x where x.event_id = m.message_id and x.idea_id = @resourceId)) " +
                "order by m.start_date, m.message_id", new { parentId, resourceId });

        /// <summary>The message's children, or the message's linked sessions: those of the same parent.</summary>
        public static List<EntityMessage> GetLinkedMessages(int messageId) =>
            Query("where m.parent_id = @messageId order by m.start_date, m.message_id", new { messageId });

        /// <summary>Adds the ancestors of the message to parents, nearest first.</summary>
        public static void GetParents(ref List<EntityMessage> parents, EntityMessage message)
        {
            // A null message and a null ParentId both become 0, which stops the walk at the next
            // line without a query.
            var parentId = message == null ? 0 : System.Convert.ToInt32((object)message.ParentId ?? 0);
            // Only a positive id is looked up; each Get here costs two queries, one for the
            // message and one for its extended properties.
            var parent = parentId > 0 ? Get(parentId) : null;
            // Checking the ids already in parents stops the recursion when parent_id links loop:
            // message 5 with parent 7, and 7 with parent 5, yields parents [7, 5] and then stops
            // when 7 comes round again. parents must be non-null, and ids it already holds also
            // end the walk.
            if (parent == null || parents.Any(x => x.MessageId == parent.MessageId))
                return;
            parents.Add(parent);
            // Recursion depth equals the number of ancestors, so parents ends up nearest first,
            // e.g. [parent, grandparent, ...].
            GetParents(ref parents, parent);
        }

        /// <summary>
        /// Themes are read from MessageCategory (not MessageTag), newest message first by creation
        /// date.
        /// </summary>
        public static IEnumerable<EntityMessage> GetMessageByTheme(int themeId) =>
            Query("join MessageCategory c on c.message_id = m.message_id where c.tag_id = @themeId order by m.cdate desc", new { themeId });

        /// <summary>Writes the message; an event also gets its capacity and external id.</summary>
        public static void Save(EntityMessage message)
        {
            // Every editable column is written from the entity's properties by name; the boolean
            // IsHighlighted is turned into 1 or 0 for the numeric column. Capacity and ext_id are
            // left untouched by this statement.
            Db.Execute("update Message set title = @Title, content = @Content, status = @Status, event_type = @EventType, start_date = @StartDate, end_date = @EndDate, " +
                "parent_id = @ParentId, location = @Location, is_highlighted = case when @IsHighlighted then 1 else 0 end, highlighted_from = @HighlightedFrom, " +
                "highlighted_to = @HighlightedTo where message_id = @MessageId", message);
            // Only when the runtime object is an EntityEvent are capacity and ext_id written, in a
            // second statement; for a plain EntityMessage those columns keep their stored values.
            if (message is EntityEvent session)
                Db.Execute("update Message set capacity = @Capacity, ext_id = @ExtId where message_id = @MessageId", new { session.Capacity, session.ExtId, session.MessageId });
        }

        /// <summary>Deletes the message with everything that hangs on it.</summary>
        public static bool Delete(int messageId)
        {
            // Dependent rows go first so the final delete leaves no MessageExtProp, MessageList,
            // MessageOrganisation, MessageTag, MessageCategory or IdeaEvent row pointing at the
            // id; child messages are not deleted but detached, their parent_id set to null, so
            // they remain as messages without a parent.
            Db.Execute("delete from MessageExtProp where message_id = @messageId; delete from MessageList where message_id = @messageId; " +
                "delete from MessageOrganisation where message_id = @messageId; delete from MessageTag where message_id = @messageId; " +
                "delete from MessageCategory where message_id = @messageId; delete from IdeaEvent where event_id = @messageId; " +
                "update Message set parent_id = null where parent_id = @messageId", new { messageId });
            // The result reports only whether the Message row itself was deleted, e.g. an unknown
            // id gives false after the cleanup statements matched nothing.
            return Db.Execute("delete from Message where message_id = @messageId", new { messageId }) > 0;
        }

        /// <summary>
        /// A null from the store becomes "", so a missing property and an empty one read the same
        /// to callers.
        /// </summary>
        public static string GetExtProp(string key, int messageId) => ExtPropStore.Get(ExtPropStore.Message, key, messageId) ?? "";

        public static List<KeyValuePair<string, string>> GetExtProps(int messageId) => ExtPropStore.GetAll(ExtPropStore.Message, messageId);

        /// <summary>
        /// true when the store reports at least one affected row.
        /// </summary>
        public static bool SetExtProp(string key, string value, int messageId) => ExtPropStore.Set(ExtPropStore.Message, key, value, messageId) > 0;

        public static void DropExtProp(string key, int messageId) => ExtPropStore.Drop(ExtPropStore.Message, key, messageId);

        /// <summary>Sets the property, or drops it when the value is empty.</summary>
        public static void SetOrDropExtProp(string key, string value, int messageId)
        {
            // null and "" both remove the key instead of storing an empty value, which matches
            // GetExtProp reading a missing key as "".
            if (string.IsNullOrEmpty(value))
                DropExtProp(key, messageId);
            else
                SetExtProp(key, value, messageId);
        }

        /// <summary>
        /// on conflict do nothing turns a repeated add of the same list into a no-op instead of an
        /// error.
        /// </summary>
        public static void AddDestination(int listId, int messageId) =>
            Db.Execute("insert into MessageList (message_id, list_id) values (@messageId, @listId) on conflict do nothing", new { messageId, listId });

        public static void RemoveDestination(int listId, int messageId) =>
            Db.Execute("delete from MessageList where message_id = @messageId and list_id = @listId", new { messageId, listId });

        public static void AddOrganizations(List<int> organizationsId, int messageId)
        {
            // A null list is treated as empty; each id is inserted by its own statement, already
            // linked ids are skipped, and existing links absent from the list are kept
            // (DeleteOrganizations clears them all).
            foreach (var orgId in organizationsId ?? new List<int>())
                Db.Execute("insert into MessageOrganisation (message_id, org_id) values (@messageId, @orgId) on conflict do nothing", new { messageId, orgId });
        }

        public static void DeleteOrganizations(int messageId) => Db.Execute("delete from MessageOrganisation where message_id = @messageId", new { messageId });

        /// <summary>
        /// Tags (MessageTag) and categories (MessageCategory) are separate link tables over the
        /// same tag ids: ServicesPMember.GetAllMessagesFromTag reads tags, while GetMessageByTheme
        /// and ServicesPMember.GetMessagesFromCat read categories.
        /// </summary>
        public static void AddTag(int tagId, int messageId) =>
            Db.Execute("insert into MessageTag (message_id, tag_id) values (@messageId, @tagId) on conflict do nothing", new { messageId, tagId });

        public static void RemoveTag(int tagId, int messageId) =>
            Db.Execute("delete from MessageTag where message_id = @messageId and tag_id = @tagId", new { messageId, tagId });

        public static void AddCategory(int tagId, int messageId) =>
            Db.Execute("insert into MessageCategory (message_id, tag_id) values (@messageId, @tagId) on conflict do nothing", new { messageId, tagId });

        public static void RemoveCategory(int tagId, int messageId) =>
            Db.Execute("delete from MessageCategory where message_id = @messageId and tag_id = @tagId", new { messageId, tagId });

        /// <summary>Adds a comment of the project member on the message, as an answer to parentCommentId when not 0; returns its id.</summary>
        public static int AddComment(int messageId, int projectMemberId, string content, int parentCommentId) =>
            Db.Scalar<int>("insert into MessageComment (message_id, author_id, content, parent_id) values (@messageId, @projectMemberId, @content, nullif(@parentCommentId, 0)) " +
                "returning comment_id", new { messageId, projectMemberId, content, parentCommentId });

        /// <summary>
        /// The text ends with the from clause and a trailing space so callers append where or join
        /// directly; "_CreationDate" is quoted so Postgres keeps its case for the mapping.
        /// </summary>
        const string Registrations = "select r.registration_id as event_registration_id, r.message_id, r.pm_id as project_member_id, r.status, r.is_absent, r.attendance_comment, " +
            "r.cdate as \"_CreationDate\" from EventRegistration r ";

        public static IEnumerable<EntityEventRegistration> GetEventRegistration(int messageId) =>
            Db.Query<EntityEventRegistration>(Registrations + "where r.message_id = @messageId order by r.cdate", new { messageId });

        /// <summary>
        /// Replace puts the member name and email columns just before " from ", which occurs once
        /// in Registrations, then joins ProjectMember and Member to reach them; rows are sorted by
        /// last name, then first name.
        /// </summary>
        public static IEnumerable<EntityEventRegistration> GetEventRegistrationWithMemberDetails(int messageId) =>
            Db.Query<EntityEventRegistration>(Registrations.Replace(" from ", ", m.fname as first_name, m.lname as last_name, m.email from ") +
                "join ProjectMember pm on pm.pm_id = r.pm_id join Member m on m.member_id = pm.member_id where r.message_id = @messageId order by m.lname, m.fname",
                new { messageId });

        /// <summary>
        /// Places are reached through the MessagePlace link table and aliased id and name for
        /// EntityPlace, sorted by name.
        /// </summary>
        public static IEnumerable<EntityPlace> GetPlaces(int messageId) =>
            Db.Query<EntityPlace>("select p.place_id as id, p.name from MessagePlace x join Place p on p.place_id = x.place_id where x.message_id = @messageId order by p.name",
                new { messageId });
    }
}
