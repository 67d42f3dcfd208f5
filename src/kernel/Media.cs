using Entities;
using Services;

namespace kernel
{
    /// <summary>
    /// Media (SCORM packages, iframes, uploaded iframe packages) of the project members.
    /// </summary>
    public static class Media
    {
        public static class MediaServices
        {
            /// <summary>Inserts the media (or updates it when it has an id) and returns its id.</summary>
            public static int MediaSave(EntityMedia media)
            {
                var values = new { media.Id, media.Name, Kind = (int)media.Kind, media.ProjectMemberId, media.Path, media.RelationalId };
                if (media.Id.HasValue && media.Id.Value > 0)
                {
                    Db.Execute("update Media set name = @Name, kind = @Kind, pm_id = @ProjectMemberId, path = @Path, relational_id = @RelationalId where media_id = @Id", values);
                    return media.Id.Value;
                }
                return Db.Scalar<int>("insert into Media (name, kind, pm_id, path, relational_id) values (@Name, @Kind, @ProjectMemberId, @Path, @RelationalId) returning media_id", values);
            }
        }
    }
}
