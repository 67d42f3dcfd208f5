/*
 * One level of a badge: the CSS class and label for values between its minimum and maximum.
 */
namespace Entities
{
    public class EntityBadgeScale
    {
        public int BadgeScaleId { get; set; }
        public int BadgeId { get; set; }
        public string CssClass { get; set; }
        public string Scale_Label { get; set; }
        public int Scale_Value_Max { get; set; }
        public int Scale_Value_Min { get; set; }
    }
}
