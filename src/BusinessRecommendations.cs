using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Entities;
using kernel.Enums;
using Services;

namespace Business
{
    public static class BusinessRecommendations
    {
        public static List<EntityRecommendation> GetForResourceToMe(int resourceId)
        {
            // "idea" is the object type used for recommendations throughout this class and must
            // match the object_type value in the queries.
            return
                ServicesRecommendationLib.Get(Services.Common.CurrentPMember.PMemberId, resourceId, "idea");
        }

        public static List<EntityRecommendation> GetForResourceByMe(int resourceId)
        {
            return
                ServicesRecommendationLib.RecommendationBy(Services.Common.CurrentPMember.PMemberId, resourceId, "idea");
        }

        /// <summary>
        /// Members without access to the idea, the sender, and ids whose member or idea cannot be
        /// loaded are skipped without error.
        /// </summary>
        public static void SendResourceRecommendation(List<int> projectMembersIds, string content, int resourceId)
        {
            foreach (var pMember in projectMembersIds)
            {
                //If the project member as right to access idea and not himself
                if (ServicesPMember.HasIdeaAccess(resourceId, pMember) && pMember!=BusinessCommon.CurrentPMember.PMemberId)
                {
                    //Get project member
                    var dest = BusinessProjectMember.Get(pMember);
                    var idea = BusinessResource.Get(resourceId);

                    if (dest!=null && idea!=null)
                    {
                        //Create the recommendation into db
                        ServicesRecommendation.Create(BusinessCommon.CurrentPMember.PMemberId, pMember, "idea"
                            , resourceId, content.Trim(), false, DateTime.Now);

                        //Send an email to the project member by email
                        BusinessEmail.SendRecommendationEmail(idea, dest, content.Trim());

                        //Trace
                        new TraceLogManager("recommended", "idea", resourceId
                            , new
                            {
                                DestPMemberId = pMember,
                                IdeaTitle = idea.Title,
                                Content = mltctrl.Utils.htm2txt(content.Trim())
                            });
                    }
                }
            }
        }

        public static List<EntityRecommendation> RecommendationReceivedBy(int projectMemberIdTo)
        {
            return ServicesRecommendationLib.RecommendationReceivedBy(projectMemberIdTo);
        }

        /// <summary>
        /// Gets the ids of the ideas recommended to a project member in the current project
        /// </summary>
        /// <param name="projectMemberId">the project member id</param>
        /// <returns>the ids of the recommended ideas, ordered by recommendation date</returns>
        public static IEnumerable<int> GetRecommendedTo(int projectMemberId)
        {
            // Results are limited to ideas in the current project and sorted by recommendation
            // date, oldest first. An idea recommended several times appears once per
            // recommendation.
            var ds = BusinessCommon.ExecuteDataSet(string.Format("select i.idea_id, PMemberIdFrom, r.Cdate from Recommendation r "
                + "inner join Idea i on r.object_id=i.idea_id "
                + "where PMemberIdTo={0} and object_type='idea' and i.project_id={1} order by r.Cdate", projectMemberId, BusinessCommon.CurrentProjectId));

            return ds.Tables[0].AsEnumerable().Select(x => x.Field<int>("idea_id"));
        }
    }
}
