/*
 * Handles actions through static calls that mostly pass straight to ServicesEmpAction, adding
 * trace-log entries on delete, enable, create and update. Save is the one method with real logic.
 * It turns the editor's posted values into numbers and a destination string, and creates the
 * action first when it has no id. It then reloads the action, overwrites its fields and stores it
 * with Update. Last it writes subject and body translations and replaces the list destinations and
 * the extra e-mail recipients, all keyed on the saved action's id.
 */
using Entities;
using System;
using kernel.Enums;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Services;
using Models.Areas.BackOffice.EditorFor;

namespace Business
{
    public class BusinessAction
    {
        public static List<EntityEmpLogMail> GetHistory(int RowCount, int ActionId)
        {
            return ServicesEmpAction.GetHistory(RowCount, ActionId);
        }
        public static EntityEmpLogMail GetEMP_LogMail(int Id)
        {
            return ServicesEmpAction.GetEMP_LogMail(Id);
        }

        public static List<EntityEmpTemplate> GetRootTemplateTree(int projectId)
        {
            return ServicesEmpAction.GetRootTemplateTree(projectId);
        }

        public static List<EntityEmpAction> GeAnimationPlanRootActionTree(int animationPlanId)
        {
            return ServicesEmpAction.GeAnimationPlanRootActionTree(animationPlanId);
        }

        /// <summary>
        /// Gets an action by its Id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static EntityEmpAction  Get(int id)
        {
            return ServicesEmpAction.Get(id);
        }

        public static EntityEmpAction GetByExtId(string ext_id)
        {
            return ServicesEmpAction.GetByExtId(ext_id);
        }

        public static EntityEmpAction GetByParent(int parentActionId, int plannificationId)
        {
            return ServicesEmpAction.GetByParent(parentActionId,plannificationId);
        }

        /// <summary>
        /// Delete an action
        /// </summary>
        /// <param name="id"></param>
        /// <returns> true if the deletion succeeded</returns>
        public static bool Delete(int id)
        {
            // The action is read before it is dropped so that its label can still go to the trace
            // log once the row is gone.
            var o = Get(id);
            var result = ServicesEmpAction.Drop(id);
            if (result)
                new TraceLogManager("deleted", "action", id, new { o.Label });
            return result;
        }

        /// <summary>
        /// Enable or disable an action
        /// </summary>
        /// <param name="action"></param>
        /// <param name="value"></param>
        /// <returns> true if the update succeeded</returns>
        public static bool Enable(EntityEmpAction action, bool value)
        {
            action.IsActive = value;
            // Any non-negative row count counts as success, so an update that touches zero rows
            // still logs and returns true.
            if (ServicesEmpAction.Update(action) >= 0)
            {
                new TraceLogManager("enabled", "action", action.ActionId, new { action.Label });
                return true;
            }
            return false;
        }

        /// <summary>
        /// Create an Action
        /// </summary>
        /// <returns></returns>
        public static EntityEmpAction CreateForPlannification(int PlannificationId, int CondDelta, string DestId, string Label, string Descr, string Subject, string Body, int AuthorId, int ProjectId, int? parentSystemId)
        {
            return ServicesEmpAction.Create(PlannificationId, CondDelta, DestId, Label, Descr, Subject, Body, AuthorId, ProjectId, parentSystemId);
        }

        /// <summary>
        /// update the EmpAction
        /// </summary>
        /// <param name="action"></param>
        /// <returns>the number of row edited</returns>
        public static int Update(Entities.EntityEmpAction action)
        {
            return ServicesEmpAction.Update(action);
        }

        public static List<int> GetDestination(int actionId)
        {
            return ServicesEmpAction.GetDestination(actionId);
        }

        public static void AddDestination(int ListId, int actionId)
        {
            ServicesEmpAction.AddDestination(ListId, actionId);
        }

        public static void RemoveDestination(int ListId, int actionId)
        {
            ServicesEmpAction.RemoveDestination(ListId, actionId);
        }

