/*
 * A document stored for a project, with its sender, target member, original and stored file names,
 * size, kind and creation date. Its location on disk comes from the project id and the stored
 * name.
 */
using System;
using kernel;

namespace Entities
{
    public class EntityDocument
    {
        public int DocumentId { get; set; }
        public int ProjectId { get; set; }
        public int SenderId { get; set; }
        public int TargetProjectMemberId { get; set; }
        public string OriginalFileName { get; set; }
        /// <summary>
        /// Joined to StorageLocation to give StoragePath: with ProjectId 12 and "a.pdf" it is
        /// FILER_PATH followed by documents\12\a.pdf.
        /// </summary>
        public string StorageFileName { get; set; }
        public int FileSize { get; set; }
        public string Code { get; set; }
        public bool IsPrivate { get; set; }
        public int Kind { get; set; }
        public int ObjectId { get; set; }
        public DateTime CreationDate { get; set; }

        /// <summary>Folder of the project's stored documents (the same folder as kernel.Document's).</summary>
        public string StorageLocation => CfgVar.FILER_PATH + "documents\\" + ProjectId + "\\";

        /// <summary>Full path of the stored file.</summary>
        public string StoragePath => StorageLocation + StorageFileName;
    }
}
