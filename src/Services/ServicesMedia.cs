using System.Collections.Generic;
using Entities;
using kernel.Enums;

namespace Services
{
    /// <summary>
    /// Media (SCORM packages, iframes, uploaded iframe packages) of the project members (Media).
    /// </summary>
    public static class ServicesMedia
    {
        const string Select = "select m.media_id as id, m.name, m.kind, m.pm_id as project_member_id, m.path, m.relational_id from Media m ";

        public static EntityMedia MediaGet(int mediaId) => Db.First<EntityMedia>(Select + "where m.media_id = @mediaId", new { mediaId });

        /// <summary>The media of that kind made for the object (course parameter) by the project member.</summary>
        public static EntityMedia MediaGet(int relationalId, int projectMemberId, MediaKind kind) =>
            Db.First<EntityMedia>(Select + "where m.relational_id = @relationalId and m.pm_id = @projectMemberId and m.kind = @kind order by m.media_id desc",
                new { relationalId, projectMemberId, kind = (int)kind });

        /// <summary>The media of that kind, of the project member when given.</summary>
        public static List<EntityMedia> MediaGetAll(int? projectMemberId, MediaKind kind) =>
            Db.Query<EntityMedia>(Select + "where m.kind = @kind and (@projectMemberId::int is null or m.pm_id = @projectMemberId) order by m.media_id",
                new { projectMemberId, kind = (int)kind });
    }
}
