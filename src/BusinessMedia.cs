/*
 * Thin pass-through to ServicesMedia: a lookup by media id, a lookup by course parameter, project
 * member and kind, and a list by optional project member and kind.
 */
using System.Collections.Generic;
using Entities;
using kernel.Enums;
using Services;

namespace Business
{
    public class BusinessMedia
    {
        public static EntityMedia Get(int mediaId)
        {
            return ServicesMedia.MediaGet(mediaId);
        }

        public static List<EntityMedia> GetAll(int? projectMemberId, MediaKind kind)
        {
            return ServicesMedia.MediaGetAll(projectMemberId, kind);
        }

        public static EntityMedia Get(int courseParamId, int projectMemberId, MediaKind kind)
        {
            return ServicesMedia.MediaGet(courseParamId, projectMemberId, kind);
        }
    }
}
