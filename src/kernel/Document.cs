/*
 * Maps Document rows to objects and writes new ones, naming each stored file after its database
 * id. Creation runs as an insert, then an update that sets the storage name from the new id, then
 * a reload of the whole row, so the instance holds what the database stored. Links to objects and
 * assignments to project members go to their own tables, where a repeated call does not fail.
 */
using System.IO;
using Entities;
using Services;

namespace kernel
{
    /// <summary>
    /// A stored file (row of Document): its record, its place in the document store and its links to objects.
    /// </summary>
    public class Document
    {
        /// <summary>
        /// is_video is stored as a number, and the comparison turns it into a boolean so the row
        /// maps onto the bool property.
        /// </summary>
        const string Columns = "document_id, project_id, sender_id, original_file_name, file_size, storage_file_name, is_video <> 0 as is_video, video_service";

        public int DocumentId { get; set; }
        public int ProjectId { get; set; }
        public int SenderId { get; set; }
        public string OriginalFileName { get; set; }
        public long FileSize { get; set; }
        public string StorageFileName { get; set; }
        public bool IsVideo { get; set; }
        public string VideoService { get; set; }

        /// <summary>The folder of the project's documents in the store.</summary>
        public string StorageLocation => CfgVar.FILER_PATH + "documents\\" + ProjectId + "\\";

        /// <summary>The extension of the original file, without the dot.</summary>
        public string Extension => (Path.GetExtension(OriginalFileName ?? string.Empty) ?? string.Empty).TrimStart('.').ToLowerInvariant();

        public Document()
        {
        }

        public Document(int documentId)
        {
            // When no row matches, the instance keeps its defaults and DocumentId stays 0.
            Load(documentId);
        }

        void Load(int documentId)
        {
            var row = Db.First<Document>("select " + Columns + " from Document where document_id = @documentId", new { documentId });
            if (row != null)
            {
                DocumentId = row.DocumentId;
                ProjectId = row.ProjectId;
                SenderId = row.SenderId;
                OriginalFileName = row.OriginalFileName;
                FileSize = row.FileSize;
                StorageFileName = row.StorageFileName;
                IsVideo = row.IsVideo;
                VideoService = row.VideoService;
            }
        }

        /// <summary>Records a new document; its file is to be written at StorageLocation + StorageFileName (its id and the extension).</summary>
        public int Create(int projectId, int senderId, string originalFileName, long fileSize, bool isPrivate = false)
        {
            // This overload records kind 0 and no object, and turns the private flag into 1 or 0
            // for the column.
            return Insert(new { projectId, senderId, originalFileName, fileSize, isPrivate = isPrivate ? 1 : 0, kind = 0, objectId = (int?)null });
        }

        public int Create(EntityDocument document)
        {
            // A null IsPrivate counts as not private; FileSize and Kind are converted to the
            // column types, so a value outside their range throws OverflowException.
            return Insert(new
            {
                projectId = document.ProjectId, senderId = document.SenderId, originalFileName = document.OriginalFileName, fileSize = System.Convert.ToInt64(document.FileSize),
                isPrivate = document.IsPrivate == true ? 1 : 0, kind = System.Convert.ToInt32(document.Kind), objectId = (int?)document.ObjectId
            });
        }

        int Insert(object values)
        {
            int id = Db.Scalar<int>("insert into Document (project_id, sender_id, original_file_name, file_size, is_private, kind, object_id) "
                + "values (@projectId, @senderId, @originalFileName, @fileSize, @isPrivate, @kind, @objectId) returning document_id", values);
            // Id 42 with "Report.PDF" gets "42.pdf"; the pattern takes the text after the last dot
            // only when it holds no dot, slash or backslash, so "v1.0/notes" or a name with no dot
            // gives "42.".
            Db.Execute("update Document set storage_file_name = document_id || '.' || lower(coalesce(substring(original_file_name from '\\.([^.\\\\/]*)$'), '')) where document_id = @id", new { id });
            // The reload fills StorageFileName and every other column from the stored row,
            // including values the insert left to the database.
            Load(id);
            return id;
        }

        public void Update()
        {
            // Only the name and video fields are written; project, sender, size and storage name
            // stay as stored, and the flag goes in as 1 or 0.
            Db.Execute("update Document set original_file_name = @OriginalFileName, is_video = @Video, video_service = @VideoService where document_id = @DocumentId",
                new { OriginalFileName, Video = IsVideo ? 1 : 0, VideoService, DocumentId });
        }

        /// <summary>Attaches the document to an object ("idea", "message", "article"...).</summary>
        public void LinkTo(string objectType, int objectId)
        {
            // on conflict do nothing turns a repeated link into a no-op instead of a unique-key
            // error.
            Db.Execute("insert into DocumentLink (document_id, object_type, object_id) values (@DocumentId, @objectType, @objectId) on conflict do nothing",
                new { DocumentId, objectType, objectId });
        }

        /// <summary>Gives the document to a project member.</summary>
        public static void AssignToUser(int projectMemberId, int documentId, string code)
        {
            // An upsert on the document and member pair, so assigning the same document to the
            // same member again only replaces the code.
            Db.Execute("insert into DocumentAssign (document_id, pm_id, code) values (@documentId, @projectMemberId, @code) on conflict (document_id, pm_id) do update set code = excluded.code",
                new { documentId, projectMemberId, code });
        }
    }
}
