/*
 * Stores one recommendation row and returns the id the database generates for it; the caller
 * supplies every column, including the read flag and date.
 */
using System;

namespace Services
{
    /// <summary>
    /// Recommendations of an object (an idea) from one project member to another.
    /// </summary>
    public static class ServicesRecommendation
    {
        /// <summary>
        /// objectId is bound as a number here, while ServicesRecommendationLib reads it back as
        /// text.
        /// </summary>
        public static int Create(int projectMemberIdFrom, int projectMemberIdTo, string objectType, int objectId, string content, bool isRead, DateTime creationDate) =>
            Db.Scalar<int>("insert into Recommendation (object_id, object_type, pmemberidfrom, pmemberidto, content, is_read, cdate) " +
                "values (@objectId, @objectType, @projectMemberIdFrom, @projectMemberIdTo, @content, @isRead, @creationDate) returning recommendation_id",
                new { projectMemberIdFrom, projectMemberIdTo, objectType, objectId, content, isRead, creationDate });
    }
}
