/*
 * Describes a package stored under a directory, with a name, code, author and Deleted flag. Id is
 * nullable and neither constructor sets it, so a new instance has a null Id; the three-argument
 * constructor also leaves Code null.
 */
namespace Entities
{
    public class EntityIframePackage
    {
        public EntityIframePackage()
        {
        }

        public EntityIframePackage(string pathDirectory, string name, int authorId)
        {
            PathDirectory = pathDirectory;
            Name = name;
            AuthorId = authorId;
        }

        public int? Id { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        public string PathDirectory { get; set; }
        public int AuthorId { get; set; }
        public bool Deleted { get; set; }
    }
}
