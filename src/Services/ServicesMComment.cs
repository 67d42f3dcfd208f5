using Entities;

namespace Services
{
    /// <summary>
    /// Comments on messages (articles) (MessageComment).
    /// </summary>
    public static class ServicesMComment
    {
        const string Select = "select c.comment_id, c.message_id, c.author_id, c.content, c.parent_id, c.pinned, c.cdate as creation_date from MessageComment c ";

        /// <summary>The comment with its author's name.</summary>
        public static EntityMComment Get(int commentId) =>
            Db.First<EntityMComment>(Select.Replace(" from ", ", m.fname as author_first_name, m.lname as author_last_name from ") +
                "left join ProjectMember pm on pm.pm_id = c.author_id left join Member m on m.member_id = pm.member_id where c.comment_id = @commentId", new { commentId });

        public static EntityMComment GetSimple(int commentId) => Db.First<EntityMComment>(Select + "where c.comment_id = @commentId", new { commentId });

        /// <summary>Deletes the comment and its answers; returns the number of comments deleted at the top level (1 or 0).</summary>
        public static int Delete(int commentId)
        {
            Db.Execute("delete from MessageComment where parent_id = @commentId", new { commentId });
            return Db.Execute("delete from MessageComment where comment_id = @commentId", new { commentId });
        }

        public static bool PinUnpin(bool pinned, int commentId) =>
            Db.Execute("update MessageComment set pinned = @pinned where comment_id = @commentId", new { pinned, commentId }) > 0;
    }
}
