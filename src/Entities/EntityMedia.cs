/*
 * Describes a stored media item: name, kind, path, owning project member and an optional related
 * id. Id is nullable and the five-argument constructor does not set it, so a newly built item has
 * a null Id until it is assigned.
 */
using kernel.Enums;

namespace Entities
{
    public class EntityMedia
    {
        public EntityMedia()
        {
        }

        public EntityMedia(string name, MediaKind kind, int projectMemberId, string path, int? relationalId)
        {
            Name = name;
            Kind = kind;
            ProjectMemberId = projectMemberId;
            Path = path;
            RelationalId = relationalId;
        }

        public int? Id { get; set; }
        public string Name { get; set; }
        public MediaKind Kind { get; set; }
        public int ProjectMemberId { get; set; }
        public string Path { get; set; }
        public int? RelationalId { get; set; }
    }
}
