/*
 * Handles comments on resources: deleting, reading, posting and toggling the pinned flag. Each
 * successful change writes a trace log entry with the resource and comment details, and posting
 * can also start a delayed notification email.
 */
using Entities;
using kernel;
using mltctrl;
using Services;
using System.Threading.Tasks;
using System.Web.Mvc;

namespace Business
{
    public static class BusinessResourceComment
    {

        /// <summary>
        /// The comment is read before deletion so its resource, author and text are still available
        /// for the trace log, which is written only when Delete reports success.
        /// </summary>
        public static bool Delete(int commentId)
        {
            EntityComment comment = ServicesComment.GetSimple(commentId);
            bool result = ServicesComment.Delete(commentId);
            if (result)
            {
                EntityIdea resource = BusinessResource.Get(comment.IdeaId);
                new TraceLogManager(TraceLogKind.deleted, TraceLogComponent.comment, commentId, new { ResourceId = comment.IdeaId, ResourceTitle = resource.Title, AuthorId = comment.AuthorId, Comment = comment.Content});
            }

            return result;

        }

        public static EntityComment Get(int id)
        {
            return ServicesComment.Get(id);
        }

        /// <summary>
        /// Returns the stored comment when AddComment gives a positive id, otherwise null with no
        /// email or trace.
        /// </summary>
        public static EntityComment Post(int resourceId, string comment, int projectId, TempDataDictionary tempData)
        {
            //Set Comment
            int commentId = ServicesIdea.AddComment(resourceId, Common.CurrentPMember.PMemberId, comment);

            if (commentId > 0)
            {
                if (!Common.IsShare && FeaturesManager.Emails.Resource.IsSendEmailCommentEnabled)
                {
                    // Send mail to administrator
                    EntityProject project = BusinessCommon.CurrentProject;
                    // The project and member are held in locals so the delayed continuation uses
                    // the values read during this call.
                    EntityPMember projectMember = BusinessCommon.CurrentPMember;
                    // The email is sent in a continuation about five seconds later; Post does not
                    // wait for it.
                    Task.Delay(5000).ContinueWith(t => BusinessEmail.SendEmailComment(commentId, resourceId, project, projectMember));
                }

                // The trace keeps a plain-text form of the comment's HTML.
                new TraceLogManager(TraceLogKind.commented, TraceLogComponent.idea, resourceId, new { Comment = mltctrl.Utils.htm2txt(comment) });

                return ServicesComment.GetSimple(commentId);
            }
            else
            {
                return null;
            }

        }

        /// <summary>
        /// Returns the new pinned state on success and false otherwise, so a successful unpin and a
        /// failed toggle both return false.
        /// </summary>
        public static bool PinUnpin(int commentId)
        {
            EntityComment comment = ServicesComment.GetSimple(commentId);
            // The pinned flag read before the toggle is negated to get the new state; the trace
            // kind below uses the new state.
            if (ServicesComment.PinUnpin(!comment.Pinned, commentId))
            {
                EntityIdea resource = BusinessResource.Get(comment.IdeaId);
                new TraceLogManager(!comment.Pinned ? TraceLogKind.pinned : TraceLogKind.unpinned, TraceLogComponent.comment, commentId, new { ResourceId = comment.IdeaId, ResourceTitle = resource.Title, AuthorId = comment.AuthorId, Comment =comment.Content});              
                return !comment.Pinned;
            }
            else
            {
                return false;
            }
        }

    }
}
