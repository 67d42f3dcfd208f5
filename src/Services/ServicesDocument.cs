using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Entities;
using kernel;

namespace Services
{
    /// <summary>
    /// Documents (table Document) given to project members (DocumentAssign, with a code) and the PDF documents built for
    /// sessions (convocations, conventions, attendance certificates, signature sheets).
    /// </summary>
    public static class ServicesDocument
    {
        const string Select =
            "select d.document_id, d.project_id, d.sender_id, d.original_file_name, d.storage_file_name, d.file_size, " +
            "(d.is_private <> 0) as is_private, d.kind, coalesce(d.object_id, 0) as object_id, d.cdate as creation_date";

        const string AssignedSelect = Select + ", a.pm_id as target_project_member_id, a.code from Document d join DocumentAssign a on a.document_id = d.document_id ";

        public static EntityDocument Get(int id)
        {
            return Db.First<EntityDocument>(Select + " from Document d where d.document_id = @id", new { id });
        }

        /// <summary>
        /// The document with the project member it is given to and its code.
        /// </summary>
        public static EntityDocument GetProjectMemberDocument(int documentId)
        {
            return Db.First<EntityDocument>(AssignedSelect + "where d.document_id = @documentId", new { documentId });
        }

        public static EntityProjectMemberDocument GetProjectMemberDocumentByDocumentId(int documentId)
        {
            return Db.First<EntityProjectMemberDocument>("select document_id, pm_id as project_member_id, code from DocumentAssign where document_id = @documentId",
                new { documentId });
        }

        /// <summary>
        /// The documents given to the project member (none without a member).
        /// </summary>
        public static IEnumerable<EntityDocument> GetByUser(int? projectMemberId)
        {
            if (projectMemberId == null)
            {
                return new List<EntityDocument>();
            }
            return Db.Query<EntityDocument>(AssignedSelect + "where a.pm_id = @projectMemberId order by d.cdate desc", new { projectMemberId });
        }

        public static EntityDocument GetByUserCode(string code, int projectMemberId)
        {
            return Db.First<EntityDocument>(AssignedSelect + "where a.pm_id = @projectMemberId and a.code = @code order by d.document_id desc",
                new { projectMemberId, code });
        }

        /// <summary>
        /// Records the document (its file goes to the project's document folder under its storage name) and returns it.
        /// </summary>
        public static EntityDocument Create(EntityDocument document)
        {
            int id = Db.Scalar<int>("insert into Document (project_id, sender_id, original_file_name, file_size, is_private, kind, object_id) " +
                "values (@ProjectId, @SenderId, @OriginalFileName, @FileSize, @IsPrivate, @Kind, nullif(@ObjectId, 0)) returning document_id",
                new { document.ProjectId, document.SenderId, document.OriginalFileName, document.FileSize, IsPrivate = document.IsPrivate ? 1 : 0, document.Kind, document.ObjectId });
            Db.Execute("update Document set storage_file_name = document_id || '.bin' where document_id = @id", new { id });
            return Get(id);
        }

        /// <summary>
        /// Records the document and gives it to its target project member under its code.
        /// </summary>
        public static EntityDocument CreateAndAssign(EntityDocument document)
        {
            if (document is EntityDocumentPdf pdf)
            {
                return CreateAndAssignPdf(pdf);
            }
            var created = Create(document);
            if (document.TargetProjectMemberId > 0)
            {
                Document.AssignToUser(document.TargetProjectMemberId, created.DocumentId, document.Code);
            }
            return GetProjectMemberDocument(created.DocumentId) ?? created;
        }

        public static void Update(EntityDocument document)
        {
            Db.Execute("update Document set original_file_name = @OriginalFileName, file_size = @FileSize, is_private = @IsPrivate, kind = @Kind, " +
                "object_id = nullif(@ObjectId, 0) where document_id = @DocumentId",
                new { document.OriginalFileName, document.FileSize, IsPrivate = document.IsPrivate ? 1 : 0, document.Kind, document.ObjectId, document.DocumentId });
            if (document.TargetProjectMemberId > 0 && document.Code != null)
            {
                Db.Execute("update DocumentAssign set code = @Code where document_id = @DocumentId and pm_id = @TargetProjectMemberId",
                    new { document.Code, document.DocumentId, document.TargetProjectMemberId });
            }
        }

