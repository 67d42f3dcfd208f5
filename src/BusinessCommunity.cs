/*
 * Serves a project's community feed: it joins the current member to the community project, counts
 * and pages posts through the search service, creates posts and comments, notifies members and
 * totals likes. Most methods read static current-context values from Services.Common and
 * BusinessCommon, so InitCommunity, which sets the community project, has to run before CreatePost
 * and the other methods that read it. Post and comment text is stored with mention markup stripped
 * and reduced to plain text, and is turned back into HTML with MentionyGetHTML when posts and
 * comments are returned.
 */
using Entities;
using log4net;
using log4net.Repository.Hierarchy;
using mltctrl;
using Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Business
{
	/// <summary>
	/// Class about Community
	/// </summary>
	public static class BusinessCommunity
    {
		/// <summary>
		/// Inits the community.
		/// </summary>
		/// <param name="projectId">The project identifier.</param>
		public static void InitCommunity(int projectId)
        {
            // Sets the shared CurrentCommunityProject that CreatePost and the following membership
            // check read.
            Services.Common.CurrentCommunityProject = Services.ServicesProject.Get(projectId);
            var PMemberId = Services.ServicesMember.GetProjectMemberId(Services.Common.CurrentCommunityProject.ProjectId, Services.Common.CurrentMemberId);
            // An id below 1 means the current member is not in the project yet. The member is
            // added, and the cached project-member entry for this project and member pair is
            // removed so later lookups see the new membership.
            if (PMemberId < 1)
            {
                Services.ServicesProject.AddMember(Services.Common.CurrentMemberId, Services.Common.CurrentCommunityProject.ProjectId);
                CacheManager<int>.Remove(string.Format("CachedProjectMember_{0}_{1}", Services.Common.CurrentCommunityProject.ProjectId, Services.Common.CurrentMemberId));
            }
        }

		/// <summary>
		/// Gets the project member post count.
		/// </summary>
		/// <param name="projectMemberId">The project member identifier.</param>
		/// <returns>System.Int32.</returns>
		public static int GetProjectMemberPostCount(int projectMemberId)
        {
            // The member's post count is the number of ideas returned for that project member.
            return ServicesPMember.GetIdeas(projectMemberId).Count();
        }

		/// <summary>
		/// Gets the post count.
		/// </summary>
		/// <returns>System.Int32.</returns>
		public static int GetPostCount()
        {
            // All filters are empty except member, project and the "mostrecent" sort, so the count
            // covers every post the search returns for the community project.
            EntityResourceSearch resourceSearch = new EntityResourceSearch
            {
                MemberId = BusinessCommon.CurrentMemberId,
                ProjectId = BusinessCommon.CurrentCommunityProject.ProjectId,
                SortOrder = "",
                Keywords = "",
                Category = "",
                SystemTag = "",
                TagList = "",
                AuthorId = 0,
                Status = "",
                Bookmarked = false,
                Highlighted = false,
                ExtendedProperties = false,
                ExtendedPropertyKey = "",
                ExtendedPropertyValue = "",
                Language = "",
                Sort = "mostrecent"
            };

            // Count() enumerates the whole search result just to get its size.
            return BusinessSearch.Search(resourceSearch).Count();
        }

		/// <summary>
		/// Gets the posts from search.
		/// </summary>
		/// <param name="postLoaded">The post loaded.</param>
		/// <param name="searchKeywords">The search keywords.</param>
		/// <param name="projectMemberId">The project member identifier.</param>
		/// <returns>List&lt;System.String&gt;.</returns>
		public static List<string> GetPostsFromSearch(List<string> postLoaded = null, string searchKeywords = null, int projectMemberId = 0)
        {
            // Uses the same filters as GetPostCount, plus keywords and an author filter; AuthorId
            // stays 0 when no project member is given.
            EntityResourceSearch resourceSearch = new EntityResourceSearch
            {
                MemberId = BusinessCommon.CurrentMemberId,
                ProjectId = BusinessCommon.CurrentCommunityProject.ProjectId,
                SortOrder = "",
                Keywords = searchKeywords,
                Category = "",
                SystemTag = "",
                TagList = "",
                AuthorId = projectMemberId,
                Status = "",
                Bookmarked = false,
                Highlighted = false,
                ExtendedProperties = false,
                ExtendedPropertyKey = "",
                ExtendedPropertyValue = "",
                Language = "",
                Sort = "mostrecent"
            };

            // The search yields post ids as strings, in "mostrecent" order.
            return BusinessSearch.Search(resourceSearch).ToList();
        }

		/// <summary>
		/// Gets the posts.
		/// </summary>
		/// <param name="postLoaded">The post loaded.</param>
		/// <param name="searchKeywords">The search keywords.</param>
		/// <param name="projectMemberId">The project member identifier.</param>
		/// <returns>List&lt;EntityIdea&gt;.</returns>
		public static List<EntityIdea> GetPosts(List<string> postLoaded = null, string searchKeywords = null, int projectMemberId = 0)
        {
            List<string> results = GetPostsFromSearch(postLoaded, searchKeywords, projectMemberId);

            if (postLoaded != null)
            {
                // Ids the client already holds are removed, so paging works by sending loaded ids
                // instead of an offset: with results 9,8,7 and postLoaded 9, the page starts at 8.
                postLoaded.ForEach(x => results.Remove(x));
            }

            var ideas = new List<EntityIdea>();
            // At most ten ids are taken per call, and non-numeric ids are skipped, so a page may
            // hold fewer than ten posts.
            foreach (string id in results.Take(10))
            {
                int intId;
                if (int.TryParse(id, out intId))
                {
                    var idea = ServicesIdea.Get(intId, false);

                    // Post and comment content is converted back to mention HTML before the post
                    // is returned.
                    idea.Content = Utils.MentionyGetHTML(idea.Content);
                    foreach (var comment in idea.Comments)
                    {
                        comment.Content = Utils.MentionyGetHTML(comment.Content);
                    }

                    ideas.Add(idea);
                }
            }
            return ideas;
        }

		/// <summary>
		/// Gets the post.
		/// </summary>
		/// <param name="postId">The post identifier.</param>
		/// <returns>EntityIdea.</returns>
		public static EntityIdea GetPost(int postId)
        {
            var idea = ServicesIdea.Get(postId, false);
            idea.Content = Utils.MentionyGetHTML(idea.Content);
            return idea;
        }

		/// <summary>
		/// Creates the post.
		/// </summary>
		/// <param name="post">The post.</param>
		/// <returns>EntityIdea.</returns>
		public static EntityIdea CreatePost(EntityIdea post)
        {
            // Blank or whitespace content creates nothing and returns null.
            if (!string.IsNullOrWhiteSpace(post.Content))
            {
                // Mention HTML is removed and the rest reduced to text before storage; GetPost and
                // GetPosts convert it back.
                post.Content = Utils.htm2txt(Utils.MentionyRemoveHTML(post.Content));
                // Posts get the fixed title "POST NO TITLE" and are authored by the current
                // community project member.
                var idea = ServicesIdea.Create(Services.Common.CurrentCommunityProject.ProjectId, Services.Common.CurrentCommunityPMember.PMemberId, "POST NO TITLE", post.Content.Trim());
                // The post is marked published and saved, then reloaded with GetSimple so the
                // caller receives the stored record.
                idea.Published = true;
                ServicesIdea.Save(idea, true);
                idea = ServicesIdea.GetSimple(idea.IdeaId);

                // The trace entry is logged against the community project and carries the new
                // post's id.
                new TraceLogManager(TraceLogActionType.posted, TraceLogObjectType.project, Services.Common.CurrentCommunityProject.ProjectId, new { idea.IdeaId });

                return idea;
            }

            return null;
        }

		/// <summary>
		/// Notifies the members.
		/// </summary>
		/// <param name="postId">The post identifier.</param>
		/// <param name="membersId">The members identifier.</param>
		public static void NotifyMembers(int postId, string membersId)
        {
            if (!string.IsNullOrWhiteSpace(membersId))
            {
                // membersId is a comma list of member ids. Blank entries are skipped, and each
                // remaining id is mapped to a project member of Services.Common.CurrentProjectId
                // and notified with type "community".
                membersId.Split(',').Where(x => !string.IsNullOrWhiteSpace(x)).ToList().ForEach(x =>
                    Services.ServicesProject.Notify(Services.ServicesMember.GetProjectMemberId(Services.Common.CurrentProjectId, Convert.ToInt32(x)), postId, "community")
                );
            }
        }

		/// <summary>
		/// Gets the comment count.
		/// </summary>
		/// <param name="projectMemberId">The project member identifier.</param>
		/// <returns>System.Int32.</returns>
		public static int GetCommentCount(int projectMemberId)
        {
            return ServicesPMember.GetNbComments(projectMemberId);
        }

		/// <summary>
		/// Creates the comment.
		/// </summary>
		/// <param name="postId">The post identifier.</param>
		/// <param name="commentValue">The comment value.</param>
		/// <returns>EntityComment.</returns>
		public static EntityComment CreateComment(int postId, string commentValue)
        {
            EntityComment comment = null;

            // A comment needs a positive post id and non-blank text; otherwise null is returned.
            if (postId > 0 && !string.IsNullOrWhiteSpace(commentValue))
            {
                commentValue = Utils.htm2txt(Utils.MentionyRemoveHTML(commentValue));

                int commentId = ServicesIdea.AddComment(postId, Services.Common.CurrentCommunityPMember.PMemberId, commentValue);
                // The post's Lucene entry is refreshed so the new comment is reflected in search.
                ServicesIdea.UpdateLucene(postId);

                // The stored comment is reloaded and its content converted to mention HTML for
                // display.
                comment = ServicesComment.GetSimple(commentId);
                comment.Content = Utils.MentionyGetHTML(comment.Content);
            }

            return comment;
        }


		/// <summary>
		/// Gets the comment.
		/// </summary>
		/// <param name="commentId">The comment identifier.</param>
		/// <returns>EntityComment.</returns>
		public static EntityComment GetComment(int commentId)
        {
            EntityComment comment = ServicesComment.Get(commentId);
            // Stored text is converted back to mention HTML before returning.
            comment.Content = Utils.MentionyGetHTML(comment.Content);

            return comment;
        }

		/// <summary>
		/// Gets the likes count.
		/// </summary>
		/// <param name="projectMemberId">The project member identifier.</param>
		/// <returns>System.Int32.</returns>
		public static int GetLikesCount(int projectMemberId)
        {
            var nbIdeaLikes = ServicesPMember.GetPMemberNbIdeaLikes(projectMemberId);
            var nbLikesOnCommentFromPosts = ServicesPMember.GetNbLikesOnCommentFromPosts(projectMemberId);

            // The total is likes on the member's ideas plus likes on comments from posts; for
            // example, 4 idea likes and 3 comment likes give 7.
            return nbIdeaLikes + nbLikesOnCommentFromPosts;
        }

		/// <summary>
		/// Likes the post.
		/// </summary>
		/// <param name="postId">The post identifier.</param>
		/// <returns><c>true</c> if succeeds, <c>false</c> otherwise.</returns>
		public static bool LikePost(int postId)
        {
            // The like is recorded for the current community project member.
            return BusinessResource.LikePost(postId, Services.Common.CurrentCommunityPMember);
        }
    }
}
