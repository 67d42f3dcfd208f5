/*
 * Persists homework responses and moves their uploaded files into document storage. Create and
 * Update store the response through ServicesSummaryHomeworkResponse. Only when that succeeds do
 * they pass each upload to AddAttachment, which registers a document linked to the response and
 * copies the file from the temporary upload folder to the document's storage location.
 * IsInsideFolder limits that copy to files that resolve to a path under the temporary folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Entities;
using kernel;
using Services;
using Models.Areas.Presentation;

namespace Business

{
    public class BusinessSummaryHomeworkResponse
    {
        /// <summary>
        /// Get a registered homeworkResponse
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public static SummaryHomeworkResponse Get(int Id) => ServicesSummaryHomeworkResponse.Get(Id);

        /// <summary>
        /// Get a registered homeworkResponse
        /// </summary>
        /// <param name="ProjectMemberId"></param>
        /// <returns></returns>
        public static SummaryHomeworkResponse Get(int ProjectMemberId, int ResourceId) => ServicesSummaryHomeworkResponse.Get(ProjectMemberId, ResourceId);

        /// <summary>
        /// Create a new homeworkResponse
        /// </summary>
        /// <param name="VMSummaryHomeworkResponse"></param>
        /// <returns></returns>
        public static bool Create(VMSummaryHomeworkResponse VMSummaryHomeworkResponse, List<BusinessFineUpload> Attachements)
        {
            // Returns true once the service returns a record, whether or not any attachments were
            // given. Exceptions from the service or from copying attachments reach the caller
            // unchanged.
            var result = false;

            try
            {
                var dbhomeworkResponse = ServicesSummaryHomeworkResponse.Create(new SummaryHomeworkResponse
                {
                    ProjectMemberId = VMSummaryHomeworkResponse.ProjectMemberId,
                    ResourceId = VMSummaryHomeworkResponse.ResourceId,
                    ResponseText = VMSummaryHomeworkResponse.ResponseText.Value,
                    Status = VMSummaryHomeworkResponse.Status,
                    SubmitDateTime = VMSummaryHomeworkResponse.SubmitDateTime
                });

                if (dbhomeworkResponse is not null)
                {
                    if (Attachements is not null && Attachements.Any())
                    {
                        foreach (var item in Attachements)
                        {
                            // Attachments are linked to the id the service just returned and to
                            // the current project, not to a project taken from the view model.
                            AddAttachment(item, dbhomeworkResponse.Id, BusinessCommon.CurrentProjectId, VMSummaryHomeworkResponse.ProjectMemberId);
                        }
                    }

                    result = true;
                }
            }
            catch (Exception)
            {
                throw;
            }

            return result;
        }

        /// <summary>
        /// Update a registered homeworkResponse
        /// </summary>
        /// <param name="SummaryHomeworkResponse"></param>
        /// <returns></returns>
        public static bool Update(SummaryHomeworkResponse SummaryHomeworkResponse, List<BusinessFineUpload> Attachements)
        {
            // Returns true only when the service reports a successful update. Attachments are then
            // only added; existing ones are not removed here.
            var result = false;

            try
            {
                if (ServicesSummaryHomeworkResponse.Update(SummaryHomeworkResponse))
                {
                    if (Attachements is not null && Attachements.Any())
                    {
                        foreach (var item in Attachements)
                        {
                            AddAttachment(item, SummaryHomeworkResponse.Id, BusinessCommon.CurrentProjectId, SummaryHomeworkResponse.ProjectMemberId);
                        }
                    }

                    return true;
                }
            }
            catch (Exception)
            {
                throw;
            }

            return result;
        }

        public static void AddAttachment(BusinessFineUpload upload, int responseId, int projectId, int senderId)
        {
            try
            {
                // An upload is processed only for a positive response id and a named file whose
                // resolved temp path stays inside DOC_STORAGE_TEMPDIR. A file name with "..\"
                // segments that climb out of the folder is therefore ignored without error.
                if (responseId > 0 && upload is not null && upload.Filename is not null && IsInsideFolder(CfgVar.DOC_STORAGE_TEMPDIR, CfgVar.DOC_STORAGE_TEMPDIR + upload.Filename))
                {
                    Document doc = new Document();
                    // InputStream.Length is a long. Parsing its text into an int leaves
                    // streamLength at 0 when the size exceeds int.MaxValue.
                    int.TryParse(upload.InputStream.Length.ToString(), out int streamLength);
                    EntityDocument entityDocument = new EntityDocument()
                    {
                        ProjectId = projectId,
                        SenderId = senderId,
                        OriginalFileName = upload.Filename,
                        FileSize = streamLength,
                        ObjectId = responseId,
                        Kind = 6
                    };

                    // The document record is created first, and the copy below reads its
                    // StorageLocation and StorageFileName from doc afterwards.
                    doc.Create(entityDocument);
                    // The file is copied only when CreateFolder returns true. The temp file stays
                    // in place, and File.Copy without overwrite throws if the target already
                    // exists.
                    if (mltctrl.Utils.CreateFolder(doc.StorageLocation))
                    {
                        File.Copy(CfgVar.DOC_STORAGE_TEMPDIR + upload.Filename, doc.StorageLocation + doc.StorageFileName);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Both paths are resolved to absolute form and compared case-insensitively. An empty
        /// folder falls back to the current directory. The root gets exactly one trailing
        /// separator, so "C:\temp2\a.txt" does not pass as inside "C:\temp", and "C:\temp\..\a.txt"
        /// resolves to "C:\a.txt" and fails.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            var root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? Directory.GetCurrentDirectory() : folder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;

            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
    }
}
