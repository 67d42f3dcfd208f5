/*
 * Manages experience point rules, each giving points for a verb on an object type, along with
 * their translated labels and descriptions. Create inserts only the verb, label and object type,
 * then reloads the full row through Get. The other columns are left to the table until Update
 * writes them. Translations go through LngStore under the kind ExperiencePoint, with the fields
 * label and descr.
 */
using Entities;

namespace Services
{
    /// <summary>
    /// Experience points won for an action (verb) on an object type (ExperiencePoint).
    /// </summary>
    public static class ServicesExperiencePoint
    {
        const string Select = "select e.experience_point_id, e.verb, e.object_type, e.label, e.description, e.points, e.tag_id, e.consumer_id, e.ext_id from ExperiencePoint e ";

        public static EntityExperiencePoint Get(int id) => Db.First<EntityExperiencePoint>(Select + "where e.experience_point_id = @id", new { id });

        public static EntityExperiencePoint GetByExtId(string extId) => Db.First<EntityExperiencePoint>(Select + "where e.ext_id = @extId", new { extId });

        public static EntityExperiencePoint Create(string verb, string label, string objectType) =>
            Get(Db.Scalar<int>("insert into ExperiencePoint (verb, label, object_type) values (@verb, @label, @objectType) returning experience_point_id",
                new { verb, label, objectType }));

        /// <summary>
        /// Every editable column is overwritten from the entity, so the caller must load the row
        /// first or any field it did not set is written as it stands.
        /// </summary>
        public static void Update(EntityExperiencePoint experiencePoint) =>
            Db.Execute("update ExperiencePoint set verb = @Verb, object_type = @ObjectType, label = @Label, description = @Description, points = @Points, " +
                "tag_id = @TagId, consumer_id = @ConsumerId, ext_id = @ExtId where experience_point_id = @ExperiencePointId", experiencePoint);

        public static bool Delete(int id)
        {
            // Translations are removed before the row so no ObjectLng entry keeps pointing at a
            // deleted id; the return value reflects only the ExperiencePoint delete.
            Db.Execute("delete from ObjectLng where kind = 'ExperiencePoint' and object_id = @id", new { id });
            return Db.Execute("delete from ExperiencePoint where experience_point_id = @id", new { id }) > 0;
        }

        public static int AddTranslation(string lng, string value, int id) => LngStore.Set("ExperiencePoint", "label", lng, value, id);

        public static int AddDescrTranslation(string lng, string value, int id) => LngStore.Set("ExperiencePoint", "descr", lng, value, id);

        public static string GetTranslatedLabel(string lng, int id) => LngStore.Get("ExperiencePoint", "label", lng, id);

        public static string GetTranslatedDescr(string lng, int id) => LngStore.Get("ExperiencePoint", "descr", lng, id);
    }
}
