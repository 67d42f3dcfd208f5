/*
 * Wraps comment storage calls for articles and writes a trace log entry after each successful
 * post, delete or pin change. Delete and PinUnpin first read the comment through
 * ServicesMComment.GetSimple, so the trace entry can carry its message title, author and content.
 */
using System;
using Entities;
using kernel.Enums;
using Services;
using mltctrl;
using System.Web.Mvc;
using Models.Areas.Presentation;
using kernel;

namespace Business
{
    public static class BusinessArticleComment
    {
        public static EntityMComment Get(Int32 commentId)
        {  
           return ServicesMComment.Get(commentId);
        }

        public static EntityMComment Post(int articleId, string comment, int projectId, TempDataDictionary tempData)
        {
            // The comment is added under the current project member. An id of zero or less means
            // nothing was stored, and the method then returns null.
            int commentId = ServicesMessage.AddComment(articleId, Services.Common.CurrentPMember.PMemberId, comment, 0);

            if (commentId > 0)
            {
                new TraceLogManager("commented", "article", articleId, additionnalInfo: new { Content = mltctrl.Utils.htm2txt(comment) });
                return ServicesMComment.GetSimple(commentId);
            }

            return null;
        }

        public static bool Delete(int commentId)
        {
            // The comment is read before deleting because the trace entry below needs the message
            // id, author and content of the row that is about to go.
            var comment = ServicesMComment.GetSimple(commentId);
            var result = ServicesMComment.Delete(commentId);
            if (result > 0)
            {
                var messageEntity = BusinessArticle.Get(comment.MessageId);
                new TraceLogManager("deleted", "comment", commentId,
                    additionnalInfo: new { MessageId = comment.MessageId, Title = messageEntity.Title, AuthorId = comment.AuthorId, Content = comment.Content });
            }
            return result == 1;
        }

        public static bool PinUnpin(Int32 commentId)
        {
            var comments = ServicesMComment.GetSimple(commentId);

            // comments.Pinned holds the old state, so the new state is its negation. A false
            // return covers both a failed update and a successful unpin.
            if (ServicesMComment.PinUnpin(!comments.Pinned, commentId))
            {
                var messageEntity = BusinessArticle.Get(comments.MessageId);
                new TraceLogManager((!comments.Pinned ? "pinned" : "unpinned"), "comment", commentId,
                    additionnalInfo: new { MessageId = comments.MessageId, Title = messageEntity.Title, AuthorId = comments.AuthorId, Content = comments.Content });

                return !comments.Pinned;
            }
            return false;
        }
    }
}
