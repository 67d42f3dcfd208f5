/*
 * Builds a trainee's convocation PDF by filling bracketed placeholders of an HTML template and
 * passing one page of HTML and values to ServicesDocument.CreateAndAssign. The events section is
 * assembled as HTML from the sessions the trainee is registered for. It is also returned through
 * the ref parameter. The other methods hand their arguments straight to ServicesDocument.
 */
using System.Collections.Generic;
using Entities;
using Services;
using System.Text;
using kernel.Enums;
using System.Linq;
using System.Web;
using kernel;
using mltctrl;
using System;
using static System.String;

namespace Business
{
    public static class BusinessPdfDocument
    {
        /// <summary>
        /// The passed object's Sessions list is replaced by a copy sorted by start date, so day
        /// numbering and location order follow the calendar.
        /// </summary>
        public static EntityDocument GenerateConvocationSheet(EntityDocumentConvocation documentConvocation, ref string eventsData)
        {
            documentConvocation.Sessions = documentConvocation.Sessions.OrderBy(x => x.StartDate).ToList();
            var data = new Dictionary<string, string>();
            var trainee = ServicesMember.Get(documentConvocation.Trainee.MemberId);
            // Html on the convocation takes precedence; the default template file is read only
            // when it is null or empty.
            string html = IsNullOrEmpty(documentConvocation.Html) ? Utils.GetTextFromFile(HttpContext.Current.Server.MapPath("/xml/ConvocationSheet.html")) : documentConvocation.Html;

            // Each key is a token expected in the template and its value is what fills it.
            data.Add("[TRAINEEFULLNAME]", trainee.FirstName + " " + trainee.LastName);

            // "Mademoiselle" is turned into "Madame", and any other stored value is used
            // unchanged.
            string gender = ServicesPMember.GetExtProp("Gender", documentConvocation.Trainee.PMemberId);
            if (gender.Equals("Mademoiselle"))
                gender = "Madame";
            data.Add("[GENDER]", gender);

            data.Add("[SESSIONNAME]", documentConvocation.Title);

            data.Add("[SESSIONSTARTDATE]", documentConvocation.StartDate);

            data.Add("[SESSIONENDDATE]", documentConvocation.EndDate);

            data.Add("[SESSIONLINK]", documentConvocation.SessionLink);

            // Uses the server's local date in the current culture's short format.
            data.Add("[TODAYDATE]", DateTime.Now.ToShortDateString());

            data.Add("[PREREQUISITES]", documentConvocation.Prerequis);

            StringBuilder eventsFormated = new StringBuilder();

            //On recupere tous les messages d'inscription de l'utilisateur
            var listEventRegs = ServicesPMember.GetEventRegs(documentConvocation.Trainee.PMemberId);
            var j = 1;
            var isSeveralLocations = false;
            var listLocations = new List<string>();
            // Collects one location per session. Face-to-face sessions give their first place's
            // address or the overridden address, distancing sessions give "en ligne", and other
            // formats add nothing.
            foreach (EntityMessage s in documentConvocation.Sessions)
            {
                var places = ServicesPlace.GetPlaceByType(s.MessageId);
                var eventFormat = BusinessEvent.GetExtProp("SYS_Format", s.MessageId);
                if (eventFormat == "facetoface")
                {
                    if (places.Count > 0)
                    {
                        listLocations.Add(places.First().Address);
                    }
                    else
                    {
                        listLocations.Add(ServicesDocument.GetOverridedAdresse(s.MessageId));
                    }
                }
                else if (eventFormat == "distancing")
                {
                    listLocations.Add("en ligne");
                }
            }
            
            // Duplicates are removed, so three sessions at one address leave a single entry.
            listLocations = listLocations.Distinct().ToList();

            // With more than one distinct location, or exactly one session, each event gets its
            // own location line. With three sessions at one address the flag stays false and one
            // shared line is added at the end.
            if (listLocations.Count > 1 || documentConvocation.Sessions.Count == 1)
            {
                isSeveralLocations = true;
            }

            // Declared outside the loop, so an event whose format matches neither branch keeps the
            // address of the previous event.
            string adresses = "";
            // Intersect keeps the order of the sorted sessions, so only registered events appear,
            // in date order.
            var registeredEventIds = documentConvocation.Sessions.Select(x => x.MessageId).Intersect(listEventRegs.Select(y => y.MessageId)).ToList();
            foreach (var eventId in registeredEventIds)
            {
                var s = ServicesMessage.Get(eventId);

                var eventFormat = BusinessEvent.GetExtProp("SYS_Format", s.MessageId);
                if (eventFormat == "facetoface")
                {
                    if (isSeveralLocations)
                    {
                        var places = ServicesPlace.GetPlaceByType(s.MessageId);
                        if (places.Count > 0)
                        {
                            adresses = places.First().Address;
                        }
                        else
                        {
                            adresses = ServicesDocument.GetOverridedAdresse(s.MessageId);
                        }
                    }
                }
                else if (eventFormat == "distancing")
                {
                    adresses = "en ligne";
                }

                //On ajoute la liste complete, sous forme de string, des intervenants, ce meme s'il n'y a qu'un seul d'entre eux
                var instructor = ServicesEvent.GetInstructors(s.MessageId);
                string instructors = "";

                foreach (var instr in instructor)
                {
                    instructors = instructors + instr.FullName + ", ";
                }

                // For "Ann, Bob, " trimming gives "Ann, Bob," (9 chars). Substring(0, 10 - 2) then
                // yields "Ann, Bob".
                if (!string.IsNullOrEmpty(instructors) && (instructors.Trim()).Last() == ',')
                {
                    instructors = instructors.Trim().Substring(0, instructors.Length - 2);
                }
                // "Jour n" headings appear only when the trainee is registered for more than one
                // event.
                if (registeredEventIds.Count > 1)
                {
                    eventsFormated.Append("<p><strong>Jour " + j.ToString() + " : " + s.Title + "</strong></p>");
                }
                // Events that start and end on the same calendar day get one date with two times.
                // Others get a start-to-end range and the day count from GetNumberDays.
                if (s.StartDate.ToShortDateString().Equals(s.EndDate.ToShortDateString()))
                {
                    eventsFormated.Append("<p>Date : Le <strong>" + s.StartDate.ToString("dd/MM/yyyy") + "</strong> de <strong>" + s.StartDate.ToString("HH:mm") + " </strong> à <strong>" + s.EndDate.ToString("HH:mm") + "</strong> </p>");
                }
                else
                {
                    int numDays = BusinessEvent.GetNumberDays(s.StartDate, s.EndDate);
                    eventsFormated.Append("<p>Date : De <strong>" + s.StartDate.ToString("dd/MM/yyyy") + " " + s.StartDate.ToString("HH:mm") + " </strong> à <strong>" + s.EndDate.ToShortDateString() + " " + s.EndDate.ToString("HH:mm") + "</strong>" + string.Format(" ({0} jours) </p>", numDays));
                }

                if (isSeveralLocations)
                {
                    eventsFormated.Append("<p>Lieu de formation : <span style=\"color:#7F7F7F;\"><strong>" + adresses + "</strong></span></p>");
                }
                eventsFormated.Append("<p>Intervenant : " + instructors + "</p>");
                // The provider is read from the convocation's session, not the event, so the same
                // line repeats for every event.
                var eventRecipientName = ServicesMessage.GetExtProp("SYS_RECIPIENT", documentConvocation.SessionId);
                if (!string.IsNullOrEmpty(eventRecipientName))
                {
                    eventsFormated.Append("<p>Prestataire : " + eventRecipientName + "</p><br />");
                }
                else
                {
                    eventsFormated.Append("<br />");
                }
                j++;
            }
            // The single shared location line is written only when events do not carry their own
            // location.
            if(!isSeveralLocations && listLocations.Count > 0)
                eventsFormated.Append("<p>Lieu de formation : <span style=\"color:#7F7F7F;\"><strong>" + listLocations[0] + "</strong></span></p><br />");

            // The caller receives the same events HTML that fills [EVENTS].
            eventsData = eventsFormated.ToString();
            data.Add("[EVENTS]", eventsData);
            // One page is generated from the template and values. It is private, aimed at the
            // trainee, regenerated each time, and coded with the session id, e.g. "..._SECTION_7".
            return
                Services.ServicesDocument.CreateAndAssign(
                    new EntityDocumentPdf
                    {
                        ProjectId = documentConvocation.ProjectId,
                        SenderId = documentConvocation.ProjectMemberId,
                        OriginalFileName = documentConvocation.FileName,
                        FileSize = 0,
                        PagesAndKeys = new List<Tuple<string, Dictionary<string, string>>> { new Tuple<string, Dictionary<string, string>>(html, data) },
                        TraineeProjectMemberId = documentConvocation.Trainee.PMemberId,
                        Code = "PMDocument_Code_CONVOCATION_SPOC_SESSION_SECTION_" + documentConvocation.SessionId.ToString(),
                        IsPrivate = true,
                        Dictionary = null,
                        AssignToAll = false,
                        LandScape = false,
                        TargetProjectMemberId = documentConvocation.Trainee.PMemberId,
                        Regenerate = true,
                        WithFooter = false,
                        FooterString = string.Empty,
                        SetAvailable = documentConvocation.SetAvailable
                    });
        }

