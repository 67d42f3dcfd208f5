using System.Collections.Generic;
using Entities;

namespace Services
{
    /// <summary>
    /// Uploaded iframe packages (zip folders served under /iframe_package) (IframePackage).
    /// </summary>
    public static class ServicesIframePackage
    {
        const string Select = "select p.id, p.name, p.code, p.path_directory, p.author_id, p.deleted from IframePackage p ";

        public static EntityIframePackage Get(int id) => Db.First<EntityIframePackage>(Select + "where p.id = @id", new { id });

        public static IEnumerable<EntityIframePackage> GetAll() => Db.Query<EntityIframePackage>(Select + "where not p.deleted order by p.name");

        /// <summary>Inserts the package (setting its id), or updates it when it has an id; returns its id.</summary>
        public static int Save(EntityIframePackage package)
        {
            var id = System.Convert.ToInt32((object)package.Id ?? 0);
            if (id > 0)
            {
                Db.Execute("update IframePackage set name = @Name, code = @Code, path_directory = @PathDirectory, deleted = @Deleted where id = @Id", package);
                return id;
            }
            return (int)(package.Id = Db.Scalar<int>("insert into IframePackage (name, code, path_directory, author_id, deleted) values (@Name, @Code, @PathDirectory, @AuthorId, @Deleted) returning id", package));
        }
    }
}
