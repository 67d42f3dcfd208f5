/*
 * Reads recommendation rows filtered by recipient or sender, newest first by creation date. Every
 * query shares one column list that renames columns to the entity's property names and casts
 * object_id to text, so the entity receives it as a string although callers filter with an integer
 * id. The lookups differ only in whether they filter on the recipient or the sender and whether
 * they also filter on the object id and type.
 */
using System.Collections.Generic;
using Entities;

namespace Services
{
    /// <summary>
    /// Reading recommendations: received by or sent by a project member.
    /// </summary>
    public static class ServicesRecommendationLib
    {
        const string Select =
            "select r.recommendation_id, r.object_id::text as object_id, r.object_type, r.pmemberidfrom as project_member_id_from, " +
            "r.pmemberidto as project_member_id_to, r.content, r.is_read, r.cdate as creation_date from Recommendation r";

        /// <summary>Recommendations of the object received by the project member.</summary>
        public static List<EntityRecommendation> Get(int projectMemberIdTo, int objectId, string objectType) =>
            Db.Query<EntityRecommendation>(Select + " where r.pmemberidto = @projectMemberIdTo and r.object_id = @objectId and r.object_type = @objectType order by r.cdate desc",
                new { projectMemberIdTo, objectId, objectType });

        /// <summary>Recommendations of the object sent by the project member.</summary>
        public static List<EntityRecommendation> RecommendationBy(int projectMemberIdFrom, int objectId, string objectType) =>
            Db.Query<EntityRecommendation>(Select + " where r.pmemberidfrom = @projectMemberIdFrom and r.object_id = @objectId and r.object_type = @objectType order by r.cdate desc",
                new { projectMemberIdFrom, objectId, objectType });

        /// <summary>
        /// Unlike Get, returns every recommendation the member received, whatever its object or
        /// type.
        /// </summary>
        public static List<EntityRecommendation> RecommendationReceivedBy(int projectMemberIdTo) =>
            Db.Query<EntityRecommendation>(Select + " where r.pmemberidto = @projectMemberIdTo order by r.cdate desc", new { projectMemberIdTo });
    }
}