        public static EntityDocument GenerateConventionSheet(EntityDocumentConvention entityDocumentConvention)
        {
            return ServicesDocument.GenerateConventionSheet(entityDocumentConvention);
        }

        public static EntityDocument GenerateSignatureSheetSpe(EntityDocumentRegistrationSheet documentRegistrationSheet)
        {
            return 
                Services.ServicesDocument.GenerateSignatureSheetSpe(documentRegistrationSheet);
        }

        public static EntityDocument GenerateAttendanceCertificate(EntityDocumentAttendanceCertificate entityDocumentAttendance, ref string eventsData)
        {
            return ServicesDocument.GenerateAttendanceCertificate(entityDocumentAttendance, ref eventsData);
        }

        public static string BuildPdfDocument(string html, string fileName, string footerString, int footerWidth)
        {
            return ServicesDocument.BuildPdfDocument(html, fileName, footerString, footerWidth);
        }

        public static string ConvertHtml2PDF(EntityDocumentPdf entityDocument)
        {
            return ServicesDocument.ConvertHtml2PDF(entityDocument);
        }

        /// <summary>
        /// table is passed by reference so the service's changes reach the caller. The optional
        /// arguments are forwarded with their defaults of 0 and null.
        /// </summary>
        public static void AddEmptyColumn(ref string table, int columnNumber, int memberId = 0, IEnumerable<DateTime> daysOfEvents = null, Dictionary<string, IEnumerable<int>> memberByDate = null)
        {
            ServicesDocument.AddEmptyColumn(ref table, columnNumber, memberId, daysOfEvents, memberByDate);
        }
    }
}
