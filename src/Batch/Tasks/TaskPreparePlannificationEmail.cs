/*
 * Queues animation-plan and newsletter emails from a batch run. Execute can throttle itself
 * through a timestamp file, then runs the animation-plan pass and the newsletter pass, in that
 * order. The animation pass walks each emailable action and resolves its plannification. For idea
 * resources it picks a send date and a recipient set from the action's VarRef and from sessions,
 * registrations or assignments. Those recipients are deduplicated, checked for access and passed
 * to BusinessAnimationPlanLogMail.PrepareEmail in parallel. The newsletter pass takes the enabled
 * actions due today and passes their group and extra recipients to
 * BusinessNewsLetters.PrepareEmail one at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Entities;
using EntityEmpAction = Entities.EntityEmpAction;
using EntityEmpPlannification = Entities.EntityEmpPlannification;
using mltctrl;
using kernel;
using Business;
using kernel.Enums;
using System.Globalization;
using System.IO;

namespace Business.Batch.Tasks
{
    public static class TaskPreparePlannificationEmail
    {
        /// <summary>
        /// Returns the same log it receives. With force true, both passes always run. With force
        /// false, they run only when the timestamp file is missing or older than 15 minutes; in
        /// that case the file is rewritten first, so another call within the next 15 minutes skips.
        /// </summary>
        public static BatchLog Execute(BatchLog log, bool force = true)
        {

            if (force == false)
            {

                // The file holds the last launch time as yyyy-MM-dd HH:mm. A null result is
                // treated as no previous launch and forces a run.
                string colonneCArg = Utils.GetTextFromFile(CfgVar.LastLaunchPlannification);

                DateTime colonneCDate = DateTime.Now;
                if (colonneCArg != null)
                {
                    // Line breaks are stripped before parsing. Content in any other format makes
                    // ParseExact throw a FormatException, and nothing in Execute catches it.
                    colonneCDate =  DateTime.ParseExact(colonneCArg.Replace("\n", ""),"yyyy-MM-dd HH:mm" ,CultureInfo.InvariantCulture);
                }
                // Example: the last launch is recorded at 08:00. At 08:10 the check is false and
                // nothing runs; at 08:16 it is true. Because only minutes are stored, the window
                // counts from the start of the recorded minute.
                if (colonneCArg == null || colonneCDate.AddMinutes(15) < DateTime.Now)
                {
                    force = true;
                }

                if (force)
                {
                    FileInfo fileInfo = new FileInfo(CfgVar.LastLaunchPlannification);
                    // Creates the containing folder when needed, so the first write does not fail
                    // on a missing directory.
                    fileInfo.Directory.Create();

                    // The timestamp is written before the passes run. The window therefore starts
                    // at launch time, not at completion, and a run whose passes fail still counts
                    // as a launch.
                    File.WriteAllText(fileInfo.FullName, DateTime.Now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture));
                }
            }



            if (force)
            {
                log.DisableMail();
                log.AddSubRepositoryLog("plannificationEmail");
                // Animation-plan emails are prepared before newsletters. Each pass catches its own
                // errors per action, so a failure in one pass does not stop the other.
                PrepareAnimationPlanEmail(log);
                PrepareNewsletterEmail(log);
            }
            return log;
        }

        public static void PrepareAnimationPlanEmail(BatchLog log)
        {
            // Each action is handled in its own try block. An exception while loading, resolving
            // or sending for one action is logged with its id, and the loop moves on to the next
            // action.
            foreach (int actionId in BusinessAction.GetIdsForEmailSystem())
            {
                try
                {
                    EntityEmpAction action = BusinessAction.Get(actionId);
                    EntityEmpPlannification plannification = BusinessAnimationPlan.Get(action.PlannificationId);

                    // Only plannifications whose object type is "idea" are processed, compared
                    // case-insensitively and ignoring surrounding spaces. A null type yields null
                    // here and is skipped.
                    if (plannification.ObjectType?.ToLower().Trim() == "idea")
                    {
                        EntityIdea resource = BusinessResource.Get(plannification.ObjectId, true);

                        log.Append("Start action " + action.Label + " for resource (" + resource.IdeaId + ") " + resource.Title, LogLevel.Debug);

                        ProcessResource(resource, action, plannification);
                    }

                }
                catch (Exception ex)
                {
                    log.Catch(ex, "whilte preparing animation plan email for action " + actionId);
                }
            }
        }

        public static void PrepareNewsletterEmail(BatchLog log)
        {
            foreach(EntityEmpAction entityAction in BusinessNewsLetters.GetEnabledActions)
            {
                try
                {
                    // CondRef carries the newsletter's send day, and only its date part is
                    // compared. An action set for any time today is therefore passed on by every
                    // run that day, and an action without a CondRef is never passed on.
                    if(entityAction.CondRef.HasValue && entityAction.CondRef.Value.Date == DateTime.Now.Date)
                    {
                        log.Append("action " + entityAction.ExtId + " is the right day", LogLevel.Debug);

                        List<int> destinationProjectMembers = new List<int>();

                        destinationProjectMembers.AddRange(GetGroupAndExtraProjectMembers(entityAction));

                        // DateTime.Now is passed as the send date, so the date check in the
                        // private overload always passes here. The real day filter is the CondRef
                        // test above.
                        PrepareNewsletterEmail(destinationProjectMembers, DateTime.Now, entityAction);


                    }

                }catch(Exception ex)
                {
                    // The null-conditional keeps the log call itself from throwing when the
                    // enumerated action is null.
                    log.Catch(ex, "while preparing newsletter email for action " + entityAction?.ActionId);
                }


            }
        }
        /// <summary>
        /// Récuperer les projectmemberId 
        /// </summary>
        /// <param name="resource"></param>
        /// <param name="action"></param>
        private static void ProcessResource(EntityIdea resource, EntityEmpAction action, EntityEmpPlannification plannification)


        {
            // directDate is used only by the "specific" cases. Those send on the action's fixed
            // CondRef date instead of a date derived from the session or resource.
            DateTime? dateToSend = null;
            DateTime? directDate = null;
            if (action.CondRef.HasValue)
            {
                directDate = action.CondRef.Value;
            }

            List<int> projectMembers = new List<int>();

            // Synchronous resources are handled per session, each with its own date, recipients
            // and send call. Other resources get a single send built from the resource and its
            // assignments.
            if (BusinessResource.IsSynchrounous(resource))
            {
                var sessions = BusinessEvent.GetResourcesSessions(resource.IdeaId);

                foreach (var session in sessions)
                {
                    // Both values are reset for every session, so one session's recipients or date
                    // never carry into the next.
                    projectMembers = new List<int>();
                    dateToSend = null;
                    // A VarRef not listed here leaves dateToSend null and the list empty, so the
                    // send step does nothing for that session.
                    switch (action.VarRef)
                    {
                        case "sessioncdate":
                            // Example: CondDelta -2 and a session created Monday 10:00 give
                            // Saturday 10:00 of the week before. Negative deltas send before the
                            // reference date, positive ones after it.
                            dateToSend = session.CreationDate.AddDays(action.CondDelta);
                            projectMembers.AddRange(GetGroupAndExtraProjectMembers(action));
                            break;
                        case "sessionenddate":
                            dateToSend = session.EndDate.AddDays(action.CondDelta);
                            projectMembers.AddRange(GetGroupAndExtraProjectMembers(action));
                            projectMembers.AddRange(GetProjectMembersByRegistrations(action, resource, session, null));
                            break;
                        case "sessionregistrationdate":
                            // The send date is now, so the date gate always passes.
                            // GetProjectMembersByRegistrations decides who is due today by each
                            // registration's creation day plus the delta.
                            dateToSend = DateTime.Now;
                            projectMembers.AddRange(GetProjectMembersByRegistrations(action, resource, session, action.CondDelta));
                            break;
                        case "sessionspecific":
                            dateToSend = directDate;
                            projectMembers.AddRange(GetGroupAndExtraProjectMembers(action));
                            projectMembers.AddRange(GetProjectMembersByRegistrations(action, resource, session, null));
                            break;
                        case "sessionstartdate":
                            dateToSend = session.StartDate.AddDays(action.CondDelta);
                            projectMembers.AddRange(GetGroupAndExtraProjectMembers(action));
                            projectMembers.AddRange(GetProjectMembersByRegistrations(action, resource, session, null));
                            break;
                    }
                    // The session's MessageId is passed on as the session id for the prepared
                    // mail.
                    PrepareAnimationPlanEmail(projectMembers, dateToSend, plannification, action, session.MessageId);
                }
            }
            else
            {
                switch (action.VarRef)
                {
                    case "digitalcdate":
                        dateToSend = resource.CreationDate.AddDays(action.CondDelta);
                        projectMembers.AddRange(GetGroupAndExtraProjectMembers(action));
                        break;
                    case "digitalassignationdate":
                        // As with registrations, the date is now. The real timing filter is
                        // applied in GetProjectMembersByAssignation, through whichever delta
                        // argument is given: assignment, completion or target date.
                        dateToSend = DateTime.Now;
                        projectMembers.AddRange(GetProjectMembersByAssignation(action, resource, action.CondDelta, null));
                        break;
                    case "digitalcompletiondate":
                        dateToSend = DateTime.Now;
                        projectMembers.AddRange(GetProjectMembersByAssignation(action, resource, null, action.CondDelta));
                        break;
                    case "digitalspecific":
                        dateToSend = directDate;
                        projectMembers.AddRange(GetGroupAndExtraProjectMembers(action));
                        projectMembers.AddRange(GetProjectMembersByAssignation(action, resource, null, null));
                        break;
                    case "digitaltargetdate":
                        dateToSend = DateTime.Now;
                        projectMembers.AddRange(GetProjectMembersByAssignation(action, resource, null, null, action.CondDelta));
                        break;
                }
                PrepareAnimationPlanEmail(projectMembers, dateToSend, plannification, action);
            }
        }

        /// <summary>
        /// Deduplicates first, because recipients gathered from groups, extra recipients,
        /// registrations and assignments can overlap. Nothing is sent unless the current time falls
        /// within one day after dateToSend. Each member with access to the plannification's object
        /// gets a PrepareEmail call on the thread pool. WaitAll blocks until all calls finish and
        /// rethrows failures as an AggregateException, which the public overload's per-action catch
        /// logs.
        /// </summary>
        private static void PrepareAnimationPlanEmail(List<int> projectMembers, DateTime? dateToSend, EntityEmpPlannification plannification, EntityEmpAction action, int? sessionId = null)
        {
            projectMembers = projectMembers.Distinct().ToList();

            if (dateToSend.HasValue && IsBetweenRangeDate(dateToSend.Value))
            {
                List<Task> tasks = new List<Task>();
                foreach (int projectMemberId in projectMembers)
                {
                    if (BusinessProjectMember.HasAccesToResourceId(plannification.ObjectId, projectMemberId))
                    {
                        // The foreach variable is a new variable on each iteration, so each lambda
                        // sends to its own member id.
                        tasks.Add(Task.Run(() => BusinessAnimationPlanLogMail.PrepareEmail(action.ActionId, plannification.PlannificationId, projectMemberId, true, sessionId)));
                    }
                }

                Task.WaitAll(tasks.ToArray());
            }
        }
        

        /// <summary>
        /// Unlike the animation overload, there is no one-day window: any send date up to today
        /// passes, and mails are prepared one after another. dateToSend must not be null, because
        /// .Value is read directly.
        /// </summary>
        private static void PrepareNewsletterEmail(List<int> projectMembers, DateTime? dateToSend, EntityEmpAction action)
        {
            projectMembers = projectMembers.Distinct().ToList();

            if (dateToSend.Value.Date <= DateTime.Now.Date)
            {

                foreach (int projectMemberId in projectMembers)
                {

                    BusinessNewsLetters.PrepareEmail(action.ActionId ,projectMemberId);
                }
            }
        }

        /// <summary>
        /// Extrait les ids projectmembers des groupes et des destinataires libre de l'action
        /// </summary>
        /// <param name="action"></param>
        /// <returns></returns>
        private static List<int> GetGroupAndExtraProjectMembers(EntityEmpAction action)
        {
            // Extra recipients come first, then the members of each destination list. The result
            // may hold duplicates, which the send methods remove.
            List<int> projectMembers = new List<int>();
            projectMembers.AddRange(Services.ServicesEmpAction.GetDestinationExtraProjectMemberId(action.ActionId));
            List<int> destinationListIds = Services.ServicesEmpAction.GetDestination(action.ActionId);
            foreach (int listId in destinationListIds)
            {
                // Non-positive list ids are skipped and never resolved to members.
                if (listId > 0)
                {
                    projectMembers.AddRange(BusinessList.GetProjectMembers(listId, null).Select(x => x.PMemberId));
                }
            }
            return projectMembers;
        }
        private static List<int> GetProjectMembersByRegistrations(EntityEmpAction action, EntityIdea resource, EntityMessage session, int? deltaRegistrationDate)
        {

            List<int> projectMembers = new List<int>();

            // Without a delta, the recipients are every registration of the session whose status
            // matches a DestinationKind flag. With a delta, registrations are fetched per session
            // and resource, and kept only when they were created delta days before today.
            if (!deltaRegistrationDate.HasValue)
            {
                if (action.DestinationKind.HasFlag(AnimationPlanDestinationKind.RegisterChoiceAccepted))
                {
                    projectMembers.AddRange(BusinessEvent.GetRegistrationList(session.MessageId, "ACCEPTED").Select(x => x.PMemberId).ToList());
                }
                if (action.DestinationKind.HasFlag(AnimationPlanDestinationKind.RegisterStatePending))
                {
                    // RegisterStatePending maps to an empty status string, while
                    // RegisterStateWaiting below maps to both PENDING and PENDINGDEC.
                    projectMembers.AddRange(BusinessEvent.GetRegistrationList(session.MessageId, string.Empty).Select(x => x.PMemberId).ToList());
                }
                if (action.DestinationKind.HasFlag(AnimationPlanDestinationKind.RegisterChoiceRefused))
                {
                    projectMembers.AddRange(BusinessEvent.GetRegistrationList(session.MessageId, "REFUSED").Select(x => x.PMemberId).ToList());
                }
                if (action.DestinationKind.HasFlag(AnimationPlanDestinationKind.RegisterStateWaiting))
                {
                    projectMembers.AddRange(BusinessEvent.GetRegistrationList(session.MessageId, "PENDING").Select(x => x.PMemberId).ToList());
                    projectMembers.AddRange(BusinessEvent.GetRegistrationList(session.MessageId, "PENDINGDEC").Select(x => x.PMemberId).ToList());
                }
            }
            else
            {
                List<EntityEventRegistration> registrations = new List<EntityEventRegistration>();
                if (action.DestinationKind.HasFlag(AnimationPlanDestinationKind.RegisterChoiceAccepted))
                {
                    registrations.AddRange(BusinessEvent.GetEventRegistrationList(session.MessageId,resource.IdeaId, "ACCEPTED"));
                }
                if (action.DestinationKind.HasFlag(AnimationPlanDestinationKind.RegisterStatePending))
                {
                    registrations.AddRange(BusinessEvent.GetEventRegistrationList(session.MessageId, resource.IdeaId, string.Empty));
                }
                if (action.DestinationKind.HasFlag(AnimationPlanDestinationKind.RegisterChoiceRefused))
                {
                    registrations.AddRange(BusinessEvent.GetEventRegistrationList(session.MessageId, resource.IdeaId, "REFUSED"));
                }
                if (action.DestinationKind.HasFlag(AnimationPlanDestinationKind.RegisterStateWaiting))
                {
                    registrations.AddRange(BusinessEvent.GetEventRegistrationList(session.MessageId, resource.IdeaId, "PENDING"));
                    registrations.AddRange(BusinessEvent.GetEventRegistrationList(session.MessageId, resource.IdeaId, "PENDINGDEC"));
                }

                if (registrations.Any())
                {

                    // Example: a registration created on Monday, at any hour, with delta 3 matches
                    // only on Thursday; runs on other days drop it.
                    registrations = registrations.Where(x => x._CreationDate.Value.Date.AddDays(deltaRegistrationDate.Value) == DateTime.Now.Date).ToList();

                    projectMembers.AddRange(registrations.Select(x => x.ProjectMemberId));
                }

            }
            return projectMembers;
        }

        private static List<int> GetProjectMembersByAssignation(EntityEmpAction action, EntityIdea resource, int? deltaCreationDate, int? deltaStatusDate, int? deltaTargetDate = null)
        {
            List<int> projectMembers = new List<int>();

            // The DestinationStatus flags select assignees by status first, and the delta
            // arguments then narrow that set by date.
            var assignates = BusinessAssignedResource.AssignedProjectMembers(resource.IdeaId, true);

            List<Socle.Contract.ResourceTrainingBlock.ShortResourceTrainingForProjectMemberDTO> filteredAssignates = new List<Socle.Contract.ResourceTrainingBlock.ShortResourceTrainingForProjectMemberDTO>();

            if (action.DestinationStatus.HasFlag(ResourceTrainingStatus.Completed))
            {
                // The flags are checked independently, and each matching flag appends its own
                // selection. Repeats are removed later by the send step.
                filteredAssignates.AddRange(assignates.Where(x => BusinessScorm.IsCompleted(x.Status)).ToList());
            }

            if (action.DestinationStatus.HasFlag(ResourceTrainingStatus.Incompleted))
            {
                // A status of exactly "I" counts as incomplete, while a blank status counts as not
                // started.
                filteredAssignates.AddRange(assignates.Where(x => !string.IsNullOrWhiteSpace(x.Status) && x.Status == "I").ToList());
            }

            if (action.DestinationStatus.HasFlag(ResourceTrainingStatus.NotStarted))
            {
                filteredAssignates.AddRange(assignates.Where(x => string.IsNullOrWhiteSpace(x.Status)).ToList());
            }

            if (deltaCreationDate.HasValue)
            {
                // The assign date keeps its time of day. With delta 7 and an assignment on Monday
                // 09:00, the member qualifies from the next Monday 09:00 until Tuesday 09:00.
                filteredAssignates = filteredAssignates.Where(x => x.AssignDate.HasValue && IsBetweenRangeDate(x.AssignDate.Value.AddDays(deltaCreationDate.Value))).ToList();
            }

            if (deltaStatusDate.HasValue)
            {
                filteredAssignates = assignates.Where(x => BusinessScorm.IsCompleted(x.Status)).ToList();

                // The status date is cut to midnight before the delta is added. With delta 2 and a
                // completion on Monday at any hour, the window runs from Wednesday 00:00 to
                // Thursday 00:00.
                filteredAssignates = filteredAssignates.Where(x => x.StatusDate.HasValue && IsBetweenRangeDate(x.StatusDate.Value.Date.AddDays(deltaStatusDate.Value))).ToList();
            }

            if (deltaTargetDate.HasValue)
            {
                // The target date is also cut to midnight. With delta -7 and a target on Friday,
                // the window runs for one day from the previous Friday at 00:00.
                filteredAssignates = filteredAssignates.Where(x => x.TargetDate.HasValue && IsBetweenRangeDate(x.TargetDate.Value.Date.AddDays(deltaTargetDate.Value))).ToList();
            }

            return filteredAssignates.Select(x => x.ProjectMemberId.Value).ToList();
        }

        /// <summary>
        /// True when date is at or before now and now is at or before date plus one day, both ends
        /// inclusive. Example: for Monday 10:00 it returns true from Monday 10:00 through Tuesday
        /// 10:00 and false outside that span. A null date returns false.
        /// </summary>
        private static bool IsBetweenRangeDate(DateTime? date)
        {
            if (date.HasValue && DateTime.Now >= date.Value)
            {
                if (date.Value.AddDays(1) >= DateTime.Now)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
