/*
 * Manages the links that attach evaluations either to an idea (resource) or to a session (event),
 * and decides which project members a link reaches. A link with IdeaId set belongs to an idea;
 * otherwise its MessageId names a session, and both GetSubscriptions and MemberHasAccess branch on
 * that. Save parses string ids from the caller and loads the existing links of the idea or
 * session. It then creates or repoints at most one immediate link (no DelayDay) and one delayed
 * link (with DelayDay) per call.
 */
using static Business.BusinessEnums;
using Entities;
using Services;
using Socle.Contract.ResourceTrainingBlock;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Business
{
    public static class BusinessEvaluationInResource
    {
        public static EntityEvaluationInResource Get(int Id)
        {
            return ServicesEvaluationInResource.Get(Id);
        }

        public static List<EntityEvaluationInResource> GetByIdeaId(int ideaId)
        {            
            return ServicesEvaluationInResource.GetByIdeaId(ideaId);
        }

        /// <summary>
        /// For an idea, returns the assigned members whose status is set and is not the Incomplete
        /// description. For a session, returns the members whose registration status is ACCEPTED.
        /// </summary>
        public static List<int> GetSubscriptions(EntityEvaluationInResource evaluationInResource)
        {
            List<int> projectMembersIds;
            if (evaluationInResource.IdeaId.HasValue)
            {
                projectMembersIds = BusinessAssignedResource.AssignedProjectMembers(evaluationInResource.IdeaId.Value, false)
                    .Where(m => m.Status != mltctrl.Utils.GetDescription(ResourceTrainingStatus.Incomplete) && m.Status != null).Select(pm => pm.ProjectMemberId.Value).ToList();
            }
            else
            {
                // A link without an IdeaId is expected to carry a MessageId, because calling Value
                // on an empty nullable throws InvalidOperationException.
                projectMembersIds = BusinessEvent.GetEventRegistration(evaluationInResource.MessageId.Value).Where(s => s.Status == "ACCEPTED").Select(pm => pm.ProjectMemberId).ToList();
            }
            return projectMembersIds;
        }

        /// <summary>
        /// Idea links require an assignment whose status is set and not Incomplete, the same filter
        /// that GetSubscriptions uses. Session links require an ACCEPTED registration to a session
        /// that has already ended and is not of type CANCELREQ.
        /// </summary>
        public static bool MemberHasAccess(int evaluationInResourceId, int projectMemberId)
        {
            var evaluationInResource = Get(evaluationInResourceId);
            //Idea
            if (evaluationInResource.IdeaId != null)
            {
                EntityIdeaAsgn ideaAssignment = BusinessAssignedResource.Get(projectMemberId, evaluationInResource.IdeaId.Value);
                return (ideaAssignment != null && ideaAssignment.Status != mltctrl.Utils.GetDescription(ResourceTrainingStatus.Incomplete) && ideaAssignment.Status != null);
            }
            else
            //session
            {
                EntityEvent session = BusinessEvent.Get(evaluationInResource.MessageId.Value);
                EntityEventRegistration eventRegistration = BusinessEvent.GetEventRegistrationByEvent(projectMemberId, evaluationInResource.MessageId.Value);
                // EndDate < DateTime.Now opens access only once the session is over, compared
                // against local time.
                return (session != null && eventRegistration != null && session.EndDate < DateTime.Now && session.EventType != "CANCELREQ" && eventRegistration.Status == "ACCEPTED");
            }
        }

        public static List<EntityEvaluationInResource> GetByISessionId(int sessionId)
        {
            return ServicesEvaluationInResource.GetByISessionId(sessionId);
        }

        public static List<EntityEvaluationInResource> GetAll()
        {
            return ServicesEvaluationInResource.GetAll();
        }

        /// <summary>
        /// Ids arrive as strings; null or non-integer text becomes null, and zero counts as absent.
        /// Returns true only if every attempted Create or Update gives a result above zero. A
        /// skipped part counts as success, so a call with no usable evaluation ids returns true
        /// without writing anything.
        /// </summary>
        public static bool Save(string immediateEvaluationId, string delayedEvaluationId, string ideaId=null, string delayDay=null, string messageId=null, string projectMemberId=null)
        {
            int tmp;
            int? _immediateEvaluationId = int.TryParse(immediateEvaluationId, out tmp) ? (int?)tmp : null;
            int? _delayedEvaluationId = int.TryParse(delayedEvaluationId, out tmp) ? (int?)tmp : null;
            int? _ideaId = int.TryParse(ideaId, out tmp) ? (int?)tmp : null;
            int? _messageId = int.TryParse(messageId, out tmp) ? (int?)tmp : null;
            int? _delayDay = int.TryParse(delayDay, out tmp) ? (int?)tmp : null;
            int? _projectMemberId = int.TryParse(projectMemberId, out tmp) ? (int?)tmp : null;
            
            bool functionSuccess1 = true;
            bool functionSuccess2 = true;
            // The idea id takes precedence: when both ids are given, only the idea's links are
            // loaded, though new links still store both ids.
            bool isIdea = _ideaId.HasValue && _ideaId.Value != 0;
            bool isSession = _messageId.HasValue && _messageId.Value != 0;
            bool IsEvaluationTypeModality = false;
            EntityIdea idea = null;
            List<EntityEvaluationInResource> evals = null;
            //preload
            if (isIdea)
            {
                idea = BusinessResource.Get(_ideaId.Value, false);
                evals = GetByIdeaId(_ideaId.Value);
                // Under the evaluation modality, several immediate or delayed links can coexist,
                // one per evaluation id. Otherwise Save reuses the existing link of each kind
                // instead of adding another.
                IsEvaluationTypeModality = idea != null ? idea.Modality.Type == kernel.Enums.SystemTagType.Evaluation : false;
            }
            else if (isSession)
            {
                evals = GetByISessionId(_messageId.Value);
            }
            //immediateEvaluationId
            if (_immediateEvaluationId != null && _immediateEvaluationId.Value != 0)
            {
                // A new link is created when none is immediate, or, under the evaluation modality,
                // when none uses this evaluation id. Otherwise the immediate link with this id
                // (under the modality) or the first immediate link is repointed.
                if (!evals.Any(e => e.DelayDay == null) || (IsEvaluationTypeModality && !evals.Any(e => e.DelayDay == null && e.EvaluationId == _immediateEvaluationId.Value)))
                {
                    // A result above zero is treated as success.
                    functionSuccess1 = ServicesEvaluationInResource.Create(new EntityEvaluationInResource()
                    {
                        EvaluationId = _immediateEvaluationId.Value,
                        IdeaId = _ideaId,
                        MessageId = _messageId,
                        ProjectMemberId = _projectMemberId,
                        DelayDay = null
                    }) > 0;
                }
                else
                {
                    // Example: there is an immediate link with EvaluationId 5. Without the
                    // modality, id 7 repoints that first immediate link from 5 to 7. Under the
                    // modality, id 5 finds and rewrites that same link, while id 7 would have
                    // taken the Create branch above.
                    var immediateEvaluation = evals.First(e => e.DelayDay == null && (!IsEvaluationTypeModality || e.EvaluationId == _immediateEvaluationId.Value));
                    immediateEvaluation.EvaluationId = _immediateEvaluationId.Value;
                    functionSuccess1 = ServicesEvaluationInResource.Update(immediateEvaluation) > 0;
                }
                
            }            
            //delayedEvaluationId
            if (_delayedEvaluationId != null && _delayedEvaluationId.Value != 0 && _delayDay != null && _delayDay.Value != 0)
            {
                // This makes the same choice as the immediate part, but over links that have a
                // DelayDay. The delayed part runs only when both the evaluation id and the delay
                // are nonzero, so a delay of "0" or unparsable text skips it.
                if (!evals.Any(e => e.DelayDay != null) || (IsEvaluationTypeModality && !evals.Any(e => e.DelayDay != null && e.EvaluationId == _delayedEvaluationId.Value)))
                {
                    functionSuccess2 = ServicesEvaluationInResource.Create(new EntityEvaluationInResource()
                    {
                        EvaluationId = _delayedEvaluationId.Value,
                        IdeaId = _ideaId,
                        MessageId = _messageId,
                        ProjectMemberId = _projectMemberId,
                        DelayDay = _delayDay
                    }) > 0;
                }
                else
                {
                    var delayedEvaluation = evals.First(e => e.DelayDay != null && (!IsEvaluationTypeModality || e.EvaluationId == _delayedEvaluationId.Value));
                    delayedEvaluation.EvaluationId = _delayedEvaluationId.Value;
                    // The delay is overwritten along with the evaluation id. Outside the modality,
                    // re-saving with a new delay moves the existing delayed link rather than
                    // adding a second one.
                    delayedEvaluation.DelayDay = _delayDay;
                    functionSuccess2 = ServicesEvaluationInResource.Update(delayedEvaluation) > 0;
                }
                
            }
            
            return functionSuccess1 && functionSuccess2;
        }
    }
}
