/*
 * Reads a single badge award by its id, returning its member, badge, badge scale and creation
 * date.
 */
using Entities;

namespace Services
{
    /// <summary>
    /// Badges won by members (MemberBadge).
    /// </summary>
    public static class ServicesMemberBadge
    {
        public static EntityMemberBadge Get(int memberBadgeId) =>
            Db.First<EntityMemberBadge>("select member_badge_id, member_id, badge_id, badge_scale_id, cdate as creation_date from MemberBadge where member_badge_id = @memberBadgeId",
                new { memberBadgeId });
    }
}
