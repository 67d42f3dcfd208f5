/*
 * Data access for the e-mail actions of animation plans: CRUD on EMP_Action, the two recipient
 * link tables (list ids and project-member ids), per-language subject and body rows, and the
 * EMP_LogMail history. Reads share the Select column list, and Create reads the new row back
 * through Get. Drop clears every dependent table and detaches child copies before removing the
 * action. ServicesEmpPlannification.Drop calls it for each action of a plan. Translations here are
 * upserts keyed on (action_id, lng) in dedicated tables, unlike ServicesEmail, which goes through
 * LngStore.
 */
using System;
using System.Collections.Generic;
using Entities;

namespace Services
{
    /// <summary>
    /// The e-mail actions of the animation plans (table EMP_Action), their recipients (EMP_ActionDestination: lists,
    /// EMP_ActionDestinationExtra: project members), translations (EMP_ActionSubject, EMP_ActionBody) and sent mails (EMP_LogMail).
    /// </summary>
    public static class ServicesEmpAction
    {
        /// <summary>
        /// The trailing space lets callers append a where clause directly. is_active &lt;&gt; 0
        /// reads the stored integer as a boolean.
        /// </summary>
        const string Select =
            "select action_id, plannification_id, template_id, parent_id, cond_delta, cond_ref, var_ref, destination_id, destination_kind, " +
            "destination_status, label, description, subject, body, author_id, project_id, ext_id, is_active <> 0 as is_active, update_date " +
            "from EMP_Action ";

        public static EntityEmpAction Get(int id)
        {
            return Db.First<EntityEmpAction>(Select + "where action_id = @id", new { id });
        }

        public static EntityEmpAction GetByExtId(string extId)
        {
            // ext_id is matched across all projects here, unlike
            // ServicesEmpPlannification.GetByExtId, which also filters by project.
            return Db.First<EntityEmpAction>(Select + "where ext_id = @extId", new { extId });
        }

        /// <summary>
        /// The copy of the action parentActionId made into the plan plannificationId, or null.
        /// </summary>
        public static EntityEmpAction GetByParent(int parentActionId, int plannificationId)
        {
            // Drop clears parent_id on copies when their source action is dropped, so such a copy
            // is no longer found by this lookup.
            return Db.First<EntityEmpAction>(Select + "where parent_id = @parentActionId and plannification_id = @plannificationId",
                new { parentActionId, plannificationId });
        }

        public static List<EntityEmpAction> GeAnimationPlanRootActionTree(int animationPlanId)
        {
            // Returns every action of the plan as one flat list, ordered by cond_delta, with
            // action_id breaking ties between equal deltas.
            return Db.Query<EntityEmpAction>(Select + "where plannification_id = @animationPlanId order by cond_delta, action_id", new { animationPlanId });
        }

        public static List<EntityEmpTemplate> GetRootTemplateTree(int projectId)
        {
            // Reads EMP_Template directly with the same columns as ServicesEmpTemplate.Select and
            // returns all of the project's templates, sorted by label.
            return Db.Query<EntityEmpTemplate>("select template_id, project_id, author_id, label, description, subject, body, ext_id from EMP_Template " +
                "where project_id = @projectId order by label", new { projectId });
        }

        /// <summary>
        /// The active actions of the plans attached to resources, which the mail batch processes.
        /// </summary>
        public static IEnumerable<int> GetIdsForEmailSystem()
        {
            // The join to the plan keeps only active actions of non-system plans whose
            // object_type, trimmed and lower-cased, is 'idea'. The model plans flagged is_system
            // are therefore never picked for sending.
            return Db.Query<int>("select a.action_id from EMP_Action a join EMP_Plannification p on p.plannification_id = a.plannification_id " +
                "where a.is_active <> 0 and p.is_system = 0 and lower(trim(p.object_type)) = 'idea' order by a.action_id");
        }

        public static EntityEmpAction Create(int plannificationId, int condDelta, string destinationId, string label, string description, string subject,
            string body, int authorId, int projectId, int? parentId)
        {
            // cond_ref, var_ref, destination kind and status, ext_id and is_active are not set by
            // this insert; Update sets them. update_date takes the database's now().
            int actionId = Db.Scalar<int>("insert into EMP_Action (plannification_id, cond_delta, destination_id, label, description, subject, body, " +
                "author_id, project_id, parent_id, update_date) values (@plannificationId, @condDelta, @destinationId, @label, @description, @subject, @body, " +
                "@authorId, @projectId, @parentId, now()) returning action_id",
                new { plannificationId, condDelta, destinationId, label, description, subject, body, authorId, projectId, parentId });
            return Get(actionId);
        }

        public static int Update(EntityEmpAction action)
        {
            // Plan, template, parent, author and project are not changed here. DestinationKind and
            // DestinationStatus go through Convert.ToInt32, so they are bound as integers.
            // IsActive is stored as 1 or 0.
            return Db.Execute("update EMP_Action set cond_delta = @CondDelta, cond_ref = @CondRef, var_ref = @VarRef, destination_id = @DestinationId, " +
                "destination_kind = @DestinationKind, destination_status = @DestinationStatus, label = @Label, description = @Description, " +
                "subject = @Subject, body = @Body, ext_id = @ExtId, is_active = case when @IsActive then 1 else 0 end, update_date = @UpdateDate " +
                "where action_id = @ActionId",
                new
                {
                    action.CondDelta, action.CondRef, action.VarRef, action.DestinationId, DestinationKind = Convert.ToInt32(action.DestinationKind),
                    DestinationStatus = Convert.ToInt32(action.DestinationStatus), action.Label, action.Description, action.Subject, action.Body,
                    action.ExtId, action.IsActive, UpdateDate = (DateTime?)action.UpdateDate ?? DateTime.Now, action.ActionId
                });
        }

