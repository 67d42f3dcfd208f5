/*
 * Reads and writes Modality rows and the versioned content of resources in IdeaModality. Modality
 * readers share the Select prefix and content readers the SelectIdea prefix, each appending its
 * own where and order clauses. Content is never updated in place: IdeaModalitySave inserts a new
 * row, and IdeaModalityGetAll treats the highest version_id as the current version.
 */
using System.Collections.Generic;
using System.Linq;
using Entities;

namespace Services
{
    /// <summary>
    /// Modalities (studio media kinds shown by a view) and the versioned modality content of resources (Modality, IdeaModality).
    /// </summary>
    public static class ServicesModality
    {
        const string Select = "select m.modality_id as id, m.name, m.view, m.kind, m.enabled, m.ext_id, m.url, m.thumbnail, m.position, m.display_as_media from Modality m ";

        /// <summary>
        /// rawdata is aliased raw_data and cdate creation_date so the snake-case names map onto
        /// EntityIdeaModality.
        /// </summary>
        const string SelectIdea = "select x.version_id, x.idea_id, x.modality_id, x.rawdata as raw_data, x.generated_html, x.template_id, x.author_id, x.cdate as creation_date " +
            "from IdeaModality x ";

        public static EntityModality Get(int id) => Db.First<EntityModality>(Select + "where m.modality_id = @id", new { id });

        /// <summary>
        /// Same result as Get, under a second name.
        /// </summary>
        public static EntityModality ModalityGet(int id) => Get(id);

        public static EntityModality GetByExtId(string extId) => Db.First<EntityModality>(Select + "where m.ext_id = @extId", new { extId });

        /// <summary>
        /// Unlike ModalityGetAll, disabled modalities are included; both sort by position, then
        /// name.
        /// </summary>
        public static List<EntityModality> GetAll() => Db.Query<EntityModality>(Select + "order by m.position, m.name");

        /// <summary>The enabled modalities.</summary>
        public static List<EntityModality> ModalityGetAll() => Db.Query<EntityModality>(Select + "where m.enabled order by m.position, m.name");

        /// <summary>
        /// Only name, kind, view and enabled are set at creation; ext id, url, thumbnail, position
        /// and display mode are written later through Update. Returns the new id.
        /// </summary>
        public static int Create(string name, int kind, string view, bool enabled) =>
            Db.Scalar<int>("insert into Modality (name, kind, view, enabled) values (@name, @kind, @view, @enabled) returning modality_id", new { name, kind, view, enabled });

        public static int Update(EntityModality modality) =>
            Db.Execute("update Modality set name = @Name, view = @View, kind = @Kind, enabled = @Enabled, ext_id = @ExtId, url = @Url, thumbnail = @Thumbnail, " +
                "position = @Position, display_as_media = @DisplayAsMedia where modality_id = @Id", modality);

        /// <summary>
        /// true when a row was deleted.
        /// </summary>
        public static bool Delete(int id) => Db.Execute("delete from Modality where modality_id = @id", new { id }) > 0;

        public static EntityIdeaModality IdeaModalityGet(int versionId) =>
            Db.First<EntityIdeaModality>(SelectIdea + "where x.version_id = @versionId", new { versionId });

        /// <summary>The versions of the resource's modality content, newest first; with higherVersion only the newest.</summary>
        public static List<EntityIdeaModality> IdeaModalityGetAll(int ideaId, bool higherVersion = false)
        {
            // Rows come back highest version_id first, so Take(1) keeps the newest version; with
            // no rows both branches give an empty list.
            var versions = Db.Query<EntityIdeaModality>(SelectIdea + "where x.idea_id = @ideaId order by x.version_id desc", new { ideaId });
            return higherVersion ? versions.Take(1).ToList() : versions;
        }

        /// <summary>Saves the content as a new version of the resource's modality content.</summary>
        public static void IdeaModalitySave(EntityIdeaModality ideaModality) =>
            Db.Execute("insert into IdeaModality (idea_id, rawdata, generated_html, template_id, author_id) values (@IdeaId, coalesce(@RawData, ''), @GeneratedHtml, @TemplateId, @AuthorId)",
                ideaModality);
    }
}
