/*
 * Links a member to a badge and a badge scale by their ids.
 */
namespace Entities
{
    public class EntityMemberBadge
    {
        public int MemberId { get; set; }
        public int BadgeId { get; set; }
        public int BadgeScaleId { get; set; }
    }
}