        public static List<string> GetDestinationExtra(int actionId)
        {
            return ServicesEmpAction.GetDestinationExtra(actionId);
        }

        public static void AddDestinationExtra(int MemberId, int actionId)
        {
            ServicesEmpAction.AddDestinationExtra(MemberId, actionId);
        }

        public static void RemoveDestinationExtra(int MemberId, int actionId)
        {
            ServicesEmpAction.RemoveDestinationExtra(MemberId, actionId);
        }

        public static void RemoveDestinationExtra(int actionId)
        {
            ServicesEmpAction.RemoveDestinationExtra(actionId);
        }

        public static EntityEmpAction Save(EditorForAction editor, HttpRequestBase request)
        {
            EntityEmpAction action = null;
            var member = BusinessCommon.CurrentPMember.PMemberId;
            var destId = string.Empty;
            var kind = 0;
            // Each selected destination kind is a number and the numbers are summed, so selections
            // "1" and "4" give 5 before the cast below; a non-numeric entry makes int.Parse throw.
            if (editor.DestinationKind?.Values is List<string>)
            {
                editor.DestinationKind?.Values.ForEach(x => kind += int.Parse(x));
            }
            if (editor.tActionDest?.Values is List<string>)
            {
                // Selected destination ids become one comma-separated string, e.g. "3" and "7"
                // give "3,7"; it stays empty when nothing is selected.
                destId = string.Join(",", editor.tActionDest?.Values);
            }
            var status = 0;
            // Status selections are summed the same way as the destination kinds above.
            if (editor.DestinationStatus?.Values is List<string>)
            {
                editor.DestinationStatus?.Values.ForEach(x => status += int.Parse(x));
            }
            int condDelta;
            // An absent or non-numeric delta leaves condDelta at 0.
            int.TryParse(editor.CondDelta?.Value, out condDelta);

            // An editor with no action, or with an action whose ActionId is 0, means a new action
            // must be created.
            bool createAction = editor.Action == null || editor.Action.ActionId == 0;

            if (editor != null)
            {
                /*
                * we create the action with default values that will be changed when we save
                */
                if (createAction)
                {
                    // A new action is first stored with the raw posted values so that it gets an
                    // id; its creation is logged here, which is why the later "updated" entry is
                    // skipped for it.
                    action = CreateForPlannification(editor.PlannificationId, condDelta, destId, editor.Label?.Value, editor.Description?.Value, editor.Subject?.Value, editor.Body?.Value, BusinessCommon.CurrentPMember.PMemberId, BusinessCommon.CurrentProjectId, null);
                    new TraceLogManager("created", "action", action.ActionId, new { action?.Label });
                }
                else
                {
                    action = editor.Action;
                }
                /*
                * then we upate the action with the correct values
                */
                editor.Action = Get(action.ActionId);
                editor.Action.Label = editor?.Label?.Value;
                editor.Action.Description = editor?.Description?.Value;
                editor.Action.Subject = editor?.Subject?.Value;
                editor.Action.Body = editor?.Body?.Value;
                editor.Action.DestinationKind = (AnimationPlanDestinationKind)kind;
                editor.Action.DestinationStatus = (ResourceTrainingStatus)status;
                // An empty selection keeps the stored DestinationId instead of clearing it.
                if (!string.IsNullOrWhiteSpace(destId))
                {
                    editor.Action.DestinationId = destId;
                }
                // A missing or empty ExternalId keeps the stored ExtId.
                if (!string.IsNullOrWhiteSpace(editor?.ExternalId?.Value))
                {
                    editor.Action.ExtId = editor?.ExternalId?.Value;
                }
                editor.Action.CondDelta = condDelta;
                // The before/after choice sets the sign: "0" turns a delta of 5 into -5, "-1"
                // zeroes it, and any other value keeps it positive.
                if(editor.tActionBeforeAfter?.Value == "0")
                {
                    editor.Action.CondDelta = -1 * editor.Action.CondDelta;
                }
                else if(editor.tActionBeforeAfter?.Value == "-1")
                {
                    editor.Action.CondDelta = 0;
                }
                // A missing DateOrder leaves VarRef null.
                editor.Action.VarRef = editor.DateOrder?.Value;
                // For these two date orders the reference date comes from CondRef and the delta is
                // dropped; an unparseable date leaves DateTime.MinValue in CondRef. Every other
                // date order clears CondRef.
                if (editor.DateOrder != null && editor.DateOrder.Value != null && (editor.DateOrder.Value.Equals("digitalspecific")||editor.DateOrder.Value.Equals("sessionspecific")))
                {
                    DateTime CondRef;
                    DateTime.TryParse(editor.CondRef.Value, out CondRef);
                    editor.Action.CondRef = CondRef;
                    editor.Action.CondDelta = 0;
                }
                else
                {
                    editor.Action.CondRef = null;
                }
                // The fields are stored before the translations and destinations are written;
                // those steps use only the action's id.
                Update(editor.Action);
                // New actions were already logged as created, so only edits get an "updated"
                // entry.
                if (!createAction)
                {
                    new TraceLogManager("updated", "action", action.ActionId, new { action.Label });
                }
                /*
                 * Save all the translations
                 */
                BusinessTranslations.Save(request,(lng, value) => AddSubjectTranslation(lng, value, editor.Action.ActionId), (lng, value) => AddBodyTranslation(lng, value, editor.Action.ActionId));
                /*
                 * Managed destinations
                 */
                GetDestination(action.ActionId).ForEach(x => RemoveDestination(x, action.ActionId));
                // Every list destination was removed just above, so the posted selection replaces
                // the stored one rather than adding to it.
                if (editor.tActionDest?.Values is List<string>)
                {
                    editor.tActionDest?.Values.ForEach(x => AddDestination(int.Parse(x), action.ActionId));
                }
                // Stored extra recipients are e-mail addresses; each is mapped to the current
                // project's member id so it can be removed, and an address with no matching member
                // stays in place.
                foreach (var x in GetDestinationExtra(action.ActionId))
                {
                    var m = ServicesMember.GetByEmail(x);
                    if (m != null)
                    {
                        RemoveDestinationExtra(ServicesMember.GetProjectMemberId(BusinessCommon.CurrentProjectId, m.MemberId), action.ActionId);
                    }
                }
                // tActionDestExtra is assumed non-null; entries are split on commas and trimmed,
                // so "a@x, b@x" looks up "b@x".
                if (!String.IsNullOrEmpty(editor.tActionDestExtra.Value))
                {
                    foreach (var x in editor.tActionDestExtra.Value.Split(','))
                    {
                        // Addresses with no matching member are skipped without error.
                        var m = ServicesMember.GetByEmail(x.Trim());
                        if (m != null)
                        {
                            AddDestinationExtra(ServicesMember.GetProjectMemberId(BusinessCommon.CurrentProjectId, m.MemberId), action.ActionId);
                        }
                    }
                }
            }
            return editor.Action;
        }

        public static string GetTranslatedSubject(string Lng, int actionId)
        {
            return ServicesEmpAction.GetTranslatedSubject(Lng, actionId);
        }

        public static string GetTranslatedBody(string Lng, int actionId)
        {
            return ServicesEmpAction.GetTranslatedBody(Lng, actionId);
        }

        public static int AddSubjectTranslation(string Lng, string SubjectTranslation, int actionId)
        {
            return ServicesEmpAction.AddSubjectTranslation(Lng, SubjectTranslation, actionId);
        }

        public static int AddBodyTranslation(string Lng, string BodyTranslation, int actionId)
        {
            return ServicesEmpAction.AddBodyTranslation(Lng, BodyTranslation, actionId);
        }

        public static IEnumerable<int> GetIdsForEmailSystem()
        {
            return ServicesEmpAction.GetIdsForEmailSystem();
        }
    }
}
