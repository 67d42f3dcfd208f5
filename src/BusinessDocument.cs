/*
 * Manages project-member documents. It lists stored documents together with certificate records
 * generated on the fly, exports a member's data to a multi-sheet spreadsheet, uploads and deletes
 * documents, makes event documents public, and builds PDF certificates from a template.
 * `ServicesDocument.GetByUserCode` finds documents by a code plus a project member id. The
 * certificate and publish paths use it to find a document created earlier instead of adding a
 * duplicate. Creations, imports, deletions and regenerations are logged through `TraceLogManager`.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Entities;
using Newtonsoft.Json;
using log4net;
using kernel;
using Services;
using System.IO.Compression;
using mltctrl;
using System.Data;

namespace Business
{
    public static class BusinessDocument
    {
       
        /// <summary>
        /// Stored documents are sorted newest first. Certificate records created during this call
        /// are then appended at the end without re-sorting; this happens only for a positive member
        /// id.
        /// </summary>
        public static List<EntityDocument> GetVirtualCertificates(int? projectMemberId)
        {
            List<EntityDocument> result =  ServicesDocument.GetByUser(projectMemberId).OrderByDescending(x => x.CreationDate).ToList();
            if (projectMemberId != null && projectMemberId>0)
            {
                var certifs = GetVirtualCertificate((int)projectMemberId);
                if(certifs.Any())
                    result.AddRange(certifs);
            }
            return result;
        }
        /// <summary>
        /// Creates a document record for each successfully completed training whose
        /// `SYS_CERTIFICATE` property parses as true and that has no document with the same code
        /// yet. Only records created in this call are returned.
        /// </summary>
        private static IEnumerable<EntityDocument> GetVirtualCertificate(int projectMemberId)
        {
            List<EntityDocument> result = new List<EntityDocument>();
            EntityPMember pmember = BusinessProjectMember.Get(projectMemberId);
            var successedIdeas = BusinessAssignedResource.GetAssignedResourceTrainingSuccessed(projectMemberId);
            foreach (var item in successedIdeas)
            {
                if (bool.TryParse(ServicesIdea.GetExtProp("SYS_CERTIFICATE", item.IdeaId), out bool certificateYesNo) && certificateYesNo)
                {
                    // The code has the form "Certificate_", then the cleaned training title, "_",
                    // then the member's cleaned initials. First and last names must be non-empty,
                    // or `Substring(0, 1)` throws.
                    string docName = "Certificate_" + Utils.removeDiacritics(item.Title, true) + "_" + Utils.removeDiacritics(pmember.Member.FirstName.Substring(0, 1) + pmember.Member.LastName.Substring(0, 1), true);
                    // Spaces are replaced after cleaning, so neither the code nor the derived
                    // ".pdf" file name contains spaces.
                    docName = docName.Replace(" ", "_");
                    var certif = ServicesDocument.GetByUserCode(docName, projectMemberId);
                    if (certif == null) {
                        // The record is created with size 0 and no file is written here; the
                        // sender is the current project member and the target is the certificate
                        // holder.
                        EntityDocument doc = new EntityDocument()
                        {
                            ProjectId = BusinessCommon.CurrentProjectId,
                            SenderId = BusinessCommon.CurrentPMember.PMemberId,
                            OriginalFileName = docName + ".pdf",
                            FileSize = 0,
                            TargetProjectMemberId = projectMemberId,
                            Code = docName,
                            IsPrivate = false,
                            ObjectId = item.IdeaId,
                            Kind = (int)kernel.Enums.DocumentType.CERTIFICATE
                    };
                        result.Add(ServicesDocument.CreateAndAssign(doc));
                    }
               }
            }
            return result;
        }

        /// <summary>
        /// Runs the export procedure for the member and turns the returned tables into a
        /// spreadsheet. Returns null when the dataset is not valid or when any step throws;
        /// exceptions are logged, not rethrown.
        /// </summary>
        public static StringWriter GenerateRGPDDocument(int memberId)
        {
            DataSet ds = BusinessCommon.ExecuteDataSet($"exec dbo.RGPDMember @memberId ={memberId}");

            try
            {
                if (Utils.IsDataSetValid(ds))
                {
                    List<string> sheetNames = new List<string>();
                    // A leading table counts as a sheet-name table only when other tables follow
                    // it and its first cell is "SHEETNAMES".
                    if (ds.Tables.Count > 1)
                    {
                        DataTable tableSheetNames = ds.Tables[0];
                        if (tableSheetNames.Rows[0][0]?.ToString() == "SHEETNAMES")
                        {
                            // Starting at 1 skips the marker cell. Example: a first row of
                            // "SHEETNAMES", "A", "B" names the next two tables "A" and "B".
                            for (int i = 1; i < tableSheetNames.Rows[0].ItemArray.Count(); i++)
                            {
                                sheetNames.Add(tableSheetNames.Rows[0].ItemArray[i]?.ToString());
                            }
                            // The name table is removed so it is not exported as a sheet of its
                            // own.
                            ds.Tables.RemoveAt(0);
                        }
                    }

                    // With no name table, an empty list is passed and sheet naming is left to the
                    // utility.
                    return Utils.DatasetToXLSWithManySheet(ds, sheetNames);
                }
            }
            catch (Exception ex)
            {
                BusinessElmah.Log(ex, "dataset export to excel many sheet failed");
            }
            return null;
        }

        /// <summary>
        /// Only the `ProjectMember` target kind creates a document; any other kind returns null and
        /// creates nothing.
        /// </summary>
        public static EntityDocument UploadDocumentAndAssign(int targetId, Enums.UploadTargetKind targetKind, string fileName, int filesize, bool isPrivate)
        {

            if (targetKind == Enums.UploadTargetKind.ProjectMember)
            {               
                //Crée le document
                EntityDocument docProjectMember = ServicesDocument.CreateAndAssign(new EntityDocument()
                {
                    ProjectId = BusinessCommon.CurrentProjectId,
                    SenderId = BusinessCommon.CurrentPMember.PMemberId,
                    OriginalFileName = fileName,
                    FileSize = filesize,
                    TargetProjectMemberId = targetId,
                    Code = "PMDocument_Code_Personnal_",
                    IsPrivate = isPrivate
                });

                new TraceLogManager("imported", "document", docProjectMember.DocumentId, new { targetId, file = docProjectMember.OriginalFileName });

                return docProjectMember;
            }

           return null;
      
        }

        /// <summary>
        /// The trace entry is written only when the service reports a successful delete.
        /// </summary>
        public static bool Delete(EntityDocument document)
        {
            var result = ServicesDocument.Delete(document);
            if (result)
            {
                new TraceLogManager("deleted", "document", document.DocumentId, new {filename = document.OriginalFileName });
            }
            return result;       
        }

        /// <summary>
        /// Sets `IsPrivate` to false on the matching document of each listed member. `data` is a
        /// JSON map keyed by project member id, and only its keys are used. Without data, the list
        /// is `targetId` alone when positive, otherwise the key 0. Returns false on any exception
        /// and true otherwise, even if no document matched.
        /// </summary>
        public static bool SetPublic(int type, int targetId, int eventId, int messageType, string data)
        {
            try {
                Dictionary<int, string> docmembers = new Dictionary<int, string>();
                {
                    if (!String.IsNullOrEmpty(data))
                    {
                        docmembers = JsonConvert.DeserializeObject<Dictionary<int, string>>(data);
                    }
                    else {
                        if (targetId > 0)
                        {
                            docmembers.Add(targetId, targetId.ToString());
                        }
                        else {
                            docmembers.Add(0, "");
                        }
                    }
                }

                Enums.DocumentType tp = (Enums.DocumentType)type;
                String StringType = String.Empty;
                // Types other than the four listed leave the prefix empty, so the lookup code is
                // just the event id.
                switch (tp)
                {
                    case Enums.DocumentType.CONVENTION:
                        StringType = "PMDocument_Code_CONVENTION_";
                        break;
                    case Enums.DocumentType.CONVOCATION:
                        StringType = "PMDocument_Code_CONVOCATION_SPOC_SESSION_SECTION_";
                        break;
                    case Enums.DocumentType.SIGNATURE_SHEET:
                        StringType = "PMDocument_Code_SIGNATURE_SHEET_SPOC_SESSION_SECTION_";
                        break;
                    case Enums.DocumentType.CERTIFICATE:
                        StringType = "PMDocument_Code_CERTIFICATE_SPOC_SESSION_SECTION_";
                        break;
                }

                //cascade 
                int searchEvent = eventId;
                if (messageType == (int)Enums.EventType.EVENT)
                {
                    EntityMessage evtChild = ServicesMessage.Get(eventId);
                    List<EntityMessage> parents = new List<EntityMessage>();
                    ServicesMessage.GetParents(ref parents, evtChild);
                    // For event messages, the lookup uses the id of the last entry `GetParents`
                    // adds. Example: event 42 with parents filled as 30 then 10 searches with 10.
                    if (parents.Any()) searchEvent = parents.LastOrDefault().MessageId;
                }

                foreach (KeyValuePair<int, string> member in docmembers)
                {
                    // Example: `CONVENTION` with event 10 looks up "PMDocument_Code_CONVENTION_10"
                    // for each member.
                    var doc = ServicesDocument.GetByUserCode(StringType + searchEvent.ToString(), member.Key);
                    if (doc != null && doc.DocumentId>0)
                    {
                        doc.IsPrivate = false;
                        ServicesDocument.Update(doc);
                    }
                }
                return true;
            }
            catch (Exception) {
                return false;
            }

        }
     
        public static void Update(EntityDocument document)
        {
            ServicesDocument.Update(document);
        }

        /// <summary>
        /// Produces the certificate PDF and returns its document id, or null. Every one of these
        /// must hold: both ids are positive, the resource exists, its `SYS_CERTIFICATE` property
        /// parses as true, the member's assignment status counts as successful, and the template
        /// exists under the email folder.
        /// </summary>
        public static int? GenerateCertificate(int projectMemberId, int resourceId, string title, List<object> parameters, bool isWrap = true, int maxRowLength = 0, string fileName = "certificate.pdf")
        {
            if (projectMemberId>0 &&  resourceId > 0)
            {
                //verifier si le source est un ISS avec certi
                var res = BusinessResource.Get(resourceId, true);
                if (res != null) { 
                    // Appending "" turns a null property into an empty string, which fails to
                    // parse and leaves the flag false.
                    bool.TryParse(res.GetExtPropKey("SYS_CERTIFICATE") + "", out bool sess_certificate);

                    var idea = BusinessAssignedResource.Get(projectMemberId, resourceId);
                    if (idea != null && BusinessScorm.IsSuccessed(idea.Status) && sess_certificate)
                    {                    
                        title = Utils.RemoveSpecificCaracters(title);
                        // The cleaned title serves as both document code and file name, so
                        // regenerating the same title for the same member reuses the existing
                        // record.
                        var docCode = title;

                        if (string.IsNullOrEmpty(fileName))
                        {
                            fileName = "certificate.pdf";
                        }
                        // Without an HTTP context the path is null and nothing is generated.
                        var pageURL = System.Web.HttpContext.Current?.Server?.MapPath(CfgVar.EMAIL_FOLDER + fileName);
                        if (!string.IsNullOrWhiteSpace(pageURL) && File.Exists(pageURL))
                        {
                            Utils.CreateDirectoryFromFilePath(CfgVar.DOC_STORAGE_TEMPDIR);
                            // The template is filled with `parameters` into a temporary file,
                            // which is then copied into the document's storage.
                            string file = DocumentPDF.RewritePdf(pageURL, CfgVar.DOC_STORAGE_TEMPDIR, title + ".pdf", parameters, isWrap, maxRowLength);

                            var doc = ServicesDocument.GetByUserCode(docCode, projectMemberId);
                            bool isnew = doc == null;                          
                            if (isnew)
                            {
                                // New certificates are created private, with the member as both
                                // sender and target.
                                doc = ServicesDocument.CreateAndAssign(new EntityDocument()
                                {
                                   
                                    ProjectId = BusinessCommon.CurrentProjectId,
                                    SenderId = projectMemberId,
                                    OriginalFileName = title + ".pdf",
                                    FileSize = 0,
                                    TargetProjectMemberId = projectMemberId,
                                    Code = docCode,
                                    IsPrivate = true
                                });    
                                
                                new TraceLogManager("generated", "certificate", doc.DocumentId, new {title = res.Title});
                            }

                            if (doc != null)
                            {
                                //copy file
                                Utils.CreateDirectoryFromFilePath(doc.StorageLocation);
                                // Overwrite is enabled so a regeneration replaces the earlier
                                // file.
                                System.IO.File.Copy(file, doc.StorageLocation + doc.StorageFileName, true);

                                // Logged as regenerated only for existing records; new ones were
                                // already logged as generated.
                                if (!isnew)
                                {
                                    new TraceLogManager("regenerated", "certificate", doc.DocumentId, new {title = res.Title});
                                }
                                return doc.DocumentId;

                            }

                        }
                        
                    }
                }
               
            }
            return null;
        }


        public static void Create(EntityDocument entityDocument)
        {
            ServicesDocument.Create(entityDocument);
        }

        public static EntityDocument CreateAndAssign(EntityDocument entityDocument)
        {
            return ServicesDocument.CreateAndAssign(entityDocument);
        }

        public static EntityDocument CreateAndAssignPdf(EntityDocumentPdf entityDocument)
        {
            return ServicesDocument.CreateAndAssignPdf(entityDocument);
        }
   
        public static EntityDocument Get(int id)
        {
            return ServicesDocument.Get(id);
        }

        public static EntityDocument GetProjectMemberDocument(int documentId)
        {
            return ServicesDocument.GetProjectMemberDocument(documentId);
        }
        /// <summary>
        /// `eventsData` is passed by reference, so the service can replace the caller's string.
        /// </summary>
        public static EntityDocument GenerateAttendanceCertificate(EntityDocumentAttendanceCertificate entityDocumentAttendance, ref string eventsData)
        {
            return ServicesDocument.GenerateAttendanceCertificate(entityDocumentAttendance, ref eventsData);
        }
        public static EntityDocument GetByUserCode(String code, int projectMemberId)
        {
            return ServicesDocument.GetByUserCode(code, projectMemberId);
        }

       
    }
}
