/*
 * Reads comments from IdeaComment, either alone or with the documents linked to them through
 * DocumentLink, and deletes or pins them. MapDelegates turns the comment_id column of a DataSet's
 * first table into full comments by calling Get once for each row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Entities;

namespace Services
{
    /// <summary>
    /// Comments on resources (table IdeaComment).
    /// </summary>
    public static class ServicesComment
    {
        /// <summary>
        /// Internal so other services can reuse it; it ends with a space so callers append "where".
        /// cdate is exposed as creation_date.
        /// </summary>
        internal const string SimpleSelect = "select c.comment_id, c.idea_id, c.author_id, c.content, c.pinned, c.cdate as creation_date from IdeaComment c ";

        /// <summary>
        /// The comment row alone.
        /// </summary>
        public static EntityComment GetSimple(int commentId)
        {
            // The key is the comment id only, with no check on the resource or the author.
            return Db.First<EntityComment>(SimpleSelect + "where c.comment_id = @commentId", new { commentId });
        }

        /// <summary>
        /// The comment with its attached documents (DocumentLink, object type "comment").
        /// </summary>
        public static EntityComment Get(int commentId)
        {
            // When GetSimple gives null, that null is returned and no document query runs.
            var comment = GetSimple(commentId);
            if (comment != null)
            {
                // Only links with object_type 'comment' count, and the documents come in
                // document_id order.
                comment.Documents = Db.Query<EntityDocument>("select d.document_id, d.project_id, d.sender_id, d.original_file_name, d.storage_file_name, " +
                    "d.file_size, (d.is_private <> 0) as is_private, d.kind, d.cdate as creation_date from DocumentLink l join Document d on d.document_id = l.document_id " +
                    "where l.object_type = 'comment' and l.object_id = @commentId order by d.document_id", new { commentId });
            }
            return comment;
        }

        public static bool Delete(int commentId)
        {
            // Likes are deleted first because they refer to the comment; the result reflects only
            // the delete of the comment row.
            Db.Execute("delete from CommentLike where comment_id = @commentId", new { commentId });
            return Db.Execute("delete from IdeaComment where comment_id = @commentId", new { commentId }) > 0;
        }

        public static bool PinUnpin(bool pinned, int commentId)
        {
            // Returns false when no comment has this id.
            return Db.Execute("update IdeaComment set pinned = @pinned where comment_id = @commentId", new { pinned, commentId }) > 0;
        }

        /// <summary>
        /// The full comments of the comment_id column of a data set, in its order.
        /// </summary>
        public static List<EntityComment> MapDelegates(DataSet ds)
        {
            // A null DataSet or one without tables gives an empty list, never null.
            if (ds == null || ds.Tables.Count == 0)
            {
                return new List<EntityComment>();
            }
            // Only the first table is read, and each row costs two queries through Get. Rows whose
            // comment no longer exists are dropped, and a DBNull comment_id makes Convert.ToInt32
            // throw.
            return ds.Tables[0].AsEnumerable().Select(r => Get(Convert.ToInt32(r["comment_id"]))).Where(x => x != null).ToList();
        }
    }
}
