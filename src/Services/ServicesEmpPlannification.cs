/*
 * Manages animation plans in EMP_Plannification. Each plan is tied to an object by (object_id,
 * object_type), and the model plans are flagged is_system. Lookups share Select, which renames
 * cdate to creation_date and reads is_system as a boolean; Create reads the new row back through
 * Get. Drop removes each action of the plan through ServicesEmpAction.Drop before deleting the
 * plan row, so the actions' recipients and translations go with it.
 */
using System.Collections.Generic;
using Entities;

namespace Services
{
    /// <summary>
    /// Animation plans (table EMP_Plannification): a set of e-mail actions attached to an object (a resource).
    /// </summary>
    public static class ServicesEmpPlannification
    {
        const string Select =
            "select plannification_id, object_id, object_type, label, description, author_id, project_id, is_system <> 0 as is_system, ext_id, cdate as creation_date from EMP_Plannification ";

        public static EntityEmpPlannification Get(int plannificationId)
        {
            return Db.First<EntityEmpPlannification>(Select + "where plannification_id = @plannificationId", new { plannificationId });
        }

        public static EntityEmpPlannification GetByExtId(int projectId, string extId)
        {
            return Db.First<EntityEmpPlannification>(Select + "where project_id = @projectId and ext_id = @extId", new { projectId, extId });
        }

        public static List<EntityEmpPlannification> GetAllPlannifications(int projectId)
        {
            return Db.Query<EntityEmpPlannification>(Select + "where project_id = @projectId order by label", new { projectId });
        }

        /// <summary>
        /// The model plans of the project (system plans), the ones that are copied onto resources.
        /// </summary>
        public static List<EntityEmpPlannification> GetPlannificationsForDuplication(int projectId)
        {
            // is_system <> 0 selects the model plans; the per-object plans have it at 0.
            return Db.Query<EntityEmpPlannification>(Select + "where project_id = @projectId and is_system <> 0 order by label", new { projectId });
        }

        /// <summary>
        /// The plan attached to the object, or null.
        /// </summary>
        public static EntityEmpPlannification PlannificationExists(int objectId, string objectType)
        {
            // When the object has several plans, the first row is a non-system plan if one exists
            // (is_system 0 sorts first), and among those the one with the highest id.
            return Db.First<EntityEmpPlannification>(Select + "where object_id = @objectId and object_type = @objectType order by is_system, plannification_id desc",
                new { objectId, objectType });
        }

        public static EntityEmpPlannification Create(int objectId, string objectType, string label, string description, int authorId, int projectId, bool isSystem)
        {
            // isSystem is stored as 1 or 0. ext_id is not set at creation; only Update writes it.
            int plannificationId = Db.Scalar<int>("insert into EMP_Plannification (object_id, object_type, label, description, author_id, project_id, is_system) " +
                "values (@objectId, @objectType, @label, @description, @authorId, @projectId, @system) returning plannification_id",
                new { objectId, objectType, label, description, authorId, projectId, system = isSystem ? 1 : 0 });
            return Get(plannificationId);
        }

        public static int Update(EntityEmpPlannification plannification)
        {
            // Only label, description and ext_id change; the object, author, project and system
            // flag stay as created. Returns the affected row count.
            return Db.Execute("update EMP_Plannification set label = @Label, description = @Description, ext_id = @ExtId where plannification_id = @PlannificationId",
                new { plannification.Label, plannification.Description, plannification.ExtId, plannification.PlannificationId });
        }

        /// <summary>
        /// Deletes the plan with its actions.
        /// </summary>
        public static bool Drop(int plannificationId)
        {
            // Action ids are read first. Each action is then dropped separately, so its link and
            // translation rows are cleared and its child copies detached.
            foreach (int actionId in Db.Query<int>("select action_id from EMP_Action where plannification_id = @plannificationId", new { plannificationId }))
            {
                ServicesEmpAction.Drop(actionId);
            }
            // True only if the plan row existed; a plan with no actions and no row returns false.
            return Db.Execute("delete from EMP_Plannification where plannification_id = @plannificationId", new { plannificationId }) > 0;
        }
    }
}