        public static bool Drop(int id)
        {
            // A single batch deletes from both recipient tables and both translation tables, then
            // sets parent_id to null on copies so they remain as standalone actions. EMP_LogMail
            // rows for the action are not deleted.
            Db.Execute("delete from EMP_ActionDestination where action_id = @id; delete from EMP_ActionDestinationExtra where action_id = @id; " +
                "delete from EMP_ActionSubject where action_id = @id; delete from EMP_ActionBody where action_id = @id; " +
                "update EMP_Action set parent_id = null where parent_id = @id", new { id });
            // Returns true only when the action row itself existed; the cleanup statements run
            // either way.
            return Db.Execute("delete from EMP_Action where action_id = @id", new { id }) > 0;
        }

        public static List<int> GetDestination(int actionId)
        {
            return Db.Query<int>("select list_id from EMP_ActionDestination where action_id = @actionId order by list_id", new { actionId });
        }

        public static void AddDestination(int listId, int actionId)
        {
            // The argument order is (listId, actionId), the reverse of the column order. A
            // conflicting insert is skipped instead of raising an error, so adding the same link
            // twice has no effect.
            Db.Execute("insert into EMP_ActionDestination (action_id, list_id) values (@actionId, @listId) on conflict do nothing", new { actionId, listId });
        }

        public static void RemoveDestination(int listId, int actionId)
        {
            Db.Execute("delete from EMP_ActionDestination where action_id = @actionId and list_id = @listId", new { actionId, listId });
        }

        /// <summary>
        /// The e-mail addresses of the free recipients of the action.
        /// </summary>
        public static List<string> GetDestinationExtra(int actionId)
        {
            // Follows the link row to the project member and then to the member. Links whose
            // project member or member row is missing drop out of the inner joins, so fewer
            // addresses than links can come back.
            return Db.Query<string>("select m.email from EMP_ActionDestinationExtra d join ProjectMember pm on pm.pm_id = d.pm_id " +
                "join Member m on m.member_id = pm.member_id where d.action_id = @actionId order by m.email", new { actionId });
        }

        public static List<int> GetDestinationExtraProjectMemberId(int actionId)
        {
            // Returns the raw project-member ids, including any that GetDestinationExtra would
            // drop because of a missing member row.
            return Db.Query<int>("select pm_id from EMP_ActionDestinationExtra where action_id = @actionId order by pm_id", new { actionId });
        }

        public static void AddDestinationExtra(int projectMemberId, int actionId)
        {
            Db.Execute("insert into EMP_ActionDestinationExtra (action_id, pm_id) values (@actionId, @projectMemberId) on conflict do nothing",
                new { actionId, projectMemberId });
        }

        public static void RemoveDestinationExtra(int projectMemberId, int actionId)
        {
            Db.Execute("delete from EMP_ActionDestinationExtra where action_id = @actionId and pm_id = @projectMemberId", new { actionId, projectMemberId });
        }

        /// <summary>
        /// Removes every free recipient of the action in one statement, unlike the overload that
        /// removes a single one.
        /// </summary>
        public static void RemoveDestinationExtra(int actionId)
        {
            Db.Execute("delete from EMP_ActionDestinationExtra where action_id = @actionId", new { actionId });
        }

        public static string GetTranslatedSubject(string lng, int actionId)
        {
            // Matches the language exactly, with no fallback to the subject column of EMP_Action.
            return Db.First<string>("select subject from EMP_ActionSubject where action_id = @actionId and lng = @lng", new { actionId, lng });
        }

        public static string GetTranslatedBody(string lng, int actionId)
        {
            return Db.First<string>("select body from EMP_ActionBody where action_id = @actionId and lng = @lng", new { actionId, lng });
        }

        public static int AddSubjectTranslation(string lng, string translation, int actionId)
        {
            // Upserts on (action_id, lng): a second call for the same language replaces the text.
            // Returns the row count from Execute.
            return Db.Execute("insert into EMP_ActionSubject (action_id, lng, subject) values (@actionId, @lng, @translation) " +
                "on conflict (action_id, lng) do update set subject = excluded.subject", new { actionId, lng, translation });
        }

        public static int AddBodyTranslation(string lng, string translation, int actionId)
        {
            return Db.Execute("insert into EMP_ActionBody (action_id, lng, body) values (@actionId, @lng, @translation) " +
                "on conflict (action_id, lng) do update set body = excluded.body", new { actionId, lng, translation });
        }

        /// <summary>
        /// The last rowCount mails logged for the action, newest first.
        /// </summary>
        public static List<EntityEmpLogMail> GetHistory(int rowCount, int actionId)
        {
            // Reuses ServiceEmpLogMail.Select. id desc orders mails logged with the same cdate. A
            // rowCount of 0 returns an empty list.
            return Db.Query<EntityEmpLogMail>(ServiceEmpLogMail.Select + "where action_id = @actionId order by cdate desc, id desc limit @rowCount",
                new { actionId, rowCount });
        }

        public static EntityEmpLogMail GetEMP_LogMail(int id)
        {
            // Looks up a single log row by its own id, not by action.
            return Db.First<EntityEmpLogMail>(ServiceEmpLogMail.Select + "where id = @id", new { id });
        }
    }
}
