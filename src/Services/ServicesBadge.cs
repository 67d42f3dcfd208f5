/*
 * Manages Badge rows, their translated label and description, and their scales. Every read goes
 * through Select, which swaps in the translation for the requested language and falls back to the
 * Badge columns otherwise. Translations are written and read one by one through LngStore under
 * Kind with fields "label" and "descr". Delete removes scales and translation rows before the
 * badge itself.
 */
using System.Collections.Generic;
using System.IO;
using Entities;

namespace Services
{
    /// <summary>
    /// Badges (table Badge) with their label and description translations and their scales.
    /// </summary>
    public static class ServicesBadge
    {
        /// <summary>
        /// Select and Delete spell 'badge' out in SQL, so they must stay equal to this value.
        /// </summary>
        const string Kind = "badge";

        static string Select(string where) =>
            "select b.badge_id, coalesce(nullif(tl.value, ''), b.label) as label, " +
            "coalesce(nullif(td.value, ''), b.description) as description, b.verb, b.object_type, b.tag_id, b.ext_id, b.consumer_id, " +
            "b.illustration, b.illustration as image_src, b.cdate as creation_date from Badge b " +
            "left join ObjectLng tl on tl.kind = 'badge' and tl.object_id = b.badge_id and tl.field = 'label' and tl.lng = @lng " +
            "left join ObjectLng td on td.kind = 'badge' and td.object_id = b.badge_id and td.field = 'descr' and td.lng = @lng " + where;

        public static IEnumerable<EntityBadge> GetAll(string lng)
        {
            // A null lng becomes "" so @lng always has a value.
            return Db.Query<EntityBadge>(Select("order by b.badge_id"), new { lng = lng ?? string.Empty });
        }

        /// <summary>
        /// The badge, with label and description in the language when a translation exists.
        /// </summary>
        public static EntityBadge Get(int badgeId, string lng = "")
        {
            // With the default "" the joins only match translation rows stored for an empty
            // language, so usually the base label and description come back.
            return Db.First<EntityBadge>(Select("where b.badge_id = @badgeId"), new { badgeId, lng = lng ?? string.Empty });
        }

        public static EntityBadge GetByExtId(string extId)
        {
            // Lookup by external id always uses the base language.
            return Db.First<EntityBadge>(Select("where b.ext_id = @extId"), new { extId, lng = string.Empty });
        }

        public static EntityBadge Create(string verb, string label, string objectType)
        {
            // Only verb, label and object_type are set here; the badge is then re-read through
            // Get.
            int badgeId = Db.Scalar<int>("insert into Badge (verb, label, object_type) values (@verb, @label, @objectType) returning badge_id",
                new { verb, label, objectType });
            return Get(badgeId);
        }

        public static int Update(EntityBadge badge)
        {
            // illustration is not written here; SaveIllustration sets it. Returns the number of
            // rows updated.
            return Db.Execute("update Badge set label = @Label, description = @Description, verb = @Verb, object_type = @Object_Type, " +
                "tag_id = @TagId, ext_id = @ExtId, consumer_id = @ConsumerId where badge_id = @BadgeId",
                new { badge.Label, badge.Description, badge.Verb, badge.Object_Type, badge.TagId, badge.ExtId, badge.ConsumerId, badge.BadgeId });
        }

        public static bool Delete(int badgeId)
        {
            // Scales and translations are removed before the badge, so none are left keyed to a
            // missing badge_id.
            Db.Execute("delete from BadgeScale where badge_id = @badgeId", new { badgeId });
            Db.Execute("delete from ObjectLng where kind = 'badge' and object_id = @badgeId", new { badgeId });
            return Db.Execute("delete from Badge where badge_id = @badgeId", new { badgeId }) > 0;
        }

        public static bool AddTranslation(string lng, string translation, int badgeId)
        {
            // True when LngStore.Set returns a positive count.
            return LngStore.Set(Kind, "label", lng, translation, badgeId) > 0;
        }

        public static bool AddDescrTranslation(string lng, string translation, int badgeId)
        {
            return LngStore.Set(Kind, "descr", lng, translation, badgeId) > 0;
        }

        public static string GetTranslatedLabel(string lng, int badgeId)
        {
            return LngStore.Get(Kind, "label", lng, badgeId);
        }

        public static string GetTranslatedDescr(string lng, int badgeId)
        {
            return LngStore.Get(Kind, "descr", lng, badgeId);
        }

        /// <summary>
        /// Records the uploaded image (its file name) as the badge's illustration and returns that name.
        /// </summary>
        public static string SaveIllustration(string path, int badgeId, int consumerId)
        {
            string fileName = Path.GetFileName((path ?? string.Empty).Replace('\\', '/'));
            Db.Execute("update Badge set illustration = @fileName, consumer_id = @consumerId where badge_id = @badgeId", new { fileName, consumerId, badgeId });
            return fileName;
        }

        public static List<EntityBadgeScale> BadgeScaleGetList(int badgeId)
        {
            // Levels come back in ascending scale_value_min order.
            return Db.Query<EntityBadgeScale>("select * from BadgeScale where badge_id = @badgeId order by scale_value_min", new { badgeId });
        }
    }
}
