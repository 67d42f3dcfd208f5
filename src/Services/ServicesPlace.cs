/*
 * Reads and writes project places in Place and their links to sessions in MessagePlace, keyed by
 * message_id. Every read shares the Select column list, which renames place_id to id. Create can
 * link the new place to a session and then re-reads it. Delete clears the place's session links
 * before removing the place row.
 */
using System.Collections.Generic;
using Entities;
using kernel.Enums;

namespace Services
{
    /// <summary>
    /// Places (rooms, addresses) of a project and the places attached to sessions (table MessagePlace).
    /// </summary>
    public static class ServicesPlace
    {
        const string Select = "select p.place_id as id, p.project_id, p.name, p.address, p.capacity, p.type, p.ext_id from Place p";

        public static EntityPlace Get(int id) => Db.First<EntityPlace>(Select + " where p.place_id = @id", new { id });

        public static List<EntityPlace> GetAll(int projectId) =>
            Db.Query<EntityPlace>(Select + " where p.project_id = @projectId order by p.name", new { projectId });

        /// <summary>
        /// The ext_id is matched only within the given project.
        /// </summary>
        public static EntityPlace GetByExtId(string extId, int projectId) =>
            Db.First<EntityPlace>(Select + " where p.project_id = @projectId and p.ext_id = @extId", new { extId, projectId });

        public static EntityPlace Create(string name, string address, int capacity, int type, int sessionId, int projectId)
        {
            // The new place_id comes back from the insert's returning clause; ext_id is not set
            // here.
            var id = Db.Scalar<int>("insert into Place (project_id, name, address, capacity, type) values (@projectId, @name, @address, @capacity, @type) returning place_id",
                new { projectId, name, address, capacity, type });
            // A sessionId of 0 or below creates the place without any session link.
            if (sessionId > 0)
                PlaceAddTo(sessionId, id);
            // Re-reading through Get returns the row as stored, in the same shape as the other
            // reads.
            return Get(id);
        }

        /// <summary>
        /// project_id is not updated, so a place stays in its project; the Type enum is sent as its
        /// int value.
        /// </summary>
        public static int Update(EntityPlace place) =>
            Db.Execute("update Place set name = @Name, address = @Address, capacity = @Capacity, type = @type, ext_id = @ExtId where place_id = @Id",
                new { place.Name, place.Address, place.Capacity, type = (int)place.Type, place.ExtId, place.Id });

        public static int Delete(int id)
        {
            // Session links are removed first so no MessagePlace row is left pointing at the
            // removed place. The value returned comes from the Place delete only.
            Db.Execute("delete from MessagePlace where place_id = @id", new { id });
            return Db.Execute("delete from Place where place_id = @id", new { id });
        }

        /// <summary>
        /// Linking a session to a place it already has is ignored through on conflict do nothing.
        /// </summary>
        public static void PlaceAddTo(int sessionId, int placeId) =>
            Db.Execute("insert into MessagePlace (message_id, place_id) values (@sessionId, @placeId) on conflict do nothing", new { sessionId, placeId });

        public static void PlaceDeleteFrom(int sessionId) =>
            Db.Execute("delete from MessagePlace where message_id = @sessionId", new { sessionId });

        /// <summary>Places of the session (all places of the type when no session is given).</summary>
        public static List<EntityPlace> GetPlaceByType(int? sessionId, PlaceType placeType = PlaceType.SessionLocation) =>
            Db.Query<EntityPlace>(Select + " where p.type = @type and (@sessionId::int is null or exists " +
                "(select 1 from MessagePlace ep where ep.place_id = p.place_id and ep.message_id = @sessionId)) order by p.name",
                new { sessionId, type = (int)placeType });
    }
}
