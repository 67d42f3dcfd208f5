/*
 * Reads one badge level by id and inserts new levels; listing a badge's levels is done in
 * ServicesBadge.
 */
using Entities;

namespace Services
{
    /// <summary>
    /// The levels of a badge (table BadgeScale).
    /// </summary>
    public static class ServicesBadgeScale
    {
        public static EntityBadgeScale Get(int badgeScaleId)
        {
            return Db.First<EntityBadgeScale>("select * from BadgeScale where badge_scale_id = @badgeScaleId", new { badgeScaleId });
        }

        public static int Create(EntityBadgeScale scale)
        {
            // Returns the new badge_scale_id generated by the insert. Any id already on the passed
            // scale is not used.
            return Db.Scalar<int>("insert into BadgeScale (badge_id, scale_value_min, scale_value_max, css_class, scale_label) " +
                "values (@BadgeId, @Scale_Value_Min, @Scale_Value_Max, @CssClass, @Scale_Label) returning badge_scale_id",
                new { scale.BadgeId, scale.Scale_Value_Min, scale.Scale_Value_Max, scale.CssClass, scale.Scale_Label });
        }
    }
}
