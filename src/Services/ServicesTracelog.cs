using System.Collections.Generic;
using System.Linq;
using Entities;

namespace Services
{
    /// <summary>
    /// The activity trace (verb on an object by a member), and the badges and experience points it earns.
    /// </summary>
    public static class ServicesTracelog
    {
        const string Select =
            "select t.tracelog_id as id, t.project_id, coalesce(t.pm_id, 0) as project_member_id, t.verb, t.object as object_type, t.object_id, t.json, " +
            "t.cdate as creation_date from TraceLog t";

        public static EntityTraceLog Get(int id) => Db.First<EntityTraceLog>(Select + " where t.tracelog_id = @id", new { id });

        public static int Send(int memberId, int consumerId, int projectId, string verb, string objectType, int objectId, string json, string extra) =>
            Db.Scalar<int>("insert into TraceLog (member_id, pm_id, consumer_id, project_id, verb, object, object_id, json, extra) values (@memberId, " +
                "(select pm_id from ProjectMember where member_id = @memberId and project_id = @projectId), @consumerId, @projectId, @verb, @objectType, @objectId, @json, @extra) " +
                "returning tracelog_id", new { memberId, consumerId, projectId, verb, objectType, objectId, json, extra });

        /// <summary>Latest distinct ideas (or every trace when distinctIdeas is false) on which the verb was done in the project.</summary>
        public static List<EntityTraceLog> GetIdeasByVerbs(int projectId, string verb, bool distinctIdeas, int count) =>
            Db.Query<EntityTraceLog>("select * from (" + (distinctIdeas ? Select.Replace("select ", "select distinct on (t.object_id) ") : Select) +
                " where t.project_id = @projectId and t.verb = @verb and t.object = 'idea'" + (distinctIdeas ? " order by t.object_id, t.cdate desc" : "") +
                ") x order by x.creation_date desc limit case when @count > 0 then @count end", new { projectId, verb, count });

        public static List<EntityTraceLog> GetProjectMemberHistorical(int projectMemberId) =>
            Db.Query<EntityTraceLog>(Select + " where t.pm_id = @projectMemberId order by t.cdate desc", new { projectMemberId });

        public static List<EntityTraceLog> GetByVerbsAndObject(int projectId, string verb, string objectType, int objectId, int count) =>
            Db.Query<EntityTraceLog>(Select + " where t.project_id = @projectId and t.verb = @verb and t.object = @objectType and t.object_id = @objectId " +
                "order by t.cdate desc limit case when @count > 0 then @count end", new { projectId, verb, objectType, objectId, count });

        public static int GetCountByVerbsAndObject(int projectId, string verb, string objectType, int objectId) =>
            Db.Scalar<int>("select count(*)::int from TraceLog where project_id = @projectId and verb = @verb and object = @objectType and object_id = @objectId",
                new { projectId, verb, objectType, objectId });

        /// <summary>
        /// For each badge of the verb and object type, gives the member, once, the level (BadgeScale) that the number of objects so
        /// traced in the project (this one and the others, each counted once) reaches; a newly won level is added to the project
        /// member's "NewBadge" property for display.
        /// </summary>
        public static void UpdateBadges(string verb, string objectType, int objectId, int projectId, int projectMemberId, int memberId, int consumerId)
        {
            var won = Db.Query<int>("insert into MemberBadge (member_id, badge_id, badge_scale_id) select @memberId, b.badge_id, s.badge_scale_id " +
                "from (select 1 + count(distinct object_id) filter (where object_id <> @objectId) as n from TraceLog where member_id = @memberId " +
                "and project_id = @projectId and verb = @verb and object = @objectType) c cross join Badge b join BadgeScale s on s.badge_id = b.badge_id " +
                "where b.verb = @verb and b.object_type = @objectType and (b.consumer_id is null or b.consumer_id = @consumerId) " +
                "and c.n >= s.scale_value_min and (s.scale_value_max is null or c.n <= s.scale_value_max) on conflict do nothing returning member_badge_id",
                new { verb, objectType, objectId, projectId, consumerId, memberId });
            foreach (var memberBadgeId in won)
            {
                var shown = ServicesPMember.GetExtProp("NewBadge", projectMemberId);
                ServicesPMember.SetExtProp("NewBadge", string.IsNullOrEmpty(shown) ? memberBadgeId.ToString() : shown + "," + memberBadgeId, projectMemberId);
            }
        }

        /// <summary>Gives the member, once per object, the experience points of the verb on the object type.</summary>
        public static void UpdateExperiencePoint(int consumerId, string verb, string objectType, int memberId, int projectId, int objectId) =>
            Db.Execute("insert into MemberExperiencePoint (member_id, project_id, consumer_id, experience_point_id, object_id) " +
                "select @memberId, @projectId, @consumerId, e.experience_point_id, @objectId from ExperiencePoint e where e.verb = @verb and e.object_type = @objectType " +
                "and (e.consumer_id is null or e.consumer_id = @consumerId) on conflict do nothing",
                new { consumerId, verb, objectType, memberId, projectId, objectId });
    }
}
