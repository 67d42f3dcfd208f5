/*
 * Handles a project member's response to an evaluation link, the top record that question, choice
 * and matrix responses hang under. Reads go by id, by link, by link and member, or across every
 * link of an idea or session. Create turns a failed insert into an exception.
 */
using Entities;
using mltctrl;
using Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Business
{
    public static class BusinessEvaluationProjectMemberResponse
    {
        public static EntityEvaluationProjectMemberResponse Get(int id)
        {
            return ServicesEvaluationProjectMemberResponse.Get(id);
        }

        public static List<EntityEvaluationProjectMemberResponse> GetByIdeaId(int ideaId)
        {
            // Lists each link of the idea, then runs one response query per link id and joins the
            // results in link order. An idea with no links gives an empty list.
            var list = ServicesEvaluationInResource.GetByIdeaId(ideaId).Select(er => er.Id);
            List<EntityEvaluationProjectMemberResponse> evaluationList = new List<EntityEvaluationProjectMemberResponse>();
            foreach(int erId in list)
            {
                evaluationList.AddRange(GetByEvaluationInResourceId(erId));
            }
            return evaluationList;
        }

        public static List<EntityEvaluationProjectMemberResponse> GetByEventId(int evenId)
        {
            // Gathers responses the same way as GetByIdeaId, but over the session's links, with
            // the event id used as the session id.
            var list = ServicesEvaluationInResource.GetByISessionId(evenId).Select(er => er.Id);
            List<EntityEvaluationProjectMemberResponse> evaluationList = new List<EntityEvaluationProjectMemberResponse>();
            foreach (int erId in list)
            {
                evaluationList.AddRange(GetByEvaluationInResourceId(erId));
            }
            return evaluationList;
        }

        public static List<EntityEvaluationProjectMemberResponse> GetByEvaluationInResourceId(int evaluationsInResourcesId)
        {            
            return ServicesEvaluationProjectMemberResponse.GetByEvaluationInResourceId(evaluationsInResourcesId);          
        }

        public static List<EntityEvaluationProjectMemberResponse> GetByEvaluationInResourceIdAndProjectMemberId(int evaluationsInResourcesId, int projectMemberId)
        {            
            return ServicesEvaluationProjectMemberResponse.GetByEvaluationInResourceIdAndProjectMemberId(evaluationsInResourcesId, projectMemberId);
        }

        /// <summary>
        /// DurationInSecond is stored as given, and nothing here checks it against ResponseDate.
        /// </summary>
        public static int Create(int EvaluationInResourceId, int ProjectMemberId, DateTime ResponseDate, int DurationInSecond)
        {
            int EvaluationProjectMemberResponseId = ServicesEvaluationProjectMemberResponse.Create(new EntityEvaluationProjectMemberResponse()
            {
                EvaluationInResourceId = EvaluationInResourceId,
                ProjectMemberId = ProjectMemberId,
                ResponseDate = ResponseDate,
                DurationInSecond = DurationInSecond,
            });
            // A non-positive id means the insert failed and is thrown rather than returned.
            if (EvaluationProjectMemberResponseId > 0)
                return EvaluationProjectMemberResponseId;
            else
                throw new Exception("Failed to Create ProjectMemberResponse");
        }

        /// <summary>
        /// The service does the deletion and any cascade to child responses, and its bool is passed
        /// on unchanged.
        /// </summary>
        public static bool DeleteCascade(int id)
        {
            return ServicesEvaluationProjectMemberResponse.DeleteCascade(id);
        }
    }
}
