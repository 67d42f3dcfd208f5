/*
 * Reads, creates, updates and removes the records that link a project member to a resource, each
 * carrying a status, a score, an elapsed time and an assigner. Every list query goes through
 * GetAssignedResourceTraining or GetNotAssignedResourceTraining. Both ask the
 * ResourceTrainingService for records and then narrow them with GetAccessibleResources, whose rule
 * depends on which project feature is enabled. The public wrappers choose a status list, turn each
 * record into an EntityIdea, keep the current project's ideas and drop duplicates. Writes go
 * through Create, which finds or inserts the row and works out who assigned it, and then Update,
 * which applies status, score and elapsed time. Many methods read the current member and project
 * from BusinessCommon, and several report their outcome through InvokeClientPostProcess.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Reflection;
using System.Data;
using System.Resources;

using Socle.DistributedService;

using Entities;

using Services;
using kernel;
using kernel.Enums;



namespace Business
{
    /// <summary>
    /// Holds no state of its own. Methods that take no member id act on
    /// BusinessCommon.CurrentPMember, so they need a context where a current member is set.
    /// </summary>
    public static class BusinessAssignedResource
    {
        /// <summary>
        /// Returns the member's records that the service reports as not assigned, kept only when
        /// their ResourceId is in the accessible set. The result is a deferred query, so the filter
        /// runs when the caller enumerates it.
        /// </summary>
        public static IEnumerable<Socle.Contract.ResourceTrainingBlock.ShortResourceTrainingDTO> GetNotAssignedResourceTraining(Socle.DistributedService.ResourceTrainingService service, int projectMemberId, IEnumerable<int> accessibleResourceIds = null, bool allowInvisibleResource = false, int? projectId = null)
        {
            var query = service.SearchNotAssignedResourceTrainingByProjectMemberId(projectMemberId);

            // The unfiltered query is passed in on purpose. Under the CanAccessIfRegistered
            // features the accessible set is built from these same records, and any list the
            // caller passed is ignored. Otherwise the caller's list, or every resource of the
            // member when it is null, is used after the hidden-follow-up and document-database ids
            // are removed.
            accessibleResourceIds = GetAccessibleResources(query, accessibleResourceIds, projectMemberId, allowInvisibleResource, projectId);

            // Records without a ResourceId are dropped here, so every caller can read
            // ResourceId.Value without a check.
            query = query.Where(x => x.ResourceId.HasValue && accessibleResourceIds.Contains(x.ResourceId.Value));

            return query;
        }

        /// <summary>
        /// Searches the member's non-excluded records whose status is in MatchStatus, sorted by
        /// orderbyField and orderByAscending when given. It then applies the same access filter as
        /// the not-assigned query and finally an optional row limit.
        /// </summary>
        public static IEnumerable<Socle.Contract.ResourceTrainingBlock.ShortResourceTrainingDTO> GetAssignedResourceTraining(Socle.DistributedService.ResourceTrainingService service, int projectMemberId, List<string> MatchStatus, IEnumerable<int> accessibleResourceIds = null, bool allowInvisibleResource = false, int? rowLimit = null, string orderbyField = null, bool? orderByAscending = null, int? projectId = null)
        {
            var query = service.SearchResourceTraining(new Socle.Contract.ResourceTrainingBlock.ResourceTrainingSearchDTO()
            {
                ProjectMemberId = projectMemberId,
                IsExcluded = false,
                MatchStatus = MatchStatus,
                Ascending = orderByAscending,
                SortingPropertyName = orderbyField
            });

            accessibleResourceIds = GetAccessibleResources(query, accessibleResourceIds, projectMemberId, allowInvisibleResource, projectId);

            query = query.Where(x => x.ResourceId.HasValue && accessibleResourceIds.Contains(x.ResourceId.Value));

            // A null, zero or negative rowLimit means no limit. Take runs after the access filter,
            // so with rowLimit 10 the result holds the first ten accessible records, not ten raw
            // ones.
            if (rowLimit.HasValue && rowLimit.Value > 0)
            {
                query = query.Take(rowLimit.Value);
            }

            return query;
        }

        /// <summary>
        /// Returns only the resource ids of the member's assigned records, passing no status list
        /// and the default access rule.
        /// </summary>
        public static IEnumerable<int> GetAssignedResourceTrainingIds(int projectMemberId, IEnumerable<int> accessibleResourceIds = null)
        {
            using (var service = new Socle.DistributedService.ResourceTrainingService())
            {
                // ResourceId.Value cannot fail here, because GetAssignedResourceTraining already
                // removed the records without a ResourceId.
                return GetAssignedResourceTraining(service, projectMemberId, null, accessibleResourceIds).Select(x => x.ResourceId.Value);
            }
        }

        /// <summary>
        /// Builds one id list from two sources and does not deduplicate it. An id found in both
        /// sources appears twice.
        /// </summary>
        public static IEnumerable<int> GetAssignedAndNotResourceTrainingIds(int projectMemberId, IEnumerable<int> accessibleResourceIds = null)
        {
            using (var service = new Socle.DistributedService.ResourceTrainingService())
            {
                // These ids come straight from the ideaasgn table for the member, with no status
                // filter and no access filter. Only the not-assigned part added next is
                // access-filtered.
                List<int> result = BusinessCommon.ExecuteDataSet(string.Format("select idea_id from ideaasgn where pm_id = {0}", projectMemberId)).Tables[0].AsEnumerable().Select(x => x.Field<int>("idea_id")).ToList();
                result.AddRange(GetNotAssignedResourceTraining(service, projectMemberId, accessibleResourceIds).Select(x => x.ResourceId.Value).ToList());
                return result;
            }
        }

        //ASSIGNED IN CURRENT PROCESS
        public static IEnumerable<EntityIdea> GetAssignedResourceTrainingCurrent(int projectMemberId, IEnumerable<int> assignedResourceIds = null, int row = 10)
        {
            // Takes up to row in-progress records, orders them newest StatusDate first and loads
            // each idea. It keeps only ideas of the current project. Because the limit is applied
            // before the project filter, row 10 with three ideas from another project gives back
            // seven.
            using (var service = new Socle.DistributedService.ResourceTrainingService())
            {
                // "I" is also the status Update gives to a record that reports time spent before
                // it has any status, so those records count as in progress.
                var matchStatus = new List<string>() { "I" };
                return new List<EntityIdea> (GetAssignedResourceTraining(service, projectMemberId, matchStatus, assignedResourceIds, rowLimit: row)
                    .OrderByDescending(x => x.StatusDate)
                    .Select(dto => Services.ServicesIdea.Get(dto.ResourceId.Value))
                    .Where(x => x.ProjectId == BusinessCommon.CurrentProjectId)
                    .Distinct(new EntityIdeaComparer()))
                    .Distinct(new EntityIdeaComparer());
            }
        }

        /// <summary>
        /// Same in-progress query as GetAssignedResourceTrainingCurrent, but returns the raw
        /// records. The result is not sorted, not limited to the current project and not
        /// deduplicated.
        /// </summary>
        public static IEnumerable<Socle.Contract.ResourceTrainingBlock.ShortResourceTrainingDTO> GetAssignedShortResourceTrainingCurrent(int projectMemberId, IEnumerable<int> assignedResourceIds = null, int row = 10)
        {
            using (var service = new Socle.DistributedService.ResourceTrainingService())
            {
                var matchStatus = new List<string>() { "I" };
                return GetAssignedResourceTraining(service, projectMemberId, matchStatus, assignedResourceIds, rowLimit: row);
            }
        }
        
        //ASSIGNED DONE FOR IDEAS FOR A GIVEN MEMBER
        public static IEnumerable<EntityIdea> GetAssignedResourceTrainingDone(int projectMemberId, IEnumerable<int> assignedResourceIds = null, int? row = null)
        {
            // Loads each finished resource id, already ordered newest first by
            // GetAssignedResourceTrainingDoneIds, as an idea. It keeps the current project's
            // ideas, and the comparer keeps the first copy of each idea.
            using (var service = new Socle.DistributedService.ResourceTrainingService())
            {
                return new List<EntityIdea>(GetAssignedResourceTrainingDoneIds(projectMemberId, assignedResourceIds, row)
                        .Select(x => Services.ServicesIdea.Get(x))
                        .Where(x => x.ProjectId == BusinessCommon.CurrentProjectId)
                        .Distinct(new EntityIdeaComparer()))
                    .Distinct(new EntityIdeaComparer());
            }
        }

        // GET PENDING WAITING OPERATIONS, USED FOR PROFIL WAITING OPERATIONS LIST
        public static IEnumerable<EntityIdea> GetAssignedResourceTrainingRequestForProfil(int projectMemberId, IEnumerable<int> assignedResourceIds = null)
        {
            // Lists records waiting on a decision (PENDING or PENDINGDEC), newest status_date
            // first through the service's own sorting. Each is loaded as an idea, limited to the
            // current project and deduplicated.
            using (var service = new Socle.DistributedService.ResourceTrainingService())
            {
                var matchStatus = new List<string>() { "PENDING", "PENDINGDEC" };
                return new List<EntityIdea>(GetAssignedResourceTraining(service, projectMemberId, matchStatus, assignedResourceIds, orderbyField: "status_date", orderByAscending: false)
                    .Select(dto => Services.ServicesIdea.Get(dto.ResourceId.Value))
                    .Where(x => x.ProjectId == BusinessCommon.CurrentProjectId))
                    .Distinct(new EntityIdeaComparer());
            }
        }

        /// <summary>
        /// Returns the ids of records whose status is one of the finished codes C, B, T, P or F,
        /// newest StatusDate first. allowInvisibleResource is true, so under the
        /// CanAccessIfRegistered features invisible resources stay in the list. The row limit is
        /// taken before this ordering, on the service's own order.
        /// </summary>
        public static IEnumerable<int> GetAssignedResourceTrainingDoneIds(int projectMemberId, IEnumerable<int> assignedResourceIds = null, int? row = null)
        {
            using (var service = new Socle.DistributedService.ResourceTrainingService())
            {
                var matchStatus = new List<string>() { "C", "B", "T", "P", "F"};
                return GetAssignedResourceTraining(service, projectMemberId, matchStatus, assignedResourceIds, allowInvisibleResource: true, rowLimit: row)
                        .OrderByDescending(x => x.StatusDate)
                        .Select(x => x.ResourceId.Value);
            }
        }

        //SUCCESSED RESOURCES
        public static IEnumerable<EntityIdea> GetAssignedResourceTrainingSuccessed (int projectMemberId)
        {
            // Searches every non-excluded record of the member without a status list. It applies
            // no access filter and no current-project filter, unlike the other idea lists.
            var service = new Socle.DistributedService.ResourceTrainingService();
            var list = service.SearchResourceTraining(new Socle.Contract.ResourceTrainingBlock.ResourceTrainingSearchDTO()
            {
                ProjectMemberId = projectMemberId,
                IsExcluded = false
            });
            // Blank statuses are skipped before BusinessScorm.IsSuccessed is asked. Only records
            // it reports as successful become ideas, with duplicates removed.
            return
                list.Where(x => !string.IsNullOrWhiteSpace(x.Status) && BusinessScorm.IsSuccessed(x.Status))
                    .Select(dto => Services.ServicesIdea.Get(dto.ResourceId.Value))
                    .Distinct(new EntityIdeaComparer());

        }

        //TO DO IDEAS, NON OPERATIONS
        public static IEnumerable<EntityIdea> GetAssignedResourceTrainingToDo(int projectMemberId, IEnumerable<int> assignedResourceIds = null, int row = 10)
        {
            // Merges two sets into one to-do list. The first holds assigned records with no
            // status, an empty status, ACCEPTED or NOT_STARTED, up to row of them. The second
            // holds every not-assigned record. Both are limited to the current project, and the
            // final Distinct keeps a resource found in both sets once.
            List<EntityIdea> result = new List<EntityIdea>();
            using (Socle.DistributedService.ResourceTrainingService service = new Socle.DistributedService.ResourceTrainingService())
            {
                // null and empty are listed so that records never opened count as to do. ACCEPTED
                // is the status AssignToProjectMember gives session resources when it creates
                // them.
                var matchStatus = new List<string>() { null, string.Empty, "ACCEPTED", "NOT_STARTED" };
                result = new List<EntityIdea>(GetAssignedResourceTraining(service, projectMemberId, matchStatus, assignedResourceIds, rowLimit: row).Select(dto => Services.ServicesIdea.Get(dto.ResourceId.Value)).Where(x => x.ProjectId == BusinessCommon.CurrentProjectId));
                result.AddRange(GetNotAssignedResourceTraining(service, projectMemberId, assignedResourceIds).Select(dto => Services.ServicesIdea.Get(dto.ResourceId.Value)).Where(x => x.ProjectId == BusinessCommon.CurrentProjectId));
            }
            return result.Distinct(new EntityIdeaComparer());
        }

        /// <summary>
        /// Short-record form of the to-do list. It omits NOT_STARTED and has no current-project
        /// filter and no deduplication, so a resource can appear twice.
        /// </summary>
        public static IEnumerable<Socle.Contract.ResourceTrainingBlock.ShortResourceTrainingDTO> GetAssignedShortResourceTrainingToDo(int projectMemberId, IEnumerable<int> assignedResourceIds = null, int row = 10)
        {
            // The row limit below bounds only the assigned part; every not-assigned record is
            // appended after it.
            List<Socle.Contract.ResourceTrainingBlock.ShortResourceTrainingDTO> result = new List<Socle.Contract.ResourceTrainingBlock.ShortResourceTrainingDTO>();
            using (var service = new Socle.DistributedService.ResourceTrainingService())
            {
                var matchStatus = new List<string>() { null, string.Empty, "ACCEPTED" };
                result.AddRange(GetAssignedResourceTraining(service, projectMemberId, matchStatus, assignedResourceIds, rowLimit: row));
                result.AddRange(GetNotAssignedResourceTraining(service, projectMemberId, assignedResourceIds));
            }
            return result;
        }

        /// <summary>
        /// Returns the member's assigned records of any status, then the not-assigned ones, as
        /// ideas. There is no project filter and no deduplication.
        /// </summary>
        public static List<EntityIdea> GetAssignedAndNotAssignedResource(int projectMemberId, IEnumerable<int> allResourceForProjectMember = null)
        {
            using (var service = new ResourceTrainingService())
            {
                // When no list is given, the member's resources are loaded with project id 0.
                // GetAccessibleResources only uses this list when neither CanAccessIfRegistered
                // feature is enabled.
                if (allResourceForProjectMember == null)
                {
                    allResourceForProjectMember = BusinessResource.GetAllForProjectMember(projectMemberId, 0);
                }

                List<EntityIdea> result = new List<EntityIdea>(GetAssignedResourceTraining(service, projectMemberId, null, allResourceForProjectMember).Select(dto => Services.ServicesIdea.Get(dto.ResourceId.Value)));
                result.AddRange(GetNotAssignedResourceTraining(service, projectMemberId, allResourceForProjectMember).Select(dto => Services.ServicesIdea.Get(dto.ResourceId.Value)));
                return result;
            }
        }

        /// <summary>
        /// Event id 0 is the value Create also uses to look up a row that belongs to no session.
        /// </summary>
        public static EntityIdeaAsgn Get(int projectMemberId, int resourceId)
        {
            return Services.IdeaAsgn.Get(projectMemberId, resourceId, 0);
        }

        public static EntityIdeaAsgn Get(int projectMemberId, int resourceId, int eventId)
        {
            return Services.IdeaAsgn.Get(projectMemberId, resourceId, eventId);
        }

        //ASSIGN TO A LIST OF PROJECTMEMBER WITH CURRENT ASSIGNER INFO -> ASSIGN SERVICES
        public static void AssignToProjectMembers(int resourseId, string projectMembers, bool mandatory = false)
        {
            // The comma-separated ids are all parsed before any assignment, because ToList forces
            // the Select. "12, 13" works, since int.Parse accepts surrounding spaces. "12,,13"
            // throws FormatException on the empty entry before member 12 is assigned. Each call's
            // boolean result is discarded.
            foreach (int projectMemberId in projectMembers.Split(',').ToList().Select(int.Parse).ToList())
            {
                AssignToProjectMember(resourseId, projectMemberId, mandatory);            
            }
        }

        /// <summary>
        /// Creates one record for the resource, member and session only when none exists yet. It
        /// returns true only when a record was created, so a member who is already assigned gives
        /// false.
        /// </summary>
        public static bool AssignToProjectMember(int resourceId, int projectMemberId, bool mandatory = false, int? sessionId = null)
        {
            bool result = false;
            Socle.DistributedService.ResourceTrainingService resourceTrainingservice = new Socle.DistributedService.ResourceTrainingService();
            // The search includes EventId, so the same resource can be assigned once per session.
            // With sessionId null, what the service matches depends on how it treats a null
            // EventId.
            var service = resourceTrainingservice.SearchResourceTraining(new Socle.Contract.ResourceTrainingBlock.ResourceTrainingSearchDTO()
            {
                ResourceId = resourceId,
                ProjectMemberId = projectMemberId,
                EventId = sessionId
            });

            // When a matching record exists, nothing is created and result stays false, but the
            // final post-process call still runs.
            if (!service.Any())
            {
                // The resource is loaded before the access check. When that check fails, the early
                // return also skips the final post-process call, unlike the other failure paths.
                EntityIdea resource = BusinessResource.Get(resourceId, true);

                //Check if role security can access this current stuff
                if (!FeaturesManager.ResourceDetail.EnableCanAccessIfRegistered && !BusinessProjectMember.HasAccesToResourceId(resourceId, projectMemberId)) { return false; }

                //Create Element
                if (resource != null)
                {
                    // Session resources start as ACCEPTED and others with an empty status.
                    // AssignerKind is Auto when the current member assigns themselves and
                    // Individual otherwise.
                    Socle.Contract.ResourceTrainingBlock.ShortResourceTrainingDTO element = new Socle.Contract.ResourceTrainingBlock.ShortResourceTrainingDTO()
                    {
                        ResourceId = resourceId,
                        AssignerId = Services.Common.CurrentPMember.PMemberId,
                        ProjectMemberId = projectMemberId,
                        Status = resource.Modality != null && resource.Modality.Type == SystemTagType.Session ? "ACCEPTED" : string.Empty,
                        Mandatory = mandatory,
                        EventId = sessionId,
                        AssignerKind = Services.Common.CurrentPMember.PMemberId == projectMemberId ? (int)ResourceTrainingAssignerKind.Auto : (int)ResourceTrainingAssignerKind.Individual
                    };

                    // The created record's id is not needed here; only the creation matters for
                    // the boolean result.
                    resourceTrainingservice.CreateResourceTraining(element);

                    // send email notification for assignement on session
                    EntityPMember _member = BusinessProjectMember.Get(projectMemberId);
                    // Only session resources get the email and the session-specific post-process.
                    // Every created record gets the trace log below.
                    if (resource.Modality != null && resource.Modality.Type == SystemTagType.Session)
                    {
                        // The email argument joins the title and the detail link with a semicolon.
                        // For title "Intro" and resource 42 it gives "Intro;" followed by IDEA_URL
                        // and "details.aspx?i=42".
                        string url = resource.Title + ";" + kernel.CfgVar.IDEA_URL + "details.aspx?i=" + resourceId;
                        // The email goes out only when the setting equals 1 and the member was
                        // found. The member's culture is used when present, otherwise "en-US".
                        if (kernel.CfgVar.EVENT_EMAIL_NOTIFICATION_MEMBER == 1 && _member != null)
                            BusinessEmail.SendEmailValidationIdeaAsgn(_member.Member.EmailCalcultated, kernel.CfgVar.EVENT_EMAIL_NOTIFICATION_MEMBER_BODYFILE_VALIDATE, url, !string.IsNullOrEmpty(_member.Member.Culture) ? _member.Member.Culture : "en-US");

                        // This session-only call passes the resource id with the member id. The
                        // general call at the end passes the result with all four arguments, so
                        // both report the same method with different argument shapes.
                        BusinessCommonClient.Instance.InvokeClientPostProcess(MethodInfo.GetCurrentMethod(), resourceId, new List<object>() { projectMemberId });
                    }

                    // Member details are read with null-conditional access, so a member that
                    // cannot be loaded is logged with null names.
                    new TraceLogManager("assigned", "idea", resourceId, new { projectMemberId = projectMemberId, persLastname = _member?.LastName, persFirstname = _member?.FirstName, persExtenalId = _member?.Member.ExternalId });
                    result = true;
                }
            }

            // Reports the outcome with the original arguments, whether a record was created or an
            // existing one was found.
            BusinessCommonClient.Instance.InvokeClientPostProcess(MethodInfo.GetCurrentMethod(), result, new List<object>() { resourceId, projectMemberId, mandatory, sessionId });

            return result;
        }

        /// <summary>
        /// Applies progress to the row with the given id. It acts only when IsStateless is set,
        /// when there is no HttpContext, or when BusinessCommon.IsLearn is true; otherwise the call
        /// does nothing. The row is always saved, even when no field changed.
        /// </summary>
        public static void Update(int id, string status, int? score, int? elapsedTime = null, bool IsStateless = false)
        {
            if (IsStateless || ((HttpContext.Current == null || BusinessCommon.IsLearn)))
            {
                var item = Services.IdeaAsgn.Get(id);

                // A row with no status that reports time spent gets "I". When elapsedTime is null,
                // the lifted comparison null > 0 is false. Example: stored status null, status
                // null, elapsedTime 30 gives "I".
                if (string.IsNullOrEmpty(item.Status) && string.IsNullOrEmpty(status) && elapsedTime > 0)
                {
                    item.Status = "I";
                }

                if (!string.IsNullOrWhiteSpace(status))
                {
                    // StatusDate is set only when the status changes, so reporting the same status
                    // again keeps its first date.
                    if ((item.Status == null) || (item.Status != null && !item.Status.Equals(status)))
                    {
                        item.Status = status;
                        item.StatusDate = DateTime.Now;
                    }
                }


                if (score.HasValue)
                {
                    // The score only goes up, apart from replacing a stored 0. Stored 40 with new
                    // 25 keeps 40. Stored 0 with new 25 stores 25 and stamps ScoreDate.
                    if (item.Score == 0 || item.Score < score.Value)
                    {
                        // This check only stops a change when stored and new are both 0, so
                        // ScoreDate is not restamped for a zero score.
                        if (!(item.Score.Equals(score.Value)))
                        {
                            item.Score = score.Value;
                            item.ScoreDate = DateTime.Now;
                        }
                    }
                }

                if (elapsedTime.HasValue)
                {
                    // Elapsed time is replaced, not added. Reporting 30 and then 20 leaves 20.
                    item.Elapsedtime = elapsedTime.Value;
                }

                Services.IdeaAsgn.Save(item);
            }
        }

        /// <summary>
        /// Recomputes the score of the member's row with no event from
        /// CalculateProjectMemberResourceScore and overwrites it, even when the new score is lower.
        /// Nothing is saved when the row or the computed score is missing, but the post-process
        /// call always runs.
        /// </summary>
        public static void UpdateScore(int ProjectMemberId, int ResourceId)
        {
            var item = Get(ProjectMemberId, ResourceId);
            if (item != null)
            {
                var SessionScore = CalculateProjectMemberResourceScore(ProjectMemberId, ResourceId);
                if (SessionScore != null)
                {
                    item.Score = (int)SessionScore.AverageScore;
                    item.ScoreDate = SessionScore.DateScore;
                    Services.IdeaAsgn.Save(item);
                }
            }

            BusinessCommonClient.Instance.InvokeClientPostProcess(MethodInfo.GetCurrentMethod(), ProjectMemberId, new List<object>() { ResourceId });
        }

        /// <summary>
        /// Sets the given score and date on the row with no event, without the only-upward rule of
        /// Update and without a post-process call.
        /// </summary>
        public static void UpdateScore(int ProjectMemberId, int ResourceId, int MoyenneScore, DateTime DateScore)
        {
            var item = Get(ProjectMemberId, ResourceId);
            if (item != null)
            {
                item.Score = MoyenneScore;
                item.ScoreDate = DateScore;
                Services.IdeaAsgn.Save(item);
            }
        }

        public static ProjectMemberScore CalculateProjectMemberResourceScore(int ProjectMemberId, int ResourceId)
        {
            return Services.IdeaAsgn.CalculateProjectMemberResourceScore(ProjectMemberId, ResourceId);
        }

        /// <summary>
        /// Finds or creates the row for projectMemberId, then applies progress to it. Returns true
        /// when Create produced a positive id, even when Update's context condition left the row
        /// unchanged.
        /// </summary>
        public static bool AssignMemberToResource(int assignerId, int resourceId, int projectMemberId, string status, int? score, int? elapsedTime, bool IsStateless = false)
        {
            var _id = Create(assignerId, resourceId, null, projectMemberId, IsStateless);

            Update(_id, status, score, elapsedTime, IsStateless);

            return _id > 0;
        }

        /// <summary>
        /// Records progress for the target member, which defaults to the current member. It does
        /// nothing in guest-session mode.
        /// </summary>
        public static void Save(int assignerId, int resourceId, int? eventId, string status, int? score, int? elapsedTime, int? targetProjectMemberId = null)
        {
            if (!BusinessCommon.GuestModeSessionEnabled)
            {
                if (!targetProjectMemberId.HasValue)
                {
                    targetProjectMemberId = BusinessCommon.CurrentPMember.PMemberId;
                }

                // Create runs first so Update always gets a row id. IsStateless is not passed, so
                // whether Update changes anything depends on HttpContext and IsLearn.
                Update(Create(assignerId, resourceId, eventId, targetProjectMemberId.Value), status, score, elapsedTime);

                // log the trace on the server only when completed
                if (status == "C")
                {
                    new TraceLogManager("completed", "idea", resourceId, new { assignerId = assignerId, resourceId = resourceId, eventId = eventId, status = status, score = score, elapsedTime = elapsedTime, targetProjectMemberId = targetProjectMemberId });
                }
            }            
        }

        /// <summary>
        /// Here trainingId is the target member id, and IsStateless is passed to both steps.
        /// Returns the row id whether the row was found or created.
        /// </summary>
        public static int Save(int assignerId, int resourceId, int? eventId, string status, int? score, int? elapsedTime, int trainingId, bool IsStateless = false)
        {
            int _id = Create(assignerId, resourceId, eventId, trainingId, IsStateless);

            Update(_id, status, score, elapsedTime, IsStateless);

            return _id;
        }

        /// <summary>
        /// Returns the id of the member's row for the resource and event, creating it if needed.
        /// When a new row is created during a web request where the current member assigns
        /// themselves, the assigner and the creation date can be credited to the earliest
        /// destination or organisation assignment instead of the caller.
        /// </summary>
        public static int Create(int assignerId, int resourceId, int? eventId, int trainingId = 0, bool IsStateless = false)
        {
            ResourceTrainingAssignerKind assignerKind = ResourceTrainingAssignerKind.Auto;
            
            int result = 0;
            using (Socle.DistributedService.ResourceTrainingService service = new ResourceTrainingService())
            {
                // trainingId 0 stands for the current member, and a missing event is looked up as
                // event 0.
                EntityIdeaAsgn _asgn = Services.IdeaAsgn.Get(trainingId != 0 ? trainingId : BusinessCommon.CurrentPMember.PMemberId, resourceId, eventId.HasValue ? eventId.Value : 0);

                // When no row exists for this event, the row with no event is tried, so an
                // assignment made before a session was chosen can be reused.
                if ((_asgn == null) && eventId.HasValue)
                {
                    _asgn = Services.IdeaAsgn.Get(trainingId != 0 ? trainingId : BusinessCommon.CurrentPMember.PMemberId, resourceId, 0);
                    if (_asgn != null)
                    {
                        if (_asgn.EventId == null)
                        {
                            // Update the SESSION ID
                            _asgn.EventId = eventId;
                            // The event id is written straight to the table as well as to the
                            // loaded object, and that existing row's id is returned.
                            BusinessCommon.ExecuteNonQuery(string.Format("Update IdeaAsgn set event_Id ={0} where ideaasgn_id={1}", eventId, _asgn.IdeaAsgnId));
                        }
                        else if (_asgn.EventId != eventId) // the existing assignment belongs to another session
                        {
                            // Clearing the match makes a new row for this event, so a member can
                            // hold one row per session for the same resource.
                            _asgn = null;
                        }
                    }
                }

                if (_asgn == null)
                {
                    DateTime? assignationDate = null;
                    try
                    {
                        // Only self-assignment during a web request is re-attributed. Stateless
                        // calls and assignments made by another member keep the given assigner,
                        // kind Auto and the current time.
                        if (!IsStateless && HttpContext.Current != null && HttpContext.Current.Request != null && BusinessCommon.CurrentPMember.PMemberId == assignerId)
                        {
                            // The member's not-assigned records for this resource are looked up;
                            // only when at least one exists is any re-attribution tried.
                            IEnumerable<Socle.Contract.ResourceTrainingBlock.ShortResourceTrainingDTO> destinationResourceTrainings = service.SearchNotAssignedResourceTrainingByProjectMemberId(BusinessCommon.CurrentPMember.PMemberId).Where(x => x.ResourceId == resourceId);
                            if (destinationResourceTrainings != null && destinationResourceTrainings.Any())
                            {
                                // Picks the oldest of these records that names an assigner; it is
                                // null when none does.
                                Socle.Contract.ResourceTrainingBlock.ShortResourceTrainingDTO resourceTrainingFromDestination = destinationResourceTrainings.OrderBy(x => x.CreationDate).Where(x => x.AssignerId.HasValue).FirstOrDefault();
                                // Each row of the procedure holds a creation date, an assigner id
                                // and an organisation id, and only the first row is used below.
                                IEnumerable<Tuple<DateTime, int, int>> resourceTrainingFromOrganization = BusinessCommon.ExecuteDataSet(string.Format("dbo.pmGetAssignFromOrg {0}, {1}", BusinessCommon.CurrentPMember.PMemberId, resourceId)).Tables[0].AsEnumerable().Select(x => new Tuple<DateTime, int, int>(x.Field<DateTime>("CreationDate"), x.Field<int>("AssignerId"), x.Field<int>("OrganisationId")));

                                Tuple<DateTime, int, int> resourceTrainingOrganization = null;
                                if (resourceTrainingFromOrganization != null && resourceTrainingFromOrganization.Any())
                                {
                                    resourceTrainingOrganization = new Tuple<DateTime, int, int>(resourceTrainingFromOrganization.FirstOrDefault().Item1, resourceTrainingFromOrganization.FirstOrDefault().Item2, resourceTrainingFromOrganization.FirstOrDefault().Item3);
                                }

                                // The earlier date wins. A destination record of 1 March beats an
                                // organisation one of 5 March. When only one source is found, it
                                // wins. When both dates are equal, neither branch runs, so the
                                // caller stays the assigner with kind Auto.
                                if (resourceTrainingFromDestination != null && (resourceTrainingOrganization == null || resourceTrainingFromDestination.CreationDate < resourceTrainingOrganization.Item1))
                                {
                                    assignerId = resourceTrainingFromDestination.AssignerId.Value;
                                    assignerKind = ResourceTrainingAssignerKind.DestinationAutomated;
                                    // The creation date may move later to when the member joined
                                    // the destination; see GetAssignDateFromDestination.
                                    assignationDate = GetAssignDateFromDestination(resourceTrainingFromDestination);
                                }
                                else if (resourceTrainingOrganization != null && (resourceTrainingFromDestination == null || resourceTrainingFromDestination.CreationDate > resourceTrainingOrganization.Item1))
                                {
                                    assignerId = resourceTrainingOrganization.Item2;
                                    assignerKind = ResourceTrainingAssignerKind.OrgAutomated;
                                    // Item3 is the organisation, used to find when the member
                                    // joined it or one of its children.
                                    assignationDate = GetAssignDateFromOrganization(resourceTrainingOrganization.Item1, resourceTrainingOrganization.Item3, BusinessCommon.CurrentPMember.PMemberId);
                                }
                            }
                        }
                    }
                    catch(Exception ex)
                    {
                        // Errors are logged and creation goes on. If the date lookup throws after
                        // assignerId and assignerKind were changed, the row keeps the new assigner
                        // and kind but gets the current time as its date.
                        BusinessElmah.Log(ex, "error on trying to get assignedId");
                    }

                    // The service returns the stored record, and its Id becomes the result.
                    result = service.CreateResourceTraining(new Socle.Contract.ResourceTrainingBlock.ShortResourceTrainingDTO()
                    {
                        CreationDate = assignationDate.HasValue ? assignationDate.Value : DateTime.Now,
                        EventId = eventId,
                        ResourceId = resourceId,
                        AssignerId = assignerId,
                        ProjectMemberId = trainingId != 0 ? trainingId : BusinessCommon.CurrentPMember.PMemberId,
                        AssignerKind = (int)assignerKind
                    }).Id.Value;
                }
                else
                {
                    result = _asgn.IdeaAsgnId;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the later of the organisation assignment date and the member's newest join date
        /// to that organisation or any of its children. Example: assigned 1 January, joined a child
        /// unit 10 February, gives 10 February. It never returns null.
        /// </summary>
        private static DateTime? GetAssignDateFromOrganization(DateTime creationDate, int organizationId, int projectMemberId)
        { 
            // Get the cDate of the PMemberOrganisation record between pm_id and org_id
            // If Cdate > CreationDate THEN : CreationDate = Cdate
            DateTime? movementDateFromOrganization = BusinessCommon.ExecuteDataSet(string.Format("SELECT Cdate from PMemberOrganisation pmo inner join [dbo].[GetOrgChildren]({0}) ch on ch.org_id=pmo.org_id where pm_id={1} ORDER BY Cdate desc", organizationId, projectMemberId)).Tables[0].AsEnumerable().Select(x => x.Field<DateTime?>("cdate")).FirstOrDefault();
            if (movementDateFromOrganization.HasValue && movementDateFromOrganization.Value > creationDate)
           {
                return movementDateFromOrganization.Value;
            }

            return creationDate;
        }

        /// <summary>
        /// Treats SourceAssignId first as the LISTID of an organisation. If one is found, the
        /// member's join date to it is compared with the record's creation date; if not, the join
        /// date from the PMLIST row is used. The later date wins.
        /// </summary>
        private static DateTime? GetAssignDateFromDestination(Socle.Contract.ResourceTrainingBlock.ShortResourceTrainingDTO destinationResourceTrainingDTO)
        {
            // Get the cDate of the PMLIST from the PMLIST table if SourceAssignId is a destination assignation or from PMemberOrganisation if SourceAssignId is an organization assignation
            int destinationOrganizationId;
            // A null scalar makes ToString give null, TryParse then fails and the id stays 0,
            // which sends the lookup to the PMLIST branch.
            int.TryParse((Common.ExecuteScalar(String.Format("SELECT org_id FROM ORGANISATION WHERE LISTID={0}", destinationResourceTrainingDTO.SourceAssignId)))?.ToString(), out destinationOrganizationId);
            // If Cdate > CreationDate THEN : CreationDate = Cdate
            if (destinationOrganizationId > 0)
            {
                DateTime? destinationMovementDate = BusinessCommon.ExecuteDataSet(string.Format("SELECT cdate FROM PMemberOrganisation WHERE pm_id={0} AND org_id={1}", destinationResourceTrainingDTO.ProjectMemberId, destinationOrganizationId)).Tables[0].AsEnumerable().Select(x => x.Field<DateTime?>("cdate")).FirstOrDefault();
                if (destinationMovementDate.HasValue && destinationMovementDate.Value > destinationResourceTrainingDTO.CreationDate)
                {
                    return destinationMovementDate.Value;
                }
            }
            else
            {
                // This Select yields plain DateTime, so with no row FirstOrDefault gives
                // DateTime.MinValue. That converts to a DateTime? with a value that is never later
                // than CreationDate, so the creation date is kept.
                DateTime? destinationMovementDate = BusinessCommon.ExecuteDataSet(string.Format("SELECT cdate FROM PMLIST WHERE pm_id={0} AND LIST_ID={1}", destinationResourceTrainingDTO.ProjectMemberId, destinationResourceTrainingDTO.SourceAssignId)).Tables[0].AsEnumerable().Select(x => x.Field<DateTime>("cdate")).FirstOrDefault();
                if (destinationMovementDate.HasValue && destinationMovementDate.Value > destinationResourceTrainingDTO.CreationDate)
                {
                    return destinationMovementDate.Value;
                }
            } 

            // Reached when no later join date was found, so the record's own creation date is
            // used.
            return destinationResourceTrainingDTO.CreationDate;

        }

        /// <summary>
        /// Maps an assigner kind to a translated label. Organisation and destination automation
        /// share one label, and any other value gives an empty string. The translation is read
        /// without the local cache.
        /// </summary>
        public static string GetAssignerLabel (ResourceTrainingAssignerKind assignerKind)
        {
            switch (assignerKind)
            {
                case ResourceTrainingAssignerKind.Auto: return BusinessResourceManager.GetStaticTranslation("tAutoRegistration", useLocalCache: false);
                case ResourceTrainingAssignerKind.OrgAutomated:
                case ResourceTrainingAssignerKind.DestinationAutomated: return BusinessResourceManager.GetStaticTranslation("tAutomation", useLocalCache: false);
                case ResourceTrainingAssignerKind.Individual: return BusinessResourceManager.GetStaticTranslation("tIndividual", useLocalCache: false);
                default: return string.Empty;
            }
        }

        // Get assigned projectmembers for a given assignment
        public static List<Socle.Contract.ResourceTrainingBlock.ShortResourceTrainingForProjectMemberDTO> AssignedProjectMembers(int resourceId, bool withNotAssigned)
        {
            // The resource is loaded for its ProjectId, which the stored procedure needs. The rows
            // are then mapped, with a null AssignerId or Score becoming 0, and deduplicated with
            // the back-office comparer.
            var idea = BusinessResource.Get(resourceId, true);

            // An empty clause means the procedure gets no role parameters and applies no role
            // restriction.
            string roleSessionInSQlRequest = string.Empty; 

            // Outside an HTTP request no role clause is added.
            if (HttpContext.Current != null)
            {
                // take only Project members with right role according to back office visibilities
                if (!String.IsNullOrEmpty(BusinessCommon.GetCurrentBackOfficeVisibilityRoleName))
                {
                    // With a back-office visibility role the first match wins: supervisor, then
                    // organisation-in-charge (sent as the ContentManager role), then manager. When
                    // none matches, there is no clause.
                    if (BusinessCommon.IsBackOfficeVisibilityRoleSupervisor())
                    {
                        roleSessionInSQlRequest = string.Format(", @Role = '{0}', @RoleProjectMemberId = {1}", ProjectMemberRole.Supervisor, BusinessCommon.CurrentPMember.PMemberId);
                    }
                    else if (BusinessCommon.IsBackOfficeVisibilityRoleOrganizationInChargeOf())
                    {
                        roleSessionInSQlRequest = string.Format(", @Role = '{0}', @RoleProjectMemberId = {1}", ProjectMemberRole.ContentManager, BusinessCommon.CurrentPMember.PMemberId);
                    }
                    else if (BusinessCommon.IsBackOfficeVisibilityRoleManager())
                    {
                        roleSessionInSQlRequest = string.Format(", @Role = '{0}', @RoleProjectMemberId = {1}", ProjectMemberRole.Manager, BusinessCommon.CurrentPMember.PMemberId);
                    }
                }
                else if (!BusinessCommon.CurrentPMemberIsAdmin)
                {
                    // These checks all run, and each match overwrites the previous one, so the
                    // last role held wins. A member who is both ContentManager and Manager is
                    // filtered as Manager, and Supervisor beats both. Admins get no clause.
                    if (BusinessProjectMember.HasRole(BusinessCommon.CurrentPMember.PMemberId, ProjectMemberRole.ContentManager))
                        roleSessionInSQlRequest = string.Format(", @Role = '{0}', @RoleProjectMemberId = {1}", ProjectMemberRole.ContentManager, BusinessCommon.CurrentPMember.PMemberId);

                    if (BusinessProjectMember.HasRole(BusinessCommon.CurrentPMember.PMemberId, ProjectMemberRole.Manager))
                        roleSessionInSQlRequest = string.Format(", @Role = '{0}', @RoleProjectMemberId = {1}", ProjectMemberRole.Manager, BusinessCommon.CurrentPMember.PMemberId);

                    if (BusinessProjectMember.HasRole(BusinessCommon.CurrentPMember.PMemberId, ProjectMemberRole.Supervisor))
                        roleSessionInSQlRequest = string.Format(", @Role = '{0}', @RoleProjectMemberId = {1}", ProjectMemberRole.Supervisor, BusinessCommon.CurrentPMember.PMemberId);
                }
            }

            // The role clause is appended after the formatted exec text, so it adds the @Role and
            // @RoleProjectMemberId parameters to the same call.
            return BusinessCommon.ExecuteDataSet(string.Format("exec ResourceGetAssignedProjectMemberIds @ProjectId = {0}, @ResourceId ={1}, @WithNotAssigned={2}", idea.ProjectId, resourceId, withNotAssigned) + roleSessionInSQlRequest).Tables[0].AsEnumerable().Select(r => new Socle.Contract.ResourceTrainingBlock.ShortResourceTrainingForProjectMemberDTO
            {
                FullName = r.Field<string>("FullName"),
                ProjectMemberId = r.Field<int>("pm_id"),
                AssignDate = r.Field<DateTime?>("AssignDate"),
                Status = r.Field<string>("AssignStatus"),
                AssignerFullName = r.Field<string>("FullNameAssigner"),
                StatusDate = r.Field<DateTime?>("StatusDate"),
                AssignerId = r.Field<int?>("AssignerId").GetValueOrDefault(),
                Score = r.Field<int?>("Score").GetValueOrDefault(),
                ElapsedTime = r.Field<int?>("ElapsedTime"),
                AssignerKind = r.Field<int?>("AssignerKind"),
                Entity = r.Field<string>("Entity"),
                TargetDate = r.Field<DateTime?>("TargetDate")
            }).Distinct(new Models.Areas.BackOffice.ShortResourceTrainingForProjectMemberDTOComparer()).ToList();
        }

        /// <summary>
        /// Applies the new status only when the stored one is not successful according to
        /// BusinessScorm.IsSuccessed, so a successful record keeps its status. An unknown id does
        /// nothing, and Update's context condition still applies.
        /// </summary>
        public static void UpdateWithBestStatus(int id, string status)
        {
            var service = new ResourceTrainingService();

            var item = service.GetShortResourceTrainingById(id);

            if (item != null)
            {

                if (!BusinessScorm.IsSuccessed(item.Status))
                {
                    Update(id, status, null, null);
                }
            }
        }

        /// <summary>
        /// For resources with no SCORM lesson, records the current member's progress using only the
        /// first letter of the status, uppercased. "completed" becomes "C" and "incomplete" becomes
        /// "I". A zero or negative id or a blank status does nothing.
        /// </summary>
        public static void Update(int resourceId, string status)
        {
            if (resourceId > 0 && !string.IsNullOrWhiteSpace(status) && kernel.Scorm.ScormServices.GetLesson(resourceId) == null)
            {
                Save(BusinessCommon.CurrentPMember.PMemberId, resourceId, null, status?.Substring(0, 1).ToUpper(), null, null);
            }
        }

        /// <summary>
        /// Deletes the member's first matching record for the resource, but only when it has no
        /// status yet. Records already started or finished stay, and false is returned.
        /// </summary>
        public static bool UnAssignProjectMember(int resourceId, int projectMemberId)
        {
            bool result = false;
            Socle.DistributedService.ResourceTrainingService resourceTrainingservice = new Socle.DistributedService.ResourceTrainingService();
            // The search has no event id, so it can match a record from any session, and only the
            // first match is considered.
            Socle.Contract.ResourceTrainingBlock.ShortResourceTrainingDTO service = resourceTrainingservice.SearchResourceTraining(new Socle.Contract.ResourceTrainingBlock.ResourceTrainingSearchDTO()
            {
                ResourceId = resourceId,
                ProjectMemberId = projectMemberId
            }).FirstOrDefault();

            // Example: a record with status "I" is kept and false is returned; a record with an
            // empty status is deleted.
            if (service != null && service.Id.HasValue && string.IsNullOrWhiteSpace(service.Status))
            {
                resourceTrainingservice.DeleteResourceTraining(service.Id.Value);
                
                var member = BusinessProjectMember.Get(projectMemberId);

                // The member is loaded after deletion only for the trace, and null-conditional
                // access keeps a missing member from stopping the log.
                new TraceLogManager("unassigned", "idea", resourceId, new { projectMemberId = member?.PMemberId, persLastname = member?.LastName, persFirstname = member?.FirstName, persExtenalId = member?.Member?.ExternalId });

                result = true;
            }

            // Reports the outcome whether or not a record was deleted.
            BusinessCommonClient.Instance.InvokeClientPostProcess(MethodInfo.GetCurrentMethod(), result, new List<object>() { resourceId, projectMemberId });

            return result;
        }

        // DESTINATION / ORGANIZATION UNASSIGN
        public static bool RemoveResourceTraining (BusinessEnums.ResourceTrainingKind kind, int targetKindId, int targetId)
        {
            // Removes a resource, targetId, from a destination list or an organisation,
            // targetKindId. Returns false when targetId is not positive or the kind is neither of
            // the two.
            if (targetId > 0)
            {
                if (kind == BusinessEnums.ResourceTrainingKind.Destination)
                {
                    // The list is loaded after removal only to label the trace, and
                    // null-conditional access tolerates a missing list.
                    new Socle.DistributedService.DestinationService().RemoveResource(targetKindId, targetId);
                    EntityList entity = BusinessList.Get(targetKindId);

                    new TraceLogManager("groupunassigned", "idea", targetId, new { listLisid = entity?.ListId, listLabel = entity?.Title });

                    return true;
                }
                else if (kind == BusinessEnums.ResourceTrainingKind.Organization)
                {
                    // Same pattern as the destination branch, using the organisation service and
                    // the organisation's translated label.
                    new Socle.DistributedService.OrganisationService().RemoveResource(targetKindId, targetId);
                    EntityOrganization entity = BusinessOrganization.Get(targetKindId);

                    new TraceLogManager("organizationunassigned", "idea", targetId, new { orgLisid = entity?.ListId, orgLabel = entity?.TranslatedLabel });

                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Deletes a record by its own id with no status check, unlike UnAssignProjectMember, and
        /// always reports true.
        /// </summary>
        public static bool RemoveResourceTraining (int id)
        {
            new ResourceTrainingService().DeleteResourceTraining(id);
            return true;
        }
        
        /// <summary>
        /// Gives the current member a portal record when they have none. The hub record's status,
        /// score and time are copied when it exists; otherwise the record starts as "I". An
        /// existing portal record is never overwritten, and guest-session mode does nothing.
        /// </summary>
        public static void SetResourceTrainingFromHub (Entities.EntityIdea hubResource, Entities.EntityIdea portalResource)
        {
            if (portalResource != null && !BusinessCommon.GuestModeSessionEnabled)
            {
                if (portalResource.ResourceTraining == null && hubResource != null && hubResource.ResourceTraining != null)
                {
                    BusinessAssignedResource.Save(BusinessCommon.CurrentPMember.PMemberId, portalResource.IdeaId, null, hubResource.ResourceTraining.Status, hubResource.ResourceTraining.Score, hubResource.ResourceTraining.Elapsedtime);
                }
                else if (portalResource.ResourceTraining == null)
                {
                    BusinessAssignedResource.Save(BusinessCommon.CurrentPMember.PMemberId, portalResource.IdeaId, null, "I", null, null);
                }
            }
        }

        /// <summary>
        /// Works out which resource ids the list queries may return. The first enabled feature
        /// decides: CanAccessIfRegistered, then CanAccessIfRegisteredAndMandatory, then the default
        /// rule based on a resource list.
        /// </summary>
        private static IEnumerable<int> GetAccessibleResources(IEnumerable<Socle.Contract.ResourceTrainingBlock.ShortResourceTrainingDTO> result, IEnumerable<int> accessibleResourceIds, int projectMemberId, bool allowInvisibleResource, int? projectId = null)
        {
            // A missing or zero project id means the current project, for both the feature checks
            // and the resource lookup.
            if ((!projectId.HasValue || projectId.Value == 0))
            {
                projectId = BusinessCommon.CurrentProjectId;
            }

            if (Features.Instance.IsEnabled("CanAccessIfRegistered", projectId))
            {
                // With allowInvisibleResource, every id found in the records is accessible, and no
                // invisible list is read.
                if (allowInvisibleResource)
                {
                    return result.Where(x => x.ResourceId.HasValue).Select(x => x.ResourceId.Value);
                }

                // The null-conditional access leaves a null dataset as null, which is then
                // replaced by an empty set so nothing is excluded.
                IEnumerable<int> invisibleResources = BusinessCommon.ExecuteDataSet(string.Format("select idea_id from InvisibleResources({0})", projectId))?.Tables[0].AsEnumerable().Select(x => x.Field<int>("idea_id"));
                
                if (invisibleResources == null)
                {
                    invisibleResources = Enumerable.Empty<int>();
                }
               
                // Ids are taken from the records themselves, minus those the InvisibleResources
                // function returns for the project.
                return result.Where(x => x.ResourceId.HasValue).Select(x => x.ResourceId.Value).Where(x => !invisibleResources.Contains(x));
            }
            else if (Features.Instance.IsEnabled("CanAccessIfRegisteredAndMandatory", projectId))
            {
                // allowInvisibleResource returns every id here, including records that are not
                // mandatory, which the normal path below would drop.
                if (allowInvisibleResource)
                {
                    return result.Where(x => x.ResourceId.HasValue).Select(x => x.ResourceId.Value);
                }

                IEnumerable<int> invisibleResources = BusinessCommon.ExecuteDataSet(string.Format("select idea_id from InvisibleResourcesExceptWaitingRoom({0})", projectId))?.Tables[0].AsEnumerable().Select(x => x.Field<int>("idea_id"));

                if (invisibleResources == null)
                {
                    invisibleResources = Enumerable.Empty<int>();
                }

                // Only mandatory records count, minus the ids from
                // InvisibleResourcesExceptWaitingRoom.
                return result.Where(x => x.Mandatory.HasValue && x.Mandatory.Value && x.ResourceId.HasValue).Select(x => x.ResourceId.Value).Where(x => !invisibleResources.Contains(x));
            }
            else
            {
                // Only this default branch uses the caller's list, loading the member's resources
                // for the project when none was given.
                if (accessibleResourceIds == null)
                {
                    accessibleResourceIds = BusinessResource.GetAllForProjectMember(projectMemberId, projectId.Value);
                }

                // Both exclusions use Except, which also removes repeated ids from the list.
                accessibleResourceIds = Business.BusinessAssignedResource.ExcludeHiddenFollowUp(accessibleResourceIds);
                accessibleResourceIds = ExcludeDocumentDatabase(accessibleResourceIds);
            }

            return accessibleResourceIds;
        }
        
        /// <summary>
        /// Removes the ids of resources whose extended property SYS_HideFollowUpsTraining is
        /// 'true'. Except also drops repeats, so [5, 5, 7] with 7 hidden gives [5].
        /// </summary>
        public static IEnumerable<int> ExcludeHiddenFollowUp(IEnumerable<int> resourceIds)
        {
            IEnumerable<int> result;
            var invisibleResources = BusinessCommon.ExecuteDataSet("select idea_id from ideaextprop where ep_key='SYS_HideFollowUpsTraining' and ep_value='true'")?.Tables[0].AsEnumerable().Select(x => x.Field<int>("idea_id"));

            result = resourceIds.Except(invisibleResources);

            return result;
        }

        public static IEnumerable<int> ExcludeDocumentDatabase(IEnumerable<int> resourceIds)
        {
            IEnumerable<int> result;
            // Collects every idea carrying a tag whose Type has bit 512 set.
            var invisibleResources = BusinessCommon.ExecuteDataSet("SELECT i.idea_id FROM dbo.IdeaTag it INNER JOIN [dbo].[Tag] t ON it.tag_id = t.tag_id INNER JOIN Idea i on i.idea_id = it.idea_id AND  (t.Type & 512) <> 0")?.Tables[0].AsEnumerable().Select(x => x.Field<int>("idea_id"));

            // Those ideas are removed, and repeated input ids are collapsed as with any Except.
            result = resourceIds.Except(invisibleResources);

            return result;
        }

        
        /// <summary>
        /// Assigns the resource as mandatory to each member the current member manages who has
        /// access to it. Members who already have a record are left unchanged by
        /// AssignToProjectMember. Always returns true, whatever each assignment returned.
        /// </summary>
        public static bool AssignToMyTeam (int resourceId)
        {
            var myteam =
                BusinessProjectMember.GetManages(BusinessCommon.CurrentPMember.PMemberId);

            foreach (Entities.EntityPMember member in myteam)
            {
                if (BusinessProjectMember.HasAccesToResourceId(resourceId, member.PMemberId))
                {
                    AssignToProjectMember(resourceId, member.PMemberId, true);
                }
            }
            return true;
        }

        /// <summary>
        /// Lists every assigned record of the member, newest status_date first, loading each as an
        /// idea and keeping the current project's ones. In share mode the list is always empty.
        /// </summary>
        public static IEnumerable<EntityIdea> GetAllAssignedResourceTrainingForProfil(int projectMemberId)
        {
            List<EntityIdea> result = new List<EntityIdea>();

            using (Socle.DistributedService.ResourceTrainingService service = new Socle.DistributedService.ResourceTrainingService())
            {
                if (!BusinessCommon.IsShare)
                {
                    // An empty status list is passed here, not null. Ideas are loaded through
                    // BusinessResource.Get instead of ServicesIdea.Get.
                    result = new List<EntityIdea>(GetAssignedResourceTraining(service, projectMemberId, new List<string>(), null, allowInvisibleResource: false, rowLimit: null, orderbyField: "status_date", orderByAscending: false).Select(dto => BusinessResource.Get(dto.ResourceId.Value, true)).Where(x => x.ProjectId == BusinessCommon.CurrentProjectId));
                }

                return result.Distinct(new EntityIdeaComparer());
            }
        }

        /// <summary>
        /// Profile form of the in-progress list: status "I", newest status_date first, with no row
        /// limit.
        /// </summary>
        public static IEnumerable<EntityIdea> GetAssignedResourceTrainingCurrentForProfil(int projectMemberId, IEnumerable<int> assignedResourceIds = null)
        {
            using (var service = new Socle.DistributedService.ResourceTrainingService())
            {
                var matchStatus = new List<string>() { "I" };
                return new List<EntityIdea>(GetAssignedResourceTraining(service, projectMemberId, matchStatus, assignedResourceIds, orderbyField: "status_date", orderByAscending: false)
                        .Select(dto => Services.ServicesIdea.Get(dto.ResourceId.Value))
                        .Where(x => x.ProjectId == BusinessCommon.CurrentProjectId))
                    .Distinct(new EntityIdeaComparer());
            }
        }
        /// <summary>
        /// retrieve the list of match status for a given resource training type
        /// </summary>
        /// <param name="resourceTrainingKind"> kind of status you're looking for </param>
        /// <returns> list of matching statuses </returns>
        public static List<String> GetStatusesList(ResourceTrainingKind resourceTrainingKind)
        {
            List<String> MatchStatus = new List<String>();

            switch (resourceTrainingKind)
            {
                case ResourceTrainingKind.Todo:
                    MatchStatus = new List<String>() { "C", "B", "T", "P", "F", "I", null, string.Empty, "ACCEPTED" };
                    break; 
                case ResourceTrainingKind.ToDoResAssigned:
                    MatchStatus = new List<String>() { null, string.Empty, "ACCEPTED" };
                    break;
                case  ResourceTrainingKind.Current:
                    MatchStatus.Add("I");
                    break;
                case  ResourceTrainingKind.Completed:
                    MatchStatus = new List<String>() { "C", "B", "T", "P", "F" };
                    break;
                case  ResourceTrainingKind.AllPlanned:
                    // AllPlanned is the not-started codes plus in progress, without the finished
                    // ones.
                    MatchStatus = new List<String>() { null, string.Empty, "ACCEPTED", "I" };
                    break;
                case  ResourceTrainingKind.Archived:
                    MatchStatus = new List<String>() { "archived" };
                    break;

            }
            return MatchStatus;
        }
        
        /// <summary>
        /// get a list of assigned resource training according to some criteria 
        /// </summary>
        public static IEnumerable<EntityIdea> GetAssignedResourceTrainingDoneForProfil(int projectMemberId, IEnumerable<int> assignedResourceIds = null)
        {
            // Queries the service directly instead of going through GetAssignedResourceTraining,
            // so no access filter runs. Finished records come newest status_date first, are loaded
            // as ideas, are limited to the current project and are deduplicated.
            using (var service = new Socle.DistributedService.ResourceTrainingService())
            {
                var matchStatus = new List<string>() { "C", "B", "T", "P", "F" };
                var query = service.SearchResourceTraining(new Socle.Contract.ResourceTrainingBlock.ResourceTrainingSearchDTO()
                {
                    ProjectMemberId = projectMemberId,
                    IsExcluded = false,
                    MatchStatus = matchStatus,
                    Ascending = false,
                    SortingPropertyName = "status_date"
                });
                return query
                        .Select(x => x.ResourceId.Value)
                        .Select(x => Services.ServicesIdea.Get(x))
                        .Where(x => x.ProjectId == BusinessCommon.CurrentProjectId)
                    .Distinct(new EntityIdeaComparer());
            }
        }
        
        /// <summary>
        /// Finds the portal resource that matches the hub resource in the current project. It then
        /// checks whether the member's record with no event for that resource has a successful
        /// status.
        /// </summary>
        public static bool IsSuccessedOnHub(int hubResourceId, int projectMemberId, int? sessionId = -1)
        {
            EntityIdea portalResource = Business.BusinessResource.GetLearnResource(hubResourceId, BusinessCommon.CurrentProjectId);
            // This lookup uses event 0, so only the member's record with no session is checked.
            EntityIdeaAsgn _iA = BusinessAssignedResource.Get(projectMemberId, portalResource.IdeaId);

            if (_iA != null && BusinessScorm.IsSuccessed(_iA.Status))
            {
                return true;
            }

            return false;
        }
    }
}