        /// <summary>
        /// Deletes the document, its assignments and links, and its stored file.
        /// </summary>
        public static bool Delete(EntityDocument document)
        {
            if (document == null)
            {
                return false;
            }
            var stored = Db.First<EntityDocument>("select project_id, storage_file_name from Document where document_id = @DocumentId", new { document.DocumentId });
            Db.Execute("delete from DocumentAssign where document_id = @DocumentId; delete from DocumentLink where document_id = @DocumentId", new { document.DocumentId });
            bool deleted = Db.Execute("delete from Document where document_id = @DocumentId", new { document.DocumentId }) > 0;
            if (deleted && !string.IsNullOrEmpty(stored?.StorageFileName))
            {
                string file = PdfFiles.Local(stored.StoragePath);
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
            }
            return deleted;
        }

        /// <summary>
        /// The address of a session given in its own fields: location, postal code and city.
        /// </summary>
        public static string GetOverridedAdresse(int messageId)
        {
            string location = Db.First<string>("select location from Message where message_id = @messageId", new { messageId });
            string postalCode = ServicesMessage.GetExtProp("SYS_PostalCode", messageId);
            string city = ServicesMessage.GetExtProp("City", messageId);
            string town = string.Join(" ", new[] { postalCode, city }.Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x.Trim()));
            return string.Join(", ", new[] { location, town }.Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x.Trim()));
        }

        /// <summary>
        /// Appends columnNumber cells to an HTML table row: one per day of the events, greyed when the member is not
        /// expected that day (memberByDate keyed by "yyyy-MM-dd"), plain otherwise.
        /// </summary>
        public static void AddEmptyColumn(ref string table, int columnNumber, int memberId = 0, IEnumerable<DateTime> daysOfEvents = null,
            Dictionary<string, IEnumerable<int>> memberByDate = null)
        {
            var days = daysOfEvents?.ToList() ?? new List<DateTime>();
            for (int i = 0; i < columnNumber; i++)
            {
                bool expected = true;
                if (memberByDate != null && memberId > 0 && i < days.Count)
                {
                    expected = memberByDate.TryGetValue(days[i].ToString("yyyy-MM-dd"), out var members) && members != null && members.Contains(memberId);
                }
                table += expected ? "<td></td>" : "<td style=\"background-color:#d9d9d9\"></td>";
            }
        }

        /// <summary>
        /// Builds the PDF of the document's pages and records it (stored as &lt;id&gt;.pdf), given to its target member
        /// (or to every member of the project with AssignToAll) under its code; with Regenerate, the member's document of
        /// the same code gets the new file. SetAvailable makes it visible to the member (not private).
        /// </summary>
        public static EntityDocument CreateAndAssignPdf(EntityDocumentPdf document)
        {
            if (document.SetAvailable)
            {
                document.IsPrivate = false;
            }
            EntityDocument stored = null;
            if (document.Regenerate && document.TargetProjectMemberId > 0 && !string.IsNullOrEmpty(document.Code))
            {
                stored = GetByUserCode(document.Code, document.TargetProjectMemberId);
            }
            if (stored == null)
            {
                stored = Create(document);
                Db.Execute("update Document set storage_file_name = document_id || '.pdf' where document_id = @DocumentId", new { stored.DocumentId });
                if (document.TargetProjectMemberId > 0)
                {
                    Document.AssignToUser(document.TargetProjectMemberId, stored.DocumentId, document.Code);
                }
                if (document.AssignToAll)
                {
                    Db.Execute("insert into DocumentAssign (document_id, pm_id, code) select @DocumentId, pm_id, @Code from ProjectMember where project_id = @ProjectId " +
                        "on conflict (document_id, pm_id) do nothing", new { stored.DocumentId, document.Code, document.ProjectId });
                }
                stored = Get(stored.DocumentId);
            }
            string file = PdfFiles.Local(stored.StoragePath);
            PdfFiles.FromHtml(Html(document), file, document.LandScape, document.WithFooter ? document.FooterString : null);
            Db.Execute("update Document set file_size = @size, is_private = @isPrivate where document_id = @DocumentId",
                new { size = new FileInfo(file).Length, isPrivate = document.IsPrivate ? 1 : 0, stored.DocumentId });
            return (document.TargetProjectMemberId > 0 ? GetByUserCode(document.Code, document.TargetProjectMemberId) : null) ?? Get(stored.DocumentId);
        }

        /// <summary>Writes the document's pages as a PDF in the temporary document folder; returns its path.</summary>
        public static string ConvertHtml2PDF(EntityDocumentPdf document)
        {
            string file = PdfFiles.Local(CfgVar.DOC_STORAGE_TEMPDIR + Guid.NewGuid().ToString("N") + "_" + Path.GetFileName(document.OriginalFileName ?? "document.pdf"));
            PdfFiles.FromHtml(Html(document), file, document.LandScape, document.WithFooter ? document.FooterString : null);
            return file;
        }

        /// <summary>Writes the HTML as fileName in the temporary document folder, the footer (footerWidth pixels wide) on each page; returns its path.</summary>
        public static string BuildPdfDocument(string html, string fileName, string footerString, int footerWidth)
        {
            string file = PdfFiles.Local(CfgVar.DOC_STORAGE_TEMPDIR + Path.GetFileName(fileName));
            PdfFiles.FromHtml(html, file, false, footerString, footerWidth);
            return file;
        }

        /// <summary>The attendance certificate; eventsData receives the events part ([EVENTS]) of its pages when they hold one.</summary>
        public static EntityDocument GenerateAttendanceCertificate(EntityDocumentAttendanceCertificate document, ref string eventsData)
        {
            var events = document.PagesAndKeys?.Select(p => p.Item2).FirstOrDefault(k => k != null && k.ContainsKey("[EVENTS]"));
            if (events != null)
            {
                eventsData = events["[EVENTS]"];
            }
            return CreateAndAssignPdf(document);
        }

        public static EntityDocument GenerateConventionSheet(EntityDocumentConvention document)
        {
            return CreateAndAssignPdf(document);
        }

        public static EntityDocument GenerateSignatureSheetSpe(EntityDocumentRegistrationSheet document)
        {
            return CreateAndAssignPdf(document);
        }

        /// <summary>
        /// The sign-up sheet of the event as a PDF in the temporary document folder (its path): one row per accepted member
        /// (and per ghost member accepted through the section), one empty cell per day to sign, the organisation's
        /// external id in its own column when asked.
        /// </summary>
        public static string GenerateSignatureSheet(int eventId, int? sectionId, bool addOrganizationExternalId, List<EntityPMember> ghostRegistrationAcceptedProjectMembers)
        {
            var evt = ServicesMessage.Get(eventId);
            var members = ServicesEvent.GetRegistrationList(eventId, "ACCEPTED") ?? new List<EntityPMember>();
            members.AddRange((ghostRegistrationAcceptedProjectMembers ?? new List<EntityPMember>()).Where(g => g != null && members.All(m => m.PMemberId != g.PMemberId)));
            var days = new List<DateTime>();
            for (var day = evt.StartDate.Date; day <= evt.EndDate.Date; day = day.AddDays(1))
            {
                days.Add(day);
            }
            string enc(string value) => System.Web.HttpUtility.HtmlEncode(value ?? "");
            string table = "<table border=\"1\" style=\"border-collapse:collapse;width:100%\"><tr><th>Nom</th>" + (addOrganizationExternalId ? "<th>Organisation</th>" : "")
                + string.Concat(days.Select(d => "<th>" + d.ToString("dd/MM/yyyy") + "</th>")) + "</tr>";
            foreach (var member in members.OrderBy(m => m.LastName).ThenBy(m => m.FirstName))
            {
                table += "<tr><td>" + enc(member.LastName + " " + member.FirstName) + "</td>";
                if (addOrganizationExternalId)
                {
                    table += "<td>" + enc(string.Join(", ", ServicesPMember.GetOrganisations(member.PMemberId).Select(o => o.ExtId).Where(x => !string.IsNullOrEmpty(x)))) + "</td>";
                }
                AddEmptyColumn(ref table, days.Count);
                table += "</tr>";
            }
            table += "</table>";
            string html = "<h2>" + enc(evt.Title) + "</h2><p>" + evt.StartDate.ToString("dd/MM/yyyy HH:mm") + " - " + evt.EndDate.ToString("dd/MM/yyyy HH:mm") + "</p>" + table;
            return BuildPdfDocument(html, "signature_sheet_" + eventId + (sectionId != null ? "_" + sectionId : "") + ".pdf", null, 0);
        }

        /// <summary>The pages' HTML with their keys replaced (then the document's Dictionary keys), one page after another.</summary>
        static string Html(EntityDocumentPdf document)
        {
            var pages = new List<string>();
            foreach (var page in document.PagesAndKeys ?? new List<Tuple<string, Dictionary<string, string>>>())
            {
                string html = page.Item1 ?? "";
                foreach (var key in (page.Item2 ?? new Dictionary<string, string>()).Concat(document.Dictionary ?? new Dictionary<string, string>()))
                {
                    html = html.Replace(key.Key, key.Value ?? "");
                }
                pages.Add(html);
            }
            return string.Join("<div style=\"page-break-after:always\"></div>", pages);
        }
    }
}
