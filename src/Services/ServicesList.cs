/*
 * Creates, reads, updates and deletes member lists and their memberships in the List, PMList and
 * ListManager tables. Boolean flags are stored as integers: reads turn them into booleans with (x
 * <> 0), and writes turn them back into 1 or 0. Membership changes return affected row counts.
 * Delete clears every table holding the list id before it removes the list itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Entities;

namespace Services
{
    /// <summary>
    /// Lists (groups and destinations) of project members: List and PMList.
    /// </summary>
    public static class ServicesList
    {
        /// <summary>
        /// Internal so other services can select lists with the same columns; the two flags come
        /// back as booleans.
        /// </summary>
        internal const string Columns = "l.list_id, l.project_id, l.author_id, l.title, l.description, l.ext_id, (l.is_dynamic <> 0) as is_dynamic, " +
            "(l.is_system <> 0) as is_system, l.sql_request";

        public static EntityList Get(int listId) =>
            Db.First<EntityList>("select " + Columns + " from List l where l.list_id = @listId", new { listId });

        /// <summary>
        /// When several lists of the project share the external id, the one with the lowest list id
        /// is returned.
        /// </summary>
        public static EntityList GetByExtId(int projectId, string extId) =>
            Db.First<EntityList>("select " + Columns + " from List l where l.project_id = @projectId and l.ext_id = @extId order by l.list_id", new { projectId, extId });

        public static EntityList Create(int projectId, int projectMemberId, string title, string description, bool isSystem, string extId, bool isDynamic)
        {
            // The booleans go in as 1 or 0 to match the (x <> 0) reads in Columns.
            var listId = Db.Scalar<int>("insert into List (project_id, author_id, title, description, is_system, ext_id, is_dynamic) values " +
                "(@projectId, @projectMemberId, @title, @description, @system, @extId, @dynamic) returning list_id",
                new { projectId, projectMemberId, title, description, system = isSystem ? 1 : 0, extId, dynamic = isDynamic ? 1 : 0 });
            // Rereading the row returns the list as the database stored it, including its new id.
            return Get(listId);
        }

        /// <summary>
        /// Author and project are not written, so a list keeps them once created; the case
        /// expressions turn the booleans back into 1 or 0.
        /// </summary>
        public static void Save(EntityList list) =>
            Db.Execute("update List set title = @Title, description = @Description, ext_id = @ExtId, is_dynamic = case when @IsDynamic then 1 else 0 end, " +
                "is_system = case when @IsSystem then 1 else 0 end, sql_request = @SqlRequest where list_id = @ListId", list);

        /// <summary>Deletes the list with its members and the links that point at it.</summary>
        public static bool Delete(int listId)
        {
            // PMList, IdeaList, MessageList and ListManager rows go first, in one batch, so no row
            // is left holding the id of a removed list.
            Db.Execute("delete from PMList where list_id = @listId; delete from IdeaList where list_id = @listId; delete from MessageList where list_id = @listId; " +
                "delete from ListManager where list_id = @listId", new { listId });
            // True only when a List row with that id existed.
            return Db.Execute("delete from List where list_id = @listId", new { listId }) > 0;
        }

        public static bool Clear(int listId)
        {
            // Only the memberships go; the list, its managers and its links to ideas and messages
            // stay.
            Db.Execute("delete from PMList where list_id = @listId", new { listId });
            return true;
        }

        /// <summary>
        /// Returns 1 when the member was added and 0 when a conflict made the insert be skipped.
        /// </summary>
        public static int AddPMember(int projectMemberId, int listId) =>
            Db.Execute("insert into PMList (list_id, pm_id) values (@listId, @projectMemberId) on conflict do nothing", new { listId, projectMemberId });

        public static int RemovePMember(int projectMemberId, int listId) =>
            Db.Execute("delete from PMList where list_id = @listId and pm_id = @projectMemberId", new { listId, projectMemberId });

        /// <summary>
        /// Counts the membership rows of the list, 0 when it has none.
        /// </summary>
        public static int GetMemberCount(int listId) => Db.Scalar<int>("select count(*) from PMList where list_id = @listId", new { listId });

        /// <summary>Members of the list, optionally only those whose name or email contains the input.</summary>
        public static IEnumerable<EntityPMember> GetMembers(int listId, string input = null) =>
            Db.Query<EntityPMember>("select " + ServicesMember.PMemberColumns + " from PMList x join ProjectMember pm on pm.pm_id = x.pm_id join Member m on m.member_id = pm.member_id " +
                "where x.list_id = @listId and (coalesce(@input, '') = '' or m.email ilike @like or m.fname ilike @like or m.lname ilike @like or " +
                "(coalesce(m.fname, '') || ' ' || coalesce(m.lname, '')) ilike @like) order by m.lname, m.fname",
                new { listId, input, like = "%" + input?.Trim() + "%" });

        /// <summary>Grants the project member the management of every list of the project.</summary>
        public static void BulkListForProjectMember(int projectId, int projectMemberId) =>
            Db.Execute("insert into ListManager (list_id, pm_id) select list_id, @projectMemberId from List where project_id = @projectId on conflict do nothing",
                new { projectId, projectMemberId });

        /// <summary>The last time a member joined the dynamic list.</summary>
        public static DateTime? GetDynamicalListLastUpdateDate(int projectId, int listId) =>
            Db.Scalar<DateTime?>("select max(x.cdate) from PMList x join List l on l.list_id = x.list_id where l.project_id = @projectId and l.list_id = @listId",
                new { projectId, listId });
    }
}
