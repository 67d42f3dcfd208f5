/*
 * Wraps the plannification service for a project's animation plans: it looks plans up by id,
 * project, resource or external id, deletes them and saves them from a back-office editor, writing
 * a trace log entry for each create, update or successful delete. Duplication copies a source plan
 * onto a resource's own plan. The resource plan is found or created, and the source's root action
 * tree is filtered to session-date or digital-date actions depending on whether the resource is
 * synchronous. Each kept action is matched to an earlier copy by parent id, or created, and then
 * overwritten from the source. Its destinations and extra recipients are then replaced, and an
 * empty subject translation is added per configured language.
 */
using Entities;
using Models.Areas.BackOffice.EditorFor;
using Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace Business
{
    /// <summary>
    /// Class about AnimationPlan Data
    /// </summary>
    public static class BusinessAnimationPlan
    {
        /// <summary>
        /// Get the list of Plannification to display on animation plan duplication popup.
        /// </summary>
        /// <param name="projectId">the id of the project</param>
        public static List<EntityEmpPlannification> GetPlannificationsForDuplication(int projectId)
        {
            return Services.ServicesEmpPlannification.GetPlannificationsForDuplication(projectId);
        }
        /// <summary>
        /// Return true if deleted
        /// </summary>
        public static bool Delete(int id)
        {
            // The plan is read before the drop so its label is still available for the trace log
            // entry once the row is gone.
            EntityEmpPlannification plan = Get(id);
            bool delete = Services.ServicesEmpPlannification.Drop(id);
            if (delete)
            {
                new TraceLogManager(TraceLogActionType.deleted, TraceLogObjectType.animationplan, id, new { plan.Label });
            }
            return delete;
        }
        /// <summary>
        /// Return a plannification for a resource(idea)
        /// </summary>
        public static EntityEmpPlannification GetForResource(int resourceId)
        {
            // The lookup uses object type "idea" with the resource id; DuppAnimationPlan and
            // DuppAnimation treat a null result as the resource having no plan yet.
            return ServicesEmpPlannification.PlannificationExists(resourceId, "idea");
        }

        /// <summary>
        /// Return the list of all animations plan for a project 
        /// </summary>
        /// <param name="projectId">the project id</param>
        public static List<EntityEmpPlannification> GetAllPlannifications(int projectId)
        {
            return Services.ServicesEmpPlannification.GetAllPlannifications(projectId);

        }
        /// <summary>
        /// Return one animation
        /// </summary>
        /// <param name="plannificationId">the animation plan id</param>
        public static EntityEmpPlannification Get(int plannificationId)
        {
            return ServicesEmpPlannification.Get(plannificationId);

        }
        /// <summary>
        /// Return one animation by externalId
        /// </summary>
        /// <param name="projectId">the project id of BO</param>
        /// <param name="extId">external Id to check</param>
        public static EntityEmpPlannification GetByExtId(int projectId, string extId)
        {
            // The external id is trimmed before lookup; a null id stays null through the ?.
            // operator.
            return Services.ServicesEmpPlannification.GetByExtId(projectId, extId?.Trim());

        }
        /// <summary>
        /// This method checks if an animation with the same id already exist
        /// Returns TRUE if the an animation already exist
        /// </summary>
        public static bool Exist(int plannificationId, string externalId)
        {
            // The lookup is scoped to the current project, not a passed project id. A match counts
            // only when it belongs to another plan: saving plan 12 with its own external id
            // returns false, while plan 12 reusing the id held by plan 15 returns true.
            EntityEmpPlannification resourceExist = Services.ServicesEmpPlannification.GetByExtId(BusinessCommon.CurrentProjectId, externalId);
            if (resourceExist != null && resourceExist.PlannificationId != plannificationId)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// This method update an animation
        /// </summary>
        public static EntityEmpPlannification Save(EditorForPlannification editor, HttpRequestBase request, int projectId = 0, int? projectMemberId = null)
        {

            EntityEmpPlannification entity = null;
            // A plan counts as new when there is no editor, no loaded plan, or a plan id of 0.
            bool isNew = editor == null || editor.Plannification == null || editor.Plannification.PlannificationId == 0;

            // A projectId of 0 and a missing projectMemberId both fall back to the current project
            // and current project member.
            if (projectId == 0)
                projectId = BusinessCommon.CurrentProjectId;
            if (!projectMemberId.HasValue)
                projectMemberId = BusinessCommon.CurrentPMember.PMemberId;

            if (editor != null)
            {
                if (isNew)
                {
                    // New plans are created with object id 1, object type "idea" and true in the
                    // position DuppAnimation fills with isSystem, using the untrimmed label and
                    // description; the trimmed values are written by the update below.
                    entity = Services.ServicesEmpPlannification.Create(1, "idea", editor.Label.Value, editor.Description.Value, projectMemberId.Value, projectId, true);
                    new TraceLogManager(TraceLogActionType.created, TraceLogObjectType.animationplan, entity.PlannificationId, new { entity.Label });
                }
                else
                {
                    entity = editor.Plannification;
                }

                // The plan is reloaded by id so the following assignments land on the stored
                // record, for both new and existing plans.
                editor.Plannification = Get(entity.PlannificationId); ;
                editor.Plannification.Label = editor.Label?.Value?.Trim();
                // A missing description becomes an empty string, while a missing label stays null.
                editor.Plannification.Description = editor.Description?.Value?.Trim() ?? string.Empty;

                // The external id is only overwritten when a non-blank value is posted; a blank
                // field keeps the stored one.
                if (!string.IsNullOrWhiteSpace(editor.ExternalId?.Value?.Trim()))
                {
                    editor.Plannification.ExtId = editor.ExternalId?.Value?.Trim();
                }

                // This single update persists label, description and external id for both
                // branches.
                Services.ServicesEmpPlannification.Update(editor.Plannification);

                // Only existing plans are logged as updated, since new ones were already logged as
                // created.
                if (!isNew)
                    new TraceLogManager(TraceLogActionType.updated, TraceLogObjectType.animationplan, entity.PlannificationId, new { entity.Label });
            }

            return editor.Plannification;
        }

        /// <summary>
        /// Duplicate a plan to a resource that has none yet
        /// </summary>
        /// <returns>always -1</returns>
        public static int DuppAnimationPlan(int portalProjectMemberId, int projectId, int resourceId, int id, bool isSystem)
        {
            // Only a resource with no plan yet gets a copy, with its actions active; an existing
            // plan is left untouched, and the result is -1 either way.
            var planExist = BusinessAnimationPlan.GetForResource(resourceId);
            if (planExist == null)
                DuppAnimation(portalProjectMemberId, projectId, resourceId, id, isSystem, true);

            return -1;
        }


        /// <summary>
        /// Duplicate a plan to a resource or update if already exist
        /// </summary>
        /// <returns>plannification id of the duplicated plannification</returns>
        public static int DupplicateOrUpdateAnimationPlan(int portalProjectMemberId, int projectId, int resourceId, int id, bool isSystem)
        {
            // Copies with actions active; when the resource already has a plan, its copied actions
            // are refreshed from the source and that plan's id is returned.
            return DuppAnimation(portalProjectMemberId, projectId, resourceId, id, isSystem, true);
        }

        /// <summary>
        /// Copies the actions of plan id onto the plan of resource resourceId. The resource plan is
        /// reused if present, or created with the source's label and description, so repeated calls
        /// converge on one plan per resource.
        /// </summary>
        private static int DuppAnimation(int projectMemberId, int projectId, int resourceId, int id, bool isSystem, bool isActive = false)
        {
            EntityEmpPlannification plan = Get(id);
            EntityIdea resource = BusinessResource.Get(resourceId, true);
            EntityEmpPlannification _resourcePlan = GetForResource(resourceId);
            if (_resourcePlan == null)
                _resourcePlan = ServicesEmpPlannification.Create(resourceId, "idea", plan.Label, plan.Description, projectMemberId, projectId, isSystem);

            // Only the source plan's root action tree is considered.
            List<EntityEmpAction> actions = BusinessAction.GeAnimationPlanRootActionTree(plan.PlannificationId);

            #region Filter actions that concerns digital's or session's dates only

            // Synchronous resources keep actions whose VarRef contains a session date variable
            // name; others keep those containing a digital one. Actions with a blank VarRef are
            // dropped in both cases, so a source with only blank VarRefs copies nothing.
            if (BusinessResource.IsSynchrounous(resource))
                actions = actions.Where(x => string.IsNullOrWhiteSpace(x.VarRef) == false && (
                   x.VarRef.Contains("sessionspecific")
                   || x.VarRef.Contains("sessioncdate")
                   || x.VarRef.Contains("sessionstartdate")
                   || x.VarRef.Contains("sessionenddate")
                   || x.VarRef.Contains("sessionregistrationdate")))
                   .ToList();
            else
                actions = actions.Where(x => string.IsNullOrWhiteSpace(x.VarRef) == false && (
                    x.VarRef.Contains("digitalspecific")
                    || x.VarRef.Contains("digitalcdate")
                    || x.VarRef.Contains("digitalassignationdate")
                    || x.VarRef.Contains("digitalcompletiondate")
                    || x.VarRef.Contains("digitaltargetdate")))
                    .ToList();
            #endregion


            foreach (EntityEmpAction action in actions)
            {

                int condDelta = action.CondDelta;
                DateTime? condRef = action.CondRef;

                string destinations = action.DestinationId;
                // Extra recipients are read from the source action before the copy's lists are
                // cleared below.
                var destinationsExtra = BusinessAction.GetDestinationExtra(action.ActionId);

                string label = action.Label;
                string description = action.Description;

                string subject = action.Subject;
                string body = action.Body;

                string varRef = action.VarRef;


                //reuse the action already duplicated from this one, if any
                EntityEmpAction newAction = BusinessAction.GetByParent(action.ActionId, _resourcePlan.PlannificationId);

                // A fresh copy records action.ActionId as its parent, which is what lets
                // GetByParent find it on the next duplication.
                if (newAction == null)
                    newAction = BusinessAction.CreateForPlannification(_resourcePlan.PlannificationId, condDelta, destinations,
                    label, description, subject, body, projectMemberId, projectId, action.ActionId);


                // Fields are assigned even on a fresh create, because the create call takes no
                // destination kind, status, condition reference, VarRef or active flag.
                newAction.Label = action.Label;
                newAction.Description = action.Description;
                newAction.Subject = action.Subject;
                newAction.CondDelta = action.CondDelta;
                newAction.DestinationKind = action.DestinationKind;
                newAction.DestinationStatus = action.DestinationStatus;
                newAction.CondRef = condRef;
                newAction.VarRef = varRef;
                // isActive comes from the caller; both public entry points pass true, while the
                // parameter defaults to false.
                newAction.IsActive = isActive;
                newAction.Body = body;

                newAction.UpdateDate = DateTime.Now;
                // END UPDATE EMP_Action


                BusinessAction.Update(newAction);

                // UPDATE EMP_ActionDestination

                //first remove destinations
                BusinessAction.GetDestination(newAction.ActionId).ForEach(x => BusinessAction.RemoveDestination(x, newAction.ActionId));

                //then add duplicate list
                string[] destinationsList = destinations.Split(',');
                // Destinations are rebuilt from the source's comma list after all existing ones
                // were removed, skipping "-1"; for example "3,-1,7" adds 3 and 7.
                foreach (string destination in destinationsList)
                {
                    if (destination != "-1")
                    {
                        int desId;
                        int.TryParse(destination, out desId);
                        BusinessAction.AddDestination(desId, newAction.ActionId);
                    }
                }

                // END UPDATE EMP_ActionDestination

                // UPDATE EMP_ActionDestinationExtra

                //first remove destinations 
                var sqlDestinationsExtraRemove = string.Format("DELETE FROM dbo.EMP_ActionDestinationExtra WHERE [dbo].[EMP_ActionDestinationExtra].[action_id] = {0}", newAction.ActionId);
                // Clearing every extra recipient first makes the copy's list match the source
                // instead of growing across repeated duplications.
                BusinessCommon.ExecuteNonQuery(sqlDestinationsExtraRemove);

                //then add destinations source
                foreach (string destinationExtra in destinationsExtra)
                {
                    // Addresses with no matching member are skipped without error.
                    var member = ServicesMember.GetByEmail(destinationExtra);
                    if (member == null)
                        continue;
                    // Extra recipients are resolved by e-mail to a project member of the
                    // projectId argument.
                    BusinessAction.AddDestinationExtra(ServicesMember.GetProjectMemberId(projectId, member.MemberId), newAction.ActionId);
                }

                // END UPDATE EMP_ActionDestinationExtra

                // UPDATE EMP_ActionSubject
                foreach (KeyValuePair<string, string> translationLng in BusinessCommon.GetTranslationsLanguagesFromConfig(true))
                {
                    // An empty subject translation is added for every language returned by
                    // GetTranslationsLanguagesFromConfig(true).
                    var lng = translationLng.Key;
                    BusinessAction.AddSubjectTranslation(lng, string.Empty, newAction.ActionId);
                }
                // END UPDATE EMP_ActionSubject

            }
            // The target plan's id is returned whether it was found or created.
            return _resourcePlan.PlannificationId;
        }
    }
}
