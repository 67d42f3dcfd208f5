/*
 * Creates, updates and queries events, which the code also handles as sessions and promotions. The
 * first Save takes loose form values plus a ListBox; the second takes an MVC editor and saves
 * places, destinations, dates, instructors and extended properties. SaveLinkedSessions calls the
 * editor Save once per presential resource of a learning path, chaining child dates with
 * GetDaysSkip and AddWorkingDays. SaveProjectMemberRegistration drives the registration workflow
 * and can recurse into parent, sibling and child sessions to pass a status along. The class has no
 * fields and reads ambient state from BusinessCommon, FeaturesManager flags and
 * HttpContext.Current, which decides whether emails go out.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Mvc;
using System.Web.UI.WebControls;
using CuteWebUI;
using Entities;
using Entities.Planning;
using kernel;
using kernel.Enums;
using mltctrl;
using Models.Areas.BackOffice.EditorFor;
using Models.Areas.BackOffice;
using Models.Areas.Shared;
using Services;

namespace Business
{
    /// <summary>
    /// Every member is static and no field is declared. Anything that persists between calls lives
    /// behind the Services* classes, or in the current project and member that BusinessCommon
    /// exposes.
    /// </summary>
    public static class BusinessEvent
    {
        /// <summary>
        /// True only when externalId already belongs to a message other than sessionId in the
        /// project. If ext id "A" is on message 12, Exist(12, "A", p) is false because it is this
        /// session's own id, while Exist(15, "A", p) is true. An unknown id gives false.
        /// </summary>
        public static Boolean Exist(Int32 sessionId, String externalId, Int32 projectId) {
            EntityMessage message = ServicesMessage.GetByExtId(projectId, externalId);

            return message != null && message.MessageId != sessionId;
        }

        /// <summary>
        /// Returns the raw message found by external id, without loading it as an EntityEvent.
        /// </summary>
        public static EntityMessage Get(Int32 projectId, string externalId) {
            return ServicesMessage.GetByExtId(projectId, externalId);
        }
        /// <summary>
        /// Two lookups: the external id is resolved to a message, then its MessageId is reloaded as
        /// a full EntityEvent through Get(int). The result is null when no message carries that
        /// external id.
        /// </summary>
        public static EntityEvent GetByExternalId(Int32 projectId, String externalId) {
            EntityMessage message = ServicesMessage.GetByExtId(projectId, externalId);

            return message == null ? null : Get(message.MessageId); ;
        }
        /// <summary>
        /// Save a event
        /// </summary>
        /// <param name="projectId">Id of the project</param>
        /// <param name="objEvent">Event to save</param>
        /// <param name="title">Title of the event</param>
        /// <param name="content">Description of the event</param>
        /// <param name="destination">destination</param>
        /// <param name="allowComment">Allow the comment</param>
        /// <param name="everybodyRB">flag everybody</param>
        /// <param name="listRB">flag the list</param>
        /// <param name="memberRB">flag the member</param>
        /// <param name="memberValue">Select the member</param>
        /// <param name="member">Current member</param>
        /// <param name="missionId">Current missionId</param>
        /// <param name="targetPMemberId">targetPMemberId</param>
        /// <param name="location">Location</param>
        /// <param name="startDate">Starting date</param>
        /// <param name="startTime">Start time</param>
        /// <param name="endDate">Date end</param>
        /// <param name="endTime">End time</param>
        /// <param name="reminder">Reminder value</param>
        /// <param name="durationUnit">Duration unit</param>
        /// <param name="durationValue">Durqtion of the event</param>
        /// <param name="destinationVisible">Select the destination</param>
        /// <param name="eventType">event type</param>
        /// <param name="eventCapacity">Capacity of the event</param>
        public static Event Save(Int32 projectId, Event objEvent,
            String title, String content, ListBox destination, Boolean allowComment, Boolean everybodyRB,
            Boolean listRB, Boolean memberRB, String memberValue, kernel.Member member, Int32 missionId, Int32 targetPMemberId, 
            string location, string startDate, string startTime, 
            string endDate, string endTime, bool reminder, string durationUnit, string durationValue, bool destinationVisible, string eventType,
            string eventCapacity, String sessionForIdea, bool everybodyAndGuestRB, bool hasFileUploadPerm, UploadAttachments uploadAttachments, List<int> instructors, List<int> organizationsId = null) {
            // isnew ends up false exactly when no event was passed in and a fresh Event is built
            // here. Below, the !isnew branches create the record and the isnew branches update an
            // existing one.
            bool isnew = true;

            if (objEvent == null) {
                objEvent = new Event();
                isnew = false;
            }

            // Both strings are trimmed before use, so they must not be null. The trimmed values
            // are compared with the stored ones near the end before being written.
            title = title.Trim();
            content = content.Trim();

            // The author defaults to the caller's project-member id in this project. For an
            // existing event it is replaced below by the stored AuthorId, so uploaded documents
            // keep the original author.
            var authorId = member.GetProjectMemberId(projectId);
            // sourceType is the kind of object uploaded documents are linked to: "article" on the
            // creation path, "message" on the update path.
            var sourceType = "article";

            string destinationType;
            int destinationId = 0;

            // The radio flags are checked in order: everybody, then list, then member. When none
            // is set the destination type falls back to "E", the same as everybody.
            if (everybodyRB) {
                destinationType = "E";
            }
            else if (listRB) {
                destinationType = "L";
            }
            else if (memberRB) {
                destinationType = "M";
                // An unparsable or zero memberValue leaves destinationId at 0, which then falls
                // back to the caller's own project-member id. For example, "abc" targets the
                // current member.
                int.TryParse(memberValue, out destinationId);
                if (destinationId == 0)
                    destinationId = member.GetProjectMemberId(projectId);
            }
            else {
                destinationType = "E";
            }

            // A positive mission and target member override whatever the radio flags chose: the
            // type becomes "P" and the id becomes the target member.
            if (missionId > 0 && targetPMemberId > 0)
            {
                destinationType = "P"; 
                destinationId = targetPMemberId; 
            }
            // The selected ListBox values are joined with commas, then split again below. With
            // items 4 and 9 selected, the string is "4,9" and the array is ["4","9"]. With nothing
            // selected, the split yields a single empty string.
            String strDestination = string.Empty;
            if (destination != null) {
                foreach (ListItem item in destination.Items) {
                    if (item.Selected) {
                        strDestination += (string.IsNullOrEmpty(strDestination) ? "" : ",") + item.Value;
                    }
                }
            }
            String[] destinationIds = strDestination.Split(',');
            
            // New events are created here with the destination chosen above and the
            // ConversationEvent message type. Existing events skip creation and are updated
            // through the property setters further down.
            if (!isnew) {
                objEvent.Create(projectId, authorId, title, content, allowComment, destinationType,
                    destinationId, kernel.Enums.MessageType.ConversationEvent);
            }
            else
            {
                // For an existing event, every list destination in the "result" table is removed
                // first, so only the lists posted now remain once they are re-added below. A row
                // that fails to parse or remove is logged and the loop continues.
                DataTable dtDestination = objEvent.GetDestination().Tables["result"];
                foreach (DataRow row in dtDestination.Rows)
                {
                    try
                    {
                        objEvent.RemoveDestination(int.Parse(row["list_id"].ToString()));
                    }
                    catch (Exception exc) 
                    {
                        BusinessElmah.Log(exc, "");
                    }
                }
                // Updates keep the stored author and link documents as "message" instead of
                // "article".
                authorId = objEvent.AuthorId;
                sourceType = "message";
            }


            //Set event type
            objEvent.Type = eventType;

            //Set event capacity
            int capacity = 0;
            // A missing or non-numeric capacity becomes 0. The display helpers in this class show
            // 0 as unlimited.
            int.TryParse(eventCapacity, out capacity);
            objEvent.Capacity = capacity;
            //link resource
            int id = -1;
            // TryParse writes 0 on failure, replacing the -1 set above. An empty or invalid
            // sessionForIdea therefore counts as no link and goes through the unlink branch below.
            int.TryParse(sessionForIdea, out id);

            // linkedResourceId holds the currently linked idea, or 0 when there is none.
            EventIdea linkedResource = objEvent.GetLinkedIdeaId();
            int linkedResourceId = 0;
            if (linkedResource != null && linkedResource.IdeaId > 0) {
                linkedResourceId = linkedResource.IdeaId;
            }
            EntityIdea ei = new EntityIdea();
            // The link is written only when the requested idea differs from the current one. If
            // idea 5 is linked and id is 5, nothing happens; if id is 7, the event is linked to 7.
            if ( id > 0 && id != linkedResourceId) {
                objEvent.LinkToIdea(id);
            }
            // A non-positive id removes any existing link. A positive id loads the idea so its
            // title can go into the trace log at the end. Otherwise ei stays an empty EntityIdea.
            if (id <= 0)
            {
                if (linkedResource != null && linkedResource.IdeaId > 0) {
                    objEvent.UnlinkFromIdea(linkedResource.IdeaId);
                }
            }
            else
            {
                ei = BusinessResource.Get(id, true); 
            }

            // Destinations and guest access are changed only when the destination selector was
            // shown. When it was not, the stored lists and the guestaccess property stay as they
            // are.
            if (destinationVisible)
            {
                if (listRB)
                {
                    //add the destination
                    foreach (String destinationId1 in destinationIds)
                    {
                        // Each id is parsed inside its own try block, so an entry that is not a
                        // number, such as the single empty string left when nothing was selected,
                        // is logged and the remaining ids are still added.
                        try
                        {
                            objEvent.AddDestination(int.Parse(destinationId1));
                        }
                        catch (Exception exc)
                        {
                            BusinessElmah.Log(exc, "");
                        }
                    }

                    if (destinationIds.Length > 0)
                    {
                        ((EntityMessage)objEvent).DestinationType = "L";
                    }
                    else
                    {
                        ((EntityMessage)objEvent).DestinationType = "E";
                    }
                }
                else
                {
                    ((EntityMessage)objEvent).DestinationType = "E";
                }

                // Guest access is stored as an extended property: it is set to "true" for the
                // everybody-and-guests choice and dropped otherwise.
                if (everybodyAndGuestRB)
                {
                    objEvent.SetExtProp("guestaccess", "true");
                }
                else
                {
                    objEvent.DropExtProp("guestaccess");
                }
            }
            // Organizations are added only when a list is passed. A null list leaves the
            // organization links unchanged.
            if (organizationsId != null)
            {
                ServicesMessage.AddOrganizations(organizationsId, objEvent.MessageId);
            }
            // The first organization of the event's author is copied to the IdeaOrganizationId
            // extended property. If the author has no organization, the property is not touched.
            var organizations = ServicesPMember.GetOrganisations(((EntityMessage)objEvent).AuthorId);
            if (organizations != null && organizations.Count > 0)
            {
                ServicesMessage.SetExtProp("IdeaOrganizationId", organizations.First<EntityOrganization>().OrganizationId.ToString(), ((EntityMessage) objEvent).MessageId);
            }
            
            // Location is trimmed and written only when it differs from the stored value, so the
            // parameter must not be null.
            location = location.Trim();

            if (((EntityMessage)objEvent).Location != location) {
                ((EntityMessage)objEvent).Location = location;
            }
            //set start/End date
            String dateTimeStart = startDate + " " + startTime.PadLeft(5, '0');
            // Times are left-padded to five characters, so "9:30" becomes "09:30" and the combined
            // string matches the "dd/MM/yyyy HH:mm" pattern used by ParseExact.
            String dateTimeEnd = endDate + " " + endTime.PadLeft(5, '0');
            // A date that does not match the pattern is logged and the previous StartDate is kept.
            // The same holds for EndDate below.
            try
            {
                ((EntityMessage)objEvent).StartDate = DateTime.ParseExact(dateTimeStart, "dd/MM/yyyy HH:mm", null);
            }
            catch (Exception exc)
            {
                BusinessElmah.Log(exc, "");
            }
            try
            {
                ((EntityMessage)objEvent).EndDate = DateTime.ParseExact(dateTimeEnd, "dd/MM/yyyy HH:mm", null);
            }
            catch (Exception exc)
            {
                BusinessElmah.Log(exc, "");
            }
            //set Reminder
            ((EntityMessage)objEvent).ReminderOn = reminder;
            ((EntityMessage)objEvent).ReminderUnit = durationUnit;
            // A non-numeric reminder value is logged and the previous ReminderValue stays in
            // place, while ReminderOn and ReminderUnit are still updated.
            try
            {
                ((EntityMessage)objEvent).ReminderValue = int.Parse(durationValue);
            }
            catch (Exception exc)
            {
                BusinessElmah.Log(exc, "");
            }

            // Title and content are written only when they changed. The DestinationType and
            // DestinationId set right after come from the radio flags and replace the
            // DestinationType assigned inside the destinationVisible block.
            if (((EntityMessage)objEvent).Title != title) {
                ((EntityMessage)objEvent).Title = title;
            }
            if (((EntityMessage)objEvent).Content != content) {
                ((EntityMessage)objEvent).Content = content;
            }
            ((EntityMessage)objEvent).AllowComments = allowComment;
            ((EntityMessage)objEvent).DestinationType = destinationType;
            ((EntityMessage)objEvent).DestinationId = destinationId;
            // The mission id is written only once. If the event already carries a MissionId
            // property, a later save with another mission does not change it.
            if (missionId > 0 && string.IsNullOrEmpty(objEvent.GetExtProp("MissionId")))
            {
                objEvent.SetExtProp("MissionId", missionId.ToString());
            }
            // This single Update persists every property set above. Attachments and instructors
            // are handled afterwards because they need the stored EventId.
            objEvent.Update();

            //Upload attachments

            if (hasFileUploadPerm)
            {
                // An upload is kept only when its extension passes the white list and its name,
                // without the extension, has no special characters. Other files are skipped
                // silently.
                foreach (AttachmentItem file in uploadAttachments.Items)
                {
                    if (BusinessCommon.IsInWhiteList(file.FileName) && !Utils.HasSpecificCaracters(Path.GetFileNameWithoutExtension(file.FileName)))
                    {
                        Document objFile = new Document();
                        // The document record is created and linked before the file is moved, so
                        // StorageLocation and StorageFileName are known. The move happens only if
                        // the storage folder exists or can be created; the scan runs in either
                        // case.
                        objFile.Create(projectId, authorId, file.FileName, file.FileSize, false);
                        objFile.LinkTo(sourceType, objEvent.EventId);
                        if (Utils.CreateFolder(objFile.StorageLocation))
                        {
                            file.MoveTo(objFile.StorageLocation + objFile.StorageFileName);
                        }
                        BusinessCommon.ScanFileIsClean(objFile.StorageLocation + objFile.StorageFileName);

                        // The extension is the text after the last dot, lowercased. "photo.JPG"
                        // gives "jpg"; a name with no dot gives the whole lowercased name, because
                        // LastIndexOf returns -1.
                        string extension = file.FileName.Substring(file.FileName.LastIndexOf(".") + 1).ToLower();
                        if (Utils.IsImageExtension(extension))
                        {
                            // Images get two resized copies in a per-project thumbnail folder:
                            // "tb_" uses the thumbnail bounds and "pr_" the preview bounds, and
                            // both keep the original extension appended.
                            string storageLocation = CfgVar.THUMBNAIL_STORAGE_PATH + "tipi_" + projectId.ToString() + "\\";
                            Utils.CreateFolder(storageLocation);

                            string fileName = objFile.StorageLocation + objFile.StorageFileName;

                            string thumbnailFile = storageLocation + "tb_" + objFile.StorageFileName + "." + extension;
                            Utils.ResizeImage(fileName, thumbnailFile, CfgVar.THUMBNAIL_MAX_WIDTH, CfgVar.THUMBNAIL_MAX_HEIGHT);

                            string previewFile = storageLocation + "pr_" + objFile.StorageFileName + "." + extension;
                            Utils.ResizeImage(fileName, previewFile, CfgVar.PREVIEW_MAX_WIDTH, CfgVar.PREVIEW_MAX_HEIGHT);
                        }
                        else if (Utils.IsVideoExtension(extension))
                        {
                            // Videos are flagged on the document and given a video service name,
                            // then saved again, since the record was already created above.
                            objFile.IsVideo = true;
                            objFile.VideoService = "Viddler";
                            objFile.Update();
                        }
                    }
                }
            }

            // The instructor set is replaced. The old ids are read first, all rows are deleted,
            // then the passed ids are saved. An email goes only to instructors who were not there
            // before: old [3,5] and new [5,8] email 8 alone.
            var oldInstructors = ServicesEvent.GetInstructors(objEvent.EventId).Select(x => x.PMemberId).ToList();
            ServicesEvent.DeleteInstructor(objEvent.EventId, 0);
            instructors.ForEach(x => ServicesEvent.SaveInstructor(objEvent.EventId, x, 0));
            foreach (var idInstructor in instructors)
            {
                if (!oldInstructors.Contains(idInstructor))
                {
                    BusinessEmail.SendInstructorAddedEmail(ServicesEvent.Get(objEvent.EventId), Services.Common.CurrentPMember,
                        ServicesPMember.Get(idInstructor), "");
                }
            }
            
            // The trace action is "created" when this call built the event (isnew false) and
            // "updated" otherwise. It carries the linked idea id and title, or the empty idea's
            // title when none was linked.
            new TraceLogManager(!isnew ? "created" : "updated", "event", objEvent.MessageId, new { resourceId = id, resourceTitle = ei.Title });

            return objEvent;
        }

        #region add events methods

       


        /// <summary>
        /// link the resource
        /// </summary>
        /// <param name="sessionId">session Identification</param>
        /// <param name="resourceId">resource Identification</param>
        public static void LinkResource(int sessionId, int resourceId)
        {
            // Links the session to the resource through the event service.
            ServicesEvent.LinkToIdea(sessionId, resourceId);
        }

        /// <summary>
        /// save organizations
        /// </summary>
        /// <param name="organizationsId">organizations Identification</param>
        /// <param name="sessionId">session Identification</param>
        public static void AddOrganizations(List<int> organizationsId, int sessionId)
        {
            // Adds the given organizations to the session's message record.
            ServicesMessage.AddOrganizations(organizationsId, sessionId);
        }

          /// <summary>
        /// add destination
        /// </summary>
        /// <param name="listId">list Identification</param>
        /// <param name="sessionId">session Identification</param>
        public static void AddDestination(int listId, int sessionId)
        {
            // Adds one list as a destination of the session's message record.
            ServicesMessage.AddDestination(listId, sessionId);
        }

        #endregion

        /// <summary>
        /// return lits of schdulepers days happend by ','
        /// </summary>
        /// <param name="session">current session</param>
        public static string GetTextFromSchedulesPerDays(EntityEvent session) {
            // Builds a display line from SYS_SESSION_SCHEDULES_PERDAY, where each comma-separated
            // entry is "start-end" in hours. "8-12,13-17" gives "J1 8h - 12h /J2 13h - 17h /".
            var text = string.Empty;
            string schedules = GetExtProp("SYS_SESSION_SCHEDULES_PERDAY", session.MessageId);
            if (String.IsNullOrEmpty(schedules))
                text = string.Empty;
            else
            {
                var schedulesPerDay = (!String.IsNullOrEmpty(schedules) ? schedules.Split(',') : null);
                // A single schedule entry produces an empty string, so only multi-day schedules
                // are shown.
                if (schedulesPerDay != null && schedulesPerDay.Length > 1)
                {
                    var countDay = 1;
                    foreach (var schedulePerDay in schedulesPerDay)
                    {
                        var schedule = schedulePerDay.Split('-');
                        // Entries without a dash are skipped and do not advance the day counter.
                        // Non-numeric hours print as 0.
                        if (schedule.Length > 1)
                        {
                            int timeStart;
                            int.TryParse(schedule[0], out timeStart);
                            int timeEnd;
                            int.TryParse(schedule[1], out timeEnd);
                            text += string.Format("J{0} {1}h - {2}h /", countDay, timeStart, timeEnd);
                            countDay++; 
                        }
                    }
                }
            }
            return text;
        }

        /// <summary>
        /// Chains the presential resources of a learning path from startDate and returns the last
        /// one's end date. Start Monday, durations 2 and 3, skips 0 and 1: resource 1 ends Tuesday;
        /// Wednesday is skipped to Thursday; resource 2 ends the next Monday.
        /// </summary>
        public static string GetLearningPathEndDate(int learningPathId, string startDate)
        {
            // An unparsable startDate leaves dateStart at DateTime.MinValue. An unknown learning
            // path returns that same start date unchanged.
            DateTime.TryParse(startDate, out var dateStart);
            EntitySpoc learningPath = BusinessSpoc.Get(learningPathId);

            DateTime endDate = dateStart;
            // Whether Saturdays and Sundays count as working days is read once and reused for
            // every step of the chain.
            bool weekendEnabled = FeaturesManager.Events.IsWeekendEnabled;

            if (learningPath != null)
            {
                // Presential resource ids are mapped to the idea ids of their learn copies in the
                // current project. These are the ids that hold the SYS_REC_PARC_DURATION property.
                IEnumerable<int> resourcesIds = 
                    BusinessSpoc.GetPresentialResourcesId(learningPath.IdeaId).Select(x => BusinessResource.GetLearnResource(x, BusinessCommon.CurrentProjectId).IdeaId);

                var daysSkip = GetDaysSkip(learningPathId, resourcesIds);
                int countSkip = 0;
                foreach (var resourceId in resourcesIds)
                {
                    #region Skip days
                    // The skip for the resource at position n is applied to its start before its
                    // duration is counted. Resources beyond the skip array get no skip.
                    if (daysSkip.Length > countSkip)
                    {
                        if (daysSkip[countSkip] > 0)
                        {
                            dateStart = AddWorkingDays(dateStart, daysSkip[countSkip], weekendEnabled);
                        }
                        countSkip++;
                    }
                    #endregion

                    #region Planning duration
                    // A missing or invalid duration parses to 0 and is treated like 1, so the
                    // resource then starts and ends on the same day.
                    int.TryParse(BusinessResource.GetExtProp("SYS_REC_PARC_DURATION", resourceId), out var planningDuration);

                    // A duration of d days ends d - 1 working days after the start. The next
                    // resource starts one working day after this end.
                    endDate = planningDuration > 1 ? AddWorkingDays(dateStart, planningDuration - 1, weekendEnabled) : dateStart;
                    dateStart = AddWorkingDays(endDate, 1, weekendEnabled);
                    #endregion
                }
            }
            // The end date is returned formatted with the current culture's default DateTime
            // pattern.
            return endDate.ToString();
        }
        
        /// <summary>
        /// Moves dateFrom forward by a number of days. With weekends enabled these are calendar
        /// days; otherwise Saturday and Sunday are jumped over. A null flag takes the
        /// Monday-to-Friday path.
        /// </summary>
        private static DateTime AddWorkingDays(DateTime dateFrom, int days, bool? weekendEnabled = null)
        {
            if (weekendEnabled.HasValue && weekendEnabled.Value)
            {
                // Splitting into whole weeks and a remainder still adds exactly days: 10 gives one
                // week plus 3 single days.
                var div = days / 7;
                days %= 7;

                while (days-- > 0)
                {
                    dateFrom = dateFrom.AddDays(1);
                }
                return dateFrom.AddDays(div * 7);
            }
            else
            {
                // Five working days equal one calendar week, so whole blocks of five become div *
                // 7 calendar days added at the end, and only the remainder is walked day by day.
                var div = days / 5;
                days %= 5;
                
                // A weekend start is first moved to Monday, so adding 0 days to a Saturday returns
                // the following Monday.
                while (dateFrom.DayOfWeek == DayOfWeek.Saturday || dateFrom.DayOfWeek == DayOfWeek.Sunday)
                    dateFrom = dateFrom.AddDays(1);

                // Landing on a Saturday jumps two more days to Monday. From Friday, 1 day gives
                // Monday. From Wednesday, 7 days gives a remainder of 2 (Thursday, Friday) plus
                // one week, which is the next Friday.
                while (days-- > 0)
                {
                    dateFrom = dateFrom.AddDays(1);
                    if (dateFrom.DayOfWeek == DayOfWeek.Saturday)
                    {
                        dateFrom = dateFrom.AddDays(2);
                    }
                }
                return dateFrom.AddDays(div * 7);
            }
        }

        /// <summary>
        /// Lists the places used by events in the current project.
        /// </summary>
        public static IEnumerable<EntityPlace> GetAllUsedPlaces() {
            return ServicesEvent.GetAllUsedPlaces(BusinessCommon.CurrentProjectId);
        }
        public static IEnumerable<EntityEventRegistration> GetEventRegistration(Int32 messageId) {
            return ServicesMessage.GetEventRegistration(messageId);
        }

        /// <summary>
        /// Returns remaining seats for the event with this external id, or null when none is found.
        /// With capacity 20 and 12 registrations it returns 8.
        /// </summary>
        public static int? GetEventAvailabilityByExtId(string messageExtId)
        {
            // The external id is looked up in project 1, a fixed value, not in the current
            // project.
            int? eventId = Get(1, messageExtId)?.MessageId;

            if (eventId == null)
                return null;
            
            // Every registration row is counted, whatever its status.
            int counter = ServicesMessage.GetEventRegistration(eventId.Value).Count();
            return Get(eventId.Value).Capacity - counter;
        }

        public static IEnumerable<EntityEventRegistration> GetEventRegistrationWithMemberDetails(Int32 messageId) {
            return ServicesMessage.GetEventRegistrationWithMemberDetails(messageId);
        }

        /// <summary>
        /// Lists the messages the project member is registered to for the given idea.
        /// </summary>
        public static List<EntityMessage> GetEventRegistration(Int32 projectMemberId, Int32 ideaId) {
            return ServicesPMember.GetEventRegistration(projectMemberId, ideaId);
        }

        /// <summary>
        /// Lists all instructors known to the event service, without a project filter in this call.
        /// </summary>
        public static IEnumerable<EntityPMember> GetAllUsedInstructors()
        {
            return ServicesEvent.GetAllInstructors();
        }


        /// <summary>
        /// Get request cancellation status text
        /// </summary>
        /// <param name="requestCancellationStatus"></param>
        /// <returns></returns>
        public static string GetRequestCancellationStatusText(string requestCancellationStatus)
        {
            // Maps a cancellation-request status to its translated label. Any other value,
            // including null, gives an empty string.
            switch (requestCancellationStatus)
            {
                case "PENDINGCANCELREQ":
                    return BusinessResourceManager.GetStaticTranslation("tRequestCancellationIsPending");
                case "ACCEPTED":
                    return BusinessResourceManager.GetStaticTranslation("tRequestCancellationIsAccepted");
                case "REFUSED":
                    return BusinessResourceManager.GetStaticTranslation("tRequestCancellationIsRefused");

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Save a editor
        /// </summary>
        public static EntityEvent Save(EditorForSession editor, HttpRequestBase request, TempDataDictionary tempData, ExtPropDefKind kind, EntityPMember projectMember)
        {
            // Saves an event from the editor in stages: create or reload, description and
            // attachments, parameters, external id, extended properties, recipient, community,
            // then client post-processing. The CanSave* flags on the editor decide which stages
            // run.
            if (editor != null)
            {
                // No session, or one with EventId 0, means creation. Anything else reloads the
                // stored event so the edits start from its persisted state.
                if (editor.Session == null || editor.Session.EventId == 0)
                {
                    //new creation
                    int projectId = projectMember.ProjectId;
                    int authorId = projectMember.PMemberId;
                    // The title is trimmed only when the Title field exists; a Title whose Value
                    // is null throws here.
                    string title = editor.Title?.Value.Trim();
                    string content = editor.Content?.Value?.Trim();
                    bool allowComments = false;
                    string destinationType = editor.Destinations?.SelectedDestination;
                    int destinationId = 0;
                    // The record is created with comments off and destination id 0. The real
                    // destinations are applied later in the parameters stage. The new id is then
                    // reloaded as a full event.
                    int eventId = ServicesEvent.Create(projectId, authorId, title, content, allowComments, destinationType, destinationId, editor.ResourceId.Value);
                    editor.Session = Get(eventId);
                    // link to current resource
                    if (editor.ResourceId != null)
                    {
                        editor.Resource = BusinessResource.Get(editor.ResourceId.Value);
                        // The new session is linked to the editor's resource, and the loaded
                        // resource is kept on the editor for the trace logs below.
                        ServicesEvent.LinkToIdea(editor.Session.EventId, editor.ResourceId.Value);
                    }

                    // A promotion with an external id field left blank gets one built from the new
                    // event id. It is written to the session later, when ExtId is copied from the
                    // editor.
                    if (editor.ExternalId != null && string.IsNullOrWhiteSpace(editor.ExternalId.Value) && kind == ExtPropDefKind.PROMOTION)
                    {
                        editor.ExternalId.Value = $"JALTAREL_P{eventId}";
                    }

                    new TraceLogManager("created", "event", editor.Session.EventId, new { resourceId = editor.Resource?.IdeaId, resourceTitle = editor.Resource?.Title });
                }
                else
                {
                    editor.Session = Get(editor.Session.EventId);
                    new TraceLogManager("updated", "event", editor.Session.EventId, new { resourceId = editor.Resource?.IdeaId, resourceTitle = editor.Resource?.Title });
                }
                // The description stage writes the trimmed content and attaches files held in
                // TempData under "Attachments".
                if (editor.CanSaveDescriptif)
                {
                    editor.Session.Content = editor.Content?.Value?.Trim();
                    // add attachments

                    if (tempData != null && tempData["Attachments"] != null)
                    {
                        // Each upload becomes a document on the session. The TempData entry is
                        // cleared afterwards so a later save in the same flow does not attach the
                        // same files again.
                        foreach (var upload in ((IEnumerable<BusinessFineUpload>)tempData["Attachments"]))
                        {
                            AddAttachment(upload, editor.Session.EventId, editor.Session.ProjectId);
                        }
                        tempData["Attachments"] = null;
                    }
                }

                var oldIdInstructors = new List<int>();
                var newInstructors = new List<int>();
                if (editor.CanSaveParameters)
                {
                    #region Limited capacity -> event_capacity
                    // Capacity is stored only when limited capacity is ticked; otherwise it is 0.
                    // An unparsable capacity also gives 0, which GetFillingText and
                    // GetRemainingPlacesText report as unlimited.
                    if (editor.LimitedCapacity != null && (bool)editor.LimitedCapacity.Value)
                    {
                        int capacity;
                        int.TryParse(editor.Capacity?.Value, out capacity);
                        editor.Session.Capacity = capacity;

                    }
                    else
                    {
                        editor.Session.Capacity = 0;
                    }
                    #endregion

                    #region Session type -> message.event_type
                    // event type 
                    editor.Session.Type = editor.Type == null ? "REQUEST" : editor.Type.Value;

                    #endregion

                    #region RessourceAdmin extended property

                    // EnableMap is stored as lowercase "true" or "false". An editor without that
                    // field passes an empty string to SetOrDropExtProp.
                    ServicesMessage.SetOrDropExtProp("SYS_EnableMap", editor.EnableMap == null ? string.Empty : editor.EnableMap.Value.ToString().ToLower(), editor.Session.EventId);

                    #endregion

                    #region External link

                    ServicesMessage.SetOrDropExtProp("SYS_ExternalLink", editor.ExternalLink?.Value, editor.Session.EventId);

                    #endregion

                    #region Place list -> place / message_place_link

                    // All place links are removed first, so at most the one place selected below
                    // stays linked.
                    ServicesPlace.PlaceDeleteFrom(editor.Session.EventId);
                    int placeIdSelected;
                    // A place is linked only when free address is explicitly off and Places holds
                    // an integer id. In that case city, postal code and free location are blanked,
                    // so the place is the only address left.
                    if ((editor.FreeAddress != null && !editor.FreeAddress.Value) && editor.Places != null && !string.IsNullOrWhiteSpace(editor.Places.Value) && int.TryParse(editor.Places.Value, out placeIdSelected))
                    {
                        editor.City.Value = string.Empty;
                        editor.PostalCode.Value = string.Empty;
                        editor.Location.Value = string.Empty;

                        ServicesPlace.PlaceAddTo(editor.Session.EventId, placeIdSelected);
                    }

                    #endregion

                    #region Location

                    // The free location comes after the place step, so it is empty whenever a
                    // place was linked just above.
                    editor.Session.Location = editor.Location?.Value?.Trim();

                    #endregion

                    #region City

                    // City, postal code, accuracy, days, hours, tool, speaker, format and
                    // precision are written only when the editor has the field. A missing field
                    // leaves the stored property untouched.
                    if (editor.City != null)
                    {
                        ServicesMessage.SetOrDropExtProp("City", editor.City?.Value, editor.Session.EventId);

                    }
                    #endregion

                    #region PostalCode

                    if (editor.PostalCode != null)
                    {
                        ServicesMessage.SetOrDropExtProp("SYS_PostalCode", editor.PostalCode?.Value, editor.Session.EventId);
                    }
                    #endregion

                    #region LocationAccuracy

                    if (editor.LocationAccuracy != null)
                    {
                        ServicesMessage.SetOrDropExtProp("SYS_LocationAccuracy", editor.LocationAccuracy?.Value, editor.Session.EventId);
                    }
                    #endregion
                    
                    #region Distancing

                    if (editor.NumberDays != null)
                    {
                        ServicesMessage.SetOrDropExtProp("SYS_NumberDays", editor.NumberDays?.Value, editor.Session.EventId);
                    }

                    if (editor.NumberHours != null)
                    {
                        // The decimal point in the hours value is replaced with a comma before
                        // storing, so "3.5" is saved as "3,5".
                        ServicesMessage.SetOrDropExtProp("SYS_NumberHours", editor.NumberHours?.Value?.Replace(".",","), editor.Session.EventId);    
                    }
                    
                    #endregion

                    #region Show in planning

                    if (editor.ShowInPlanning != null)
                    {
                        ServicesMessage.SetOrDropExtProp("SYS_Color", editor.ShowInPlanning.Color.Trim(), editor.Session.EventId);
                        // Planning visibility is stored inverted: ShowInPlanning true is saved as
                        // SYS_HideFromPlanning "false".
                        ServicesMessage.SetOrDropExtProp("SYS_HideFromPlanning", editor.ShowInPlanning.Value ? "false" : "true", editor.Session.EventId);
                    }
                    #endregion

                    #region Tool used
                    if (editor.ToolUsed != null)
                    {
                        ServicesMessage.SetOrDropExtProp("SYS_ToolUsed", editor.ToolUsed?.Value?.Trim(), editor.Session.EventId);
                    }
                    #endregion

                    #region Speaker
                    if (editor.Speaker != null)
                    {
                        ServicesMessage.SetOrDropExtProp("SYS_Speaker", editor.Speaker?.Value?.Trim(), editor.Session.EventId);
                    }
                    #endregion

                    #region Format
                    if (editor.Format != null)
                    {
                        ServicesMessage.SetOrDropExtProp("SYS_Format", editor.Format?.Value?.Trim(), editor.Session.EventId);
                    }
                    #endregion

                    #region Precision
                    if (editor.Precision != null)
                    {
                        ServicesMessage.SetOrDropExtProp("SYS_Precision", editor.Precision?.Value?.Trim(), editor.Session.EventId);
                    }
                    #endregion

                    #region Destination type -> message.destination_type, message.destination_id / list_link, guestaccess

                    // Organizations and current list destinations are cleared first; the selection
                    // posted now is re-added below.
                    ServicesMessage.DeleteOrganizations(editor.Session.EventId);
                    if(editor.Session.Destinations != null && editor.Session.Destinations.Any())
                    {
                        var myList = ServicesPMember.GetLists(projectMember.PMemberId);
                        if (editor.Destinations?.SelectedDestination == "L")
                        {
                            // In list mode, only destinations that are among the member's own
                            // lists are removed when there is no HTTP context or the member lacks
                            // the feature for all destinations. Lists the member does not own are
                            // then kept. In every other case all destinations are removed.
                            if (HttpContext.Current == null || !FeaturesManager.Admin.HasAccessToAllDestinationInEventAdmin)
                            {
                                foreach (var toRemove in editor.Session.Destinations.Where(x => myList.Any(y => y.ListId == x.ListId)))
                                {
                                    ServicesMessage.RemoveDestination(toRemove.ListId, editor.Session.EventId);
                                }
                            }
                            else
                            {
                                foreach (var toRemove in editor.Session.Destinations)
                                {
                                    ServicesMessage.RemoveDestination(toRemove.ListId, editor.Session.EventId);
                                }
                            }
                            
                        }
                        else
                        {
                            foreach (var toRemove in editor.Session.Destinations)
                            {
                                ServicesMessage.RemoveDestination(toRemove.ListId, editor.Session.EventId);
                            }
                        }
                    }
                    
                    // Guest access is always dropped and then set again only for the "G" choice.
                    // Switching away from "G" therefore removes it.
                    ServicesMessage.DropExtProp("guestaccess", editor.Session.EventId);

                    if (editor.Destinations?.SelectedDestination == "L")
                    {
                        //save organizations checked.
                        if (editor.Destinations.Organizations != null && !string.IsNullOrWhiteSpace(editor.Destinations.Organizations.SelectedOrganizations))
                        {
                            List<int> organizationsIdList = new List<int>();
                            // Organization ids come as a comma list; entries that are not integers
                            // are skipped, so "4,x,7" gives [4,7]. Each kept organization is
                            // turned into a list destination by SaveEventOrganizationsDestination.
                            foreach (var organizationId in editor.Destinations.Organizations.SelectedOrganizations.Split(',')){
                                var idorga = 0;
                                if (int.TryParse(organizationId, out idorga))
                                {
                                    organizationsIdList.Add(idorga);
                                }
                            }
                            SaveEventOrganizationsDestination(editor.Session.EventId, organizationsIdList);
                        }
                        if (editor.Destinations.List != null)
                        { 
                            if (editor.Destinations?.List?.Values != null)
                            {
                                // Each posted list id that parses as an integer becomes a
                                // destination. Other values are ignored.
                                foreach (string value in editor.Destinations?.List?.Values)
                                {
                                    int destinationId;
                                    if (int.TryParse(value, out destinationId))
                                    {
                                        ServicesMessage.AddDestination(destinationId, editor.Session.EventId);
                                    }
                                }
                            }
                        }
                    }
                    else if(editor.Destinations?.SelectedDestination == "G")
                    {
                        ServicesMessage.SetExtProp("guestaccess", "true", editor.Session.EventId);
                    }
                    #endregion

                    #region Dates / Message dates
                    if (editor.DateFromTo != null)
                    {
                        try
                        {
                            // The date is first converted from the member's culture, then parsed
                            // as 24-hour "yyyyMMdd HH:mm:ss", with an AM/PM pattern as the
                            // fallback. Empty or unparsable values keep the stored date, and any
                            // exception is swallowed.
                            if (!string.IsNullOrWhiteSpace(editor.DateFromTo.StartDate) && DateTime.TryParseExact(editor.DateFromTo.StartDate.GetStringDateTimeFromSpecificCulture(projectMember.Culture), "yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var startDate))
                            {
                                editor.Session.StartDate = startDate;
                            }
                            else if (!string.IsNullOrWhiteSpace(editor.DateFromTo.StartDate) && DateTime.TryParseExact(editor.DateFromTo.StartDate.GetStringDateTimeFromSpecificCulture(projectMember.Culture), "yyyyMMdd HH:mm:ss tt", CultureInfo.InvariantCulture, DateTimeStyles.None, out var startDateFr))
                            {
                                editor.Session.StartDate = startDateFr;
                            }
                            if (!string.IsNullOrWhiteSpace(editor.DateFromTo.EndDate) && DateTime.TryParseExact(editor.DateFromTo.EndDate.GetStringDateTimeFromSpecificCulture(projectMember.Culture), "yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var endDate))
                            {
                                editor.Session.EndDate = endDate;
                            }
                            else if (!string.IsNullOrWhiteSpace(editor.DateFromTo.EndDate) && DateTime.TryParseExact(editor.DateFromTo.EndDate.GetStringDateTimeFromSpecificCulture(projectMember.Culture), "yyyyMMdd HH:mm:ss tt", CultureInfo.InvariantCulture, DateTimeStyles.None, out var endDateFr))
                            {
                                editor.Session.EndDate = endDateFr;
                            }
                        }
                        catch(Exception) { }
                    }
                    #endregion

                    // The external id is copied here only when non-empty. The copy after this
                    // block writes it even when it is empty.
                    if (editor.ExternalId != null && !string.IsNullOrEmpty(editor.ExternalId.Value))
                    {
                        editor.Session.ExtId = editor.ExternalId.Value;
                    }

                    // The session is saved before instructors are rewritten, so the dates and
                    // destinations are already stored when the instructor emails read the event
                    // back.
                    ServicesMessage.Save(editor.Session);
                    if (editor.Former != null)
                    {
                        // newInstructors holds the instructors stored before this save, and
                        // oldIdInstructors holds the ids posted in the editor. All stored rows are
                        // deleted and the posted ids are saved again.
                        newInstructors = ServicesEvent.GetInstructors(editor.Session.EventId).Select(x => x.PMemberId).ToList();
                        ServicesEvent.DeleteInstructor(editor.Session.EventId, 0);
                        if(editor.Former != null)
                        {

                            if (editor.Former?.Values != null)
                            {
                                // Posted instructor ids are converted with int.Parse, so a
                                // non-numeric value throws here.
                                oldIdInstructors = editor.Former?.Values?.Select(int.Parse).ToList();
                                oldIdInstructors.ForEach(x => ServicesEvent.SaveInstructor(editor.Session.EventId, x, 0));
                                // Emails go only to posted instructors who were not stored before,
                                // and only during a web request for a session without a parent.
                                // Child sessions saved by SaveLinkedSessions therefore send none.
                                if (HttpContext.Current != null && !editor.HasParent)
                                {
                                    foreach (var idInstructor in oldIdInstructors)
                                    {
                                        if (!newInstructors.Contains(idInstructor))
                                        {
                                            BusinessEmail.SendInstructorAddedEmail(ServicesEvent.Get(editor.Session.EventId), projectMember, ServicesPMember.Get(idInstructor), "");
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // This runs whether or not the parameters stage did. An editor external id field,
                // even empty, overwrites ExtId, and the session is saved again.
                if (editor.ExternalId != null)
                {
                    editor.Session.ExtId = editor.ExternalId.Value;
                }
                ServicesMessage.Save(editor.Session);

                // Dynamic extended properties are read from request fields prefixed
                // "dynamicalExtProp." for the given kind.
                if (editor.CanSaveExtentedProperties)
                {
                    BusinessExtPropDef.Save("dynamicalExtProp.", editor.Session.EventId, kind, request, editor.Session.ProjectId);
                }

                #region Recipient

                // An empty recipient drops SYS_RECIPIENT; otherwise the trimmed value is stored.
                if (editor.Recipient != null)
                {
                    if (string.IsNullOrEmpty(editor.Recipient.Value))
                    {
                        ServicesMessage.DropExtProp("SYS_RECIPIENT", editor.Session.EventId);
                    }
                    else
                    {
                        ServicesMessage.SetOrDropExtProp("SYS_RECIPIENT", editor.Recipient.Value.Trim(), editor.Session.EventId);
                    }
                }
                #endregion

                #region Community
                // The community flag is stored as the bool's ToString ("True" or "False").
                if (editor.EnableCommunity != null)
                {
                    ServicesMessage.SetExtProp("SYS_EnableCommunity", editor.EnableCommunity.Value.ToString(), editor.Session.EventId);

                    if (editor.EnableCommunity.Value)
                    {
                        int communityProjectId;
                        // A community project is created only when none is recorded yet. A stored
                        // SYS_CommunityId is reused on later saves, even if the title has changed
                        // since.
                        int.TryParse(editor.Session.GetExtPropKey("SYS_CommunityId"), out communityProjectId);

                        //Project doesn't exist
                        if (communityProjectId == 0)
                        {
                            // The project is named "Community - " plus the editor title and is
                            // created under the session's project. Its id is kept only when
                            // creation returned a positive id.
                            var project = BusinessProject.Create(projectMember.MemberId, $"Community - {editor.Title.Value}", ProjectKind.COMMUNITY, projectMember.ProjectId);
                            if (project != null && project.ProjectId > 0)
                            {
                                ServicesMessage.SetExtProp("SYS_CommunityId", project.ProjectId.ToString(), editor.Session.EventId);
                            }
                        }
                    }
                }
                #endregion

                // Client post-processing runs twice on the saved session: once with the kind, once
                // with the resource id and "update". ResourceId must have a value here.
                BusinessCommonClient.Instance.InvokeClientPostProcess(MethodInfo.GetCurrentMethod(), editor.Session, new List<object>() { kind });
                BusinessCommonClient.Instance.InvokeClientPostProcess(MethodInfo.GetCurrentMethod(), editor.Session, new List<object>() { editor.ResourceId.Value, "update" });
            }
            
            return editor.Session;
        }

        /// <summary>
        /// Each organization is mapped to its destination list, created if needed, and that list is
        /// added to the message. Organizations for which no destination is returned are skipped.
        /// </summary>
        public static void SaveEventOrganizationsDestination(int messageId, List<int> organizationsId){
            foreach(int idorga in organizationsId)
            {
                // we create a destination for this organization
                int? destinationOrga = BusinessOrganization.GetOrCreateOrganizationDestination(idorga);
                if(destinationOrga != null){
                    // and we add it
                    ServicesMessage.AddDestination((int)destinationOrga, messageId);
                }
            }   
        }

        /// <summary>
        /// Get event list to registration
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="resourceId"></param>
        /// <param name="status"></param>
        public static IEnumerable<EntityEventRegistration> GetEventRegistrationList(int sessionId, int resourceId, string status)
        {
            return ServicesEvent.GetEventRegistrationList(sessionId, resourceId, status);
        }

        /// <summary>
        /// Copies onto the event every extended property that is defined for sessions and has a
        /// non-empty value on the resource. If the resource has the key more than once, the first
        /// entry is used.
        /// </summary>
        public static void CopyExtentedPropertiesFromResource(int eventId, List<EntityIdeaExtProp> ideaExpPropList, IEnumerable<EntityExtPropDef> sessionExtProps)
        {
            foreach (var item in sessionExtProps)
            {
                if (ideaExpPropList.Any(x => x.Key == item.Key && !string.IsNullOrEmpty(x.Value)))
                    ServicesMessage.SetExtProp(item.Key, ideaExpPropList.First(x => x.Key == item.Key).Value, eventId);
            }

        }

        /// <summary>
        /// Get saved days to unlimited time events or get number days 
        /// </summary>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <param name="sessionId"></param>
        /// <param name="weekendEnabled"></param>
        /// <returns>Number days</returns>
        public static string GetDaysEvent(DateTime startDate, DateTime endDate, int sessionId, bool? weekendEnabled = false)
        {
            // Sessions with unlimited time return an empty string. Otherwise the stored
            // SYS_NumberDays is used, and when it is 0 or missing the count is computed from the
            // dates.
            bool.TryParse(GetExtProp("SYS_UnlimitedTime", sessionId), out bool unlimitedTime);
            if (unlimitedTime)
            {
                return string.Empty;
            }

            int.TryParse(ServicesMessage.GetExtProp("SYS_NumberDays", sessionId), out int daysEvent);
            if (daysEvent == 0)
                daysEvent = GetNumberDays(startDate, endDate, weekendEnabled);

            return daysEvent.ToString();
        }


        /// <summary>
        /// Get the number of days between two dates
        /// </summary>
        /// <param name="startDate">the start date of an event in this day</param>
        /// <param name="endDate">the end date of an event in this day</param>
        /// <param name="weekendEnabled">weekend enabled in the project</param>
        /// <returns>A number of days</returns>
        public static int GetNumberDays(DateTime startDate, DateTime endDate, bool? weekendEnabled = false)
        {
           
            // A null flag reads the project's weekend setting; the default parameter is false,
            // which means Monday to Friday.
            if (!weekendEnabled.HasValue)
                weekendEnabled = FeaturesManager.Events.IsWeekendEnabled;

            if (weekendEnabled.Value)
            {
                // With weekends counted, the result is whole elapsed days plus one, and times are
                // not normalized: Monday 14:00 to Tuesday 10:00 elapses 0 whole days and gives 1.
                if ((endDate - startDate).Days <= 0)
                {
                    return 1;
                }
                
                return (endDate - startDate).Days + 1;
            }
            else
            {
                //Normalize dates
                startDate = new DateTime(startDate.Year, startDate.Month, startDate.Day, 0, 0, 0);
                // Without weekends both dates are cut to midnight, then a weekday count is built
                // from the calendar span.
                endDate = new DateTime(endDate.Year, endDate.Month, endDate.Day, 0, 0, 0);
                
                double result = 0; 
                result += 1;
                // The span is scaled by 5/7 and corrected by the weekday difference. Monday to
                // Friday: span 4, weekdays 1 and 5, (20 + 8) / 7 = 4, plus 1 = 5. Monday to next
                // Monday: 35 / 7 = 5, plus 1 = 6.
                result += ((endDate - startDate).TotalDays * 5 - ((int)startDate.DayOfWeek - (int)endDate.DayOfWeek) * 2) / 7; 
                // An end on Saturday or a start on Sunday would count one weekend day too many, so
                // each removes one.
                if (endDate.DayOfWeek == DayOfWeek.Saturday) result--; 
                if ((int)startDate.DayOfWeek == 0) result--;
                
                // The double is truncated, and anything at or below zero becomes 1, so a result of
                // at least one day is returned.
                return result > 0 ? (int)result: 1 ; 
            }
        }

        /// <summary>
        /// get the dates of days included in between StartDate and EndDate
        /// </summary>
        /// <param name="StartDate"></param>
        /// <param name="EndDate"></param>
        /// <returns>an array of date</returns>
        public static IEnumerable<DateTime> GetEventDays(DateTime StartDate, DateTime EndDate)
        {
            // Dates from Utils.EachDay are sorted; without weekends, Saturdays and Sundays are
            // removed and duplicates are dropped first.
            if (FeaturesManager.Events.IsWeekendEnabled)
                return Utils.EachDay(StartDate, EndDate).OrderBy(x => x).ToList();
            else
                return
                    Utils.EachDay(StartDate, EndDate)
                        .Where(st => st.DayOfWeek != DayOfWeek.Saturday && st.DayOfWeek != DayOfWeek.Sunday).Distinct().OrderBy(x => x).ToList();
        }

        public static DateTime GetEndDate(int numberDays, DateTime startDate, bool weekendEnabled)
        {
            // The end time is the start's hour plus the configured hours per day plus one, on the
            // start's calendar day, and then numberDays are added.
            DateTime result = new DateTime(startDate.Year, startDate.Month, startDate.Day);
            result = result.AddHours(startDate.Hour + CfgVar.EVENT_NUMBER_HOURS_PER_DAY + 1);//event default number time
            
            DateTime finalEndDate = result.AddDays(numberDays);

            if (weekendEnabled)
                return finalEndDate;

            // Each Saturday or Sunday met before the end pushes the end one day later, and the
            // loop keeps running against the moved end. From Friday with 3 days the end moves from
            // Monday to Wednesday.
            for (DateTime date = startDate; date < finalEndDate; date = date.AddDays(1))
            {
                if (date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday)
                    finalEndDate = finalEndDate.AddDays(1);
            }
            return finalEndDate;
        }

        public static void AddAttachment(BusinessFineUpload upload, int sessionId, int projectId)
        {
            try
            {
                // Nothing happens without a positive session id and a file name. Any exception in
                // the whole method is logged and swallowed.
                if (sessionId > 0 && upload != null && upload.Filename != null)
                {
                    string sourceFile = CfgVar.DOC_STORAGE_TEMPDIR + upload.Filename;
                    // The file name is joined to the temp folder and must still resolve inside it.
                    // A name such as "..\\x" that climbs out of the folder makes the method
                    // return.
                    if (!IsInFolder(CfgVar.DOC_STORAGE_TEMPDIR, sourceFile))
                    {
                        return;
                    }

                    Document docFile = new Document();

                    int sizeFile;
                    // The stream length goes through a string to reach an int. A length above
                    // Int32.MaxValue fails TryParse and is stored as 0.
                    int.TryParse(upload.InputStream.Length.ToString(), out sizeFile);

                    // Kind 0 marks an ordinary attachment; the signature sheet method uses 1. The
                    // sender is the current project member, not the session author.
                    EntityDocument file = new EntityDocument { ProjectId = projectId, SenderId = Services.Common.CurrentPMember.PMemberId, OriginalFileName = upload.Filename, FileSize = sizeFile, ObjectId = sessionId, Kind = 0 };
                    docFile.Create(file);
                    docFile.LinkTo("message", sessionId);
                    if (Utils.CreateFolder(docFile.StorageLocation))
                    {
                        // The temp file is copied, not moved, and only when the storage folder
                        // exists or could be created.
                        File.Copy(sourceFile, docFile.StorageLocation + docFile.StorageFileName);
                    }

                    // Same extension rule and thumbnail or video handling as the first Save, but
                    // the document is linked to "message".
                    string extension = upload.Filename.Substring(upload.Filename.LastIndexOf(".") + 1).ToLower();
                    if (Utils.IsImageExtension(extension))
                    {
                        string storageLocation = CfgVar.THUMBNAIL_STORAGE_PATH + "tipi_" + projectId.ToString() + "\\";
                        Utils.CreateFolder(storageLocation);

                        string fileName = docFile.StorageLocation + docFile.StorageFileName;

                        string thumbnailFile = storageLocation + "tb_" + docFile.StorageFileName + "." + extension;
                        Utils.ResizeImage(fileName, thumbnailFile, CfgVar.THUMBNAIL_MAX_WIDTH, CfgVar.THUMBNAIL_MAX_HEIGHT);

                        string previewFile = storageLocation + "pr_" + docFile.StorageFileName + "." + extension;
                        Utils.ResizeImage(fileName, previewFile, CfgVar.PREVIEW_MAX_WIDTH, CfgVar.PREVIEW_MAX_HEIGHT);
                    }
                    else if (Utils.IsVideoExtension(extension))
                    {
                        docFile.IsVideo = true;
                        docFile.VideoService = "Viddler";
                        docFile.Update();
                    }
                }
            }
            catch (Exception e)
            {
                BusinessElmah.Log(e, "");
            }
        }


        /// <summary>
        /// Normalizes both paths with GetFullPath and checks a case-insensitive prefix. An empty
        /// folder means the current directory.
        /// </summary>
        private static bool IsInFolder(string folder, string path)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                // A trailing separator is added so that a sibling folder sharing a prefix does not
                // match: with root "C:\\tmp\\", the path "C:\\tmp2\\a" fails.
                root += Path.DirectorySeparatorChar;
            }
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        public static void AddAttachmentSignatureSheet(BusinessFineUpload upload, int sessionId, int projectId)
        {
            try
            {
                // Unlike AddAttachment, the upload is written straight to storage with SaveAs.
                // There is no temp-folder check, folder creation or thumbnail step.
                if (sessionId > 0 && upload != null && upload.Filename != null)
                {
                    Document docFile = new Document();

                    int sizeFile;
                    int.TryParse(upload.InputStream.Length.ToString(), out sizeFile);

                    EntityDocument file = new EntityDocument { ProjectId = projectId, SenderId = Services.Common.CurrentPMember.PMemberId, OriginalFileName = upload.Filename, FileSize = sizeFile, ObjectId = sessionId, Kind = 1 };
                    docFile.Create(file);
                    docFile.LinkTo("message", sessionId);

                    upload.SaveAs(docFile.StorageLocation + docFile.StorageFileName);

                }
            }
            catch (Exception e)
            {
                BusinessElmah.Log(e, "");
            }
        }


        /// <summary>
        /// Get comming events (not filtered by projectmemebr visibilty)
        /// </summary>
        /// <param name="ideaId"></param>
        /// <returns></returns>
        public static IEnumerable<EntityMessage> GetUpcomingResourcesSessions(int ideaId)
        {
            // Passing true asks the idea service for upcoming events. GetResourcesSessions passes
            // false for the same idea.
            return ServicesIdea.GetEvents(ideaId, true);
        }

        public static EntityEvent Get(int eventId)
        {
            return ServicesEvent.Get(eventId);
        }
        /// <summary>
        /// Get the resourceId linked to the event
        /// </summary>
        /// <param name="sessionId"></param>
        /// <returns></returns>
        public static int GetLinkedResourceId(int sessionId)
        {
            // Returns the linked idea id of the session as an int.
            return ServicesEvent.GetLinkedIdeaIdInt(sessionId);
        }

        /// <summary>
        /// Get messages with a parent 
        /// </summary>
        /// <param name="parentId"></param>
        /// <returns></returns>
        public static List<EntityMessage> GetByParentId(int parentId, int? resourceId = null)
        {
            return ServicesMessage.GetByParentId(parentId, resourceId);
        }

        public static EntityIdea GetLinkedIdea(int eventId)
        {
            EntityIdea result = null; 
            // Returns null when no positive idea id is linked; otherwise it loads the full
            // resource.
            var id = ServicesEvent.GetLinkedIdeaIdInt(eventId);
            if (id > 0)
                result = BusinessResource.Get(id);
            return result; 
        }

        #region Event Registration

        /// <summary>
        /// Get event where the current or user given member is registered
        /// </summary>
        /// <param name="projectMemberId">projectMemberId</param>
        /// <returns>list of EntityMessage</returns>
        public static IEnumerable<EntityMessage> GetEventRegistrationByProjectMember(int projectMemberId)
        {
            return ServicesPMember.GetEventRegs(projectMemberId);
        }

        public static EntityEventRegistration GetEventRegistrationByEvent(int projectMemberId, int eventId)
        {
            return ServicesPMember.GetEventRegistrationByEvent(projectMemberId, eventId);
        }

        public static EntityEventRegistration GetEventRegistrationById(int Id)
        {
            return ServicesPMember.GetEventRegistrationById(Id);
        }

        public static EntityMessage GetEventReg(int projectMemberId, int sessionId)
        {
            return ServicesPMember.GetEventReg(projectMemberId, sessionId);
        }

        /// <summary>
        /// Builds the signature sheet. With a section, the accepted ghost registrations of that
        /// section are passed as project members; without one, null is passed and only the event id
        /// is used.
        /// </summary>
        public static string GenerateRegistrationSheet(int eventId, int? sectionId = null)
        {
            var addOrganizationExternalId = FeaturesManager.Events.Documents.RegistrationSheetAddOrganizationExternalId;

            List<EntityPMember> ghostRegistrationAcceptedProjectMembers = null;
            if (sectionId != null)
            {
                var eventIdea = ServicesEvent.GetLinkedIdeaId(eventId);
                ghostRegistrationAcceptedProjectMembers = GetGhostRegistration(eventId, eventIdea.IdeaId, "ACCEPTED", sectionId)
                    .Select(x => BusinessProjectMember.Get(x.ProjectMemberId)).ToList();
            }

            return ServicesDocument.GenerateSignatureSheet(eventId, sectionId, addOrganizationExternalId, ghostRegistrationAcceptedProjectMembers);
        }


        /// <summary>
        /// Save the registration of a project member to an event
        /// </summary>
        /// <param name="projectMemberId">projectMemberId</param>
        /// <param name="eventId">eventId</param>
        /// <returns>true if the registration was updated</returns>
        public static bool SaveProjectMemberRegistration(int projectMemberId, int eventId,
            bool? mandatory = null, string status = null, int assignerId = 0, bool propagation = false, bool? updateLinkedSession = false,
            bool IsStateless = false)
        {
            // Creates or changes one member's registration, writes the assignment row, traces,
            // emails and optionally propagates. It returns true only when ManageRegistration
            // succeeded.
            EntityPMember pm = BusinessProjectMember.Get(projectMemberId);
            EntityMessage eventReg = ServicesPMember.GetEventReg(projectMemberId, eventId); 
            // The member's own culture is used for emails when set; otherwise the current culture.
            string culture = string.IsNullOrWhiteSpace(pm?.Culture) ? BusinessCommon.CurrentCulture : pm.Culture;
            
            EntityEvent session = Get(eventId);
            if (IsStateless)
            {
                // In stateless mode session.GetResource is replaced with a loader that passes
                // IsStateless to ServicesEvent.GetLinkedResource, before session.Resource is read
                // below.
                session.GetResource = (resourceId) => ServicesEvent.GetLinkedResource(resourceId, IsStateless);
            }
            
            // A first registration requested as PENDING becomes INCOMPLETE when the event
            // redirects registration (unlimited time plus feature) and the incomplete-status
            // feature is on in the member's project.
            if (eventReg == null && status == "PENDING" &&
                RedirectRegistration(eventId, pm.ProjectId) &&
                Features.Instance.IsEnabled("EventIncompleteStatusEnabled", pm.ProjectId))
            {
                status = "INCOMPLETE";
            }
            // Without an explicit assigner, the current member is recorded as assigner.
            if (assignerId == 0)
            {
                assignerId = BusinessCommon.CurrentPMember.PMemberId;
            }
            // Nothing is done for an unknown event or one without a linked resource; the method
            // then returns false.
            if (session != null && session.Resource != null)
            {
                bool statusChanged = false;
                bool isTemplateSpoc = false;
                // isTemplateSpoc decides the trace object type ("promotion" or "event") and
                // whether the member is also added to the session's learning path.
                if (BusinessSpoc.IsSpoc(session.Resource.IdeaId))
                    isTemplateSpoc = true;

                // A registration row is created only when none exists and the request succeeds.
                if (eventReg == null && ServicesPMember.RequestEventRegistration(eventId, projectMemberId))
                {
                    if (string.IsNullOrWhiteSpace(status))
                    {
                        // When no status is given, OPEN events accept at once, REQUEST events go
                        // PENDING, and any other type gets no status, so nothing more is written
                        // for the new row.
                        status = session.EventType == "OPEN" ? "ACCEPTED" : string.Empty;
                        status = session.EventType == "REQUEST" ? "PENDING" : status;
                    }
                    if (!string.IsNullOrWhiteSpace(status))
                    {
                        // The status is stored, and an assignment row for the resource is written
                        // with the same status.
                        ServicesPMember.UpdateEventRegistration(eventId, status, null, projectMemberId);

                        // here we add a line in the asgn table if the new status is accepted

                        BusinessAssignedResource.Save(assignerId, session.Resource.IdeaId, eventId, status, null, null, projectMemberId, IsStateless);

                        if(isTemplateSpoc)
                            BusinessSpoc.AddProjectMemberToSession(projectMemberId, eventId,isStateless:IsStateless);

                        new TraceLogManager("registered", isTemplateSpoc? "promotion" : "event",  eventId, new { memberId = projectMemberId, memberLastname = pm.LastName, memberFirstname = pm.FirstName, memberEmail = pm.Email, memberExternalId = pm.Member.ExternalId, resourceId = session.Resource.IdeaId, resourceTitle = session.Resource.Title });

                        // The registration is reloaded so the block below sees the new row.
                        // statusChanged makes that block run and skips the status-change trace,
                        // since "registered" was already logged.
                        eventReg = ServicesPMember.GetEventReg(projectMemberId, eventId);
                        statusChanged = true;
                    }
                }
                if (eventReg != null)
                {
                    // The comparison is case-insensitive, so "accepted" against "ACCEPTED" does
                    // nothing. A new row or a CANCELED request always proceeds.
                    if (eventReg.Status?.ToUpper() != status?.ToUpper() || statusChanged || status?.ToUpper() == "CANCELED")
                    {
                        // All later work, including emails, propagation and post-processing,
                        // depends on ManageRegistration reporting success.
                        if (ServicesEvent.ManageRegistration(projectMemberId, status, eventId, assignerId))
                        {
                            // here we add a line in the asgn table if the new status is accepted

                            BusinessAssignedResource.Save(assignerId, session.Resource.IdeaId, eventId, status, null, null, projectMemberId, IsStateless);

                            if (!statusChanged)
                            {
                                new TraceLogManager("registrationstatuschanged", isTemplateSpoc ? "promotion" : "event", eventId, new { status = status, memberId = projectMemberId, memberLastname = pm.LastName, memberFirstname = pm.FirstName, memberEmail = pm.Email, memberExternalId = pm.Member.ExternalId, resourceId = session.Resource.IdeaId, resourceTitle = session.Resource.Title });
                            }
                            // Emails are sent only inside a web request and not in stateless mode.
                            if (HttpContext.Current != null && !IsStateless)
                            {
                                var sendEmailToLinkedSessionEnabled = FeaturesManager.Emails.Presential.IsSendEmailRegistrationToLinkedSessionsEnabled;
                                var checkSendEmailRegistration = CheckSendEmailRegistration(session, pm, sendEmailToLinkedSessionEnabled);
                                var sendEmailIsSend = false;

                                // Only ACCEPTED, PENDING, CANCELED and REFUSED produce an email.
                                // PENDING is sent as the "REQUEST" email type; other statuses such
                                // as INCOMPLETE send nothing.
                                if (checkSendEmailRegistration)
                                {
                                    var emailEvent = new EntityEmailEvent { Event = session, ProjectMember = pm, AssignerId = eventReg.AssignerId.GetValueOrDefault(), Language = culture};
                                    if (status == "ACCEPTED")
                                    {
                                        emailEvent.EmailEventType = "ACCEPTED";
                                        BusinessEmail.SendEmailEvent(emailEvent);
                                        sendEmailIsSend = true;
                                    }
                                    else if (status == "PENDING")
                                    {
                                        emailEvent.EmailEventType = "REQUEST";
                                        BusinessEmail.SendEmailEvent(emailEvent);
                                        sendEmailIsSend = true;
                                    }
                                    else if (status == "CANCELED")
                                    {
                                        emailEvent.EmailEventType = "CANCELED";
                                        BusinessEmail.SendEmailEvent(emailEvent);
                                        sendEmailIsSend = true;
                                    }
                                    else if (status == "REFUSED")
                                    {
                                        emailEvent.EmailEventType = "REFUSED";
                                        BusinessEmail.SendEmailEvent(emailEvent);
                                        sendEmailIsSend = true;
                                    }
                                }
                                
                                // When linked-session emails are off, a per-member flag keyed by
                                // this session's id records that an email went out.
                                // CheckSendEmailRegistration reads that flag through the child's
                                // ParentId to hold back child emails.
                                if (sendEmailIsSend && !sendEmailToLinkedSessionEnabled)
                                {
                                    //Keep tracking of the send status.
                                    BusinessProjectMember.SetExtProp(string.Format("SYS_SessionEmailRegistration_{0}", session.MessageId), "true", pm.PMemberId);
                                }
                            }
                            
                            // Propagation covers two cases: a child of a presential parent updates
                            // the parent, and a parent learning-path session with children updates
                            // the children.
                            if (propagation)
                            {
                                // For a child session, the parent's status is updated only when
                                // the parent's linked resource has the presential modality.
                                if (session.ParentId.HasValue)
                                {
                                    // The session is linked to a presential resource
                                    if (BusinessResource.Get(ServicesEvent.GetLinkedIdea(session.ParentId.Value).IdeaId, true).Modality.Type
                                        == SystemTagType.PresentialResource)
                                    {
                                        //if 1 session means there is only one session, then we need to determine the previous status
                                        int nbRows = 0;
                                        int nbAccepted = 0;

                                        // Counts this member's registrations across all children
                                        // of the parent, including the one just changed, and how
                                        // many of them are ACCEPTED.
                                        foreach (var message in GetByParentId(session.ParentId.Value))
                                        {
                                            //Get status
                                            var row = GetEventRegistrationByEvent(projectMemberId, message.MessageId);
                                            if (row != null && row.MessageId > 0)
                                            {
                                                nbRows++;
                                                if (row.Status == "ACCEPTED")
                                                    nbAccepted++;
                                            }
                                        }

                                        //case one => so the current chan changed
                                        var rowPresential = GetEventRegistrationByEvent(projectMemberId, session.ParentId.Value);
                                        // The parent takes the new status when it differs and
                                        // either this is the member's only child registration or
                                        // the status is ACCEPTED. Otherwise the parent becomes
                                        // REFUSED if it is not already and no child is accepted.
                                        if (rowPresential?.Status != status && (nbRows == 1 || status == "ACCEPTED"))
                                        {
                                            // Recursive calls pass propagation false, so updating
                                            // the parent does not cascade back down to the
                                            // children.
                                            SaveProjectMemberRegistration(projectMemberId, session.ParentId.Value, null, status, 0, false, false, false);
                                        }
                                        else
                                        {
                                            //refused case
                                            if (rowPresential?.Status != "REFUSED" && nbAccepted == 0)
                                            {
                                                SaveProjectMemberRegistration(projectMemberId, session.ParentId.Value, null, "REFUSED", 0, false, false, false);
                                            }
                                        }

                                        //Update only presential session
                                        if (updateLinkedSession.HasValue && updateLinkedSession.Value)
                                        {
                                            // When asked, every sibling under the same parent gets
                                            // the same status, again without further propagation.
                                            GetByParentId(session.ParentId.Value).Where(x => x.MessageId != session.MessageId).ToList().ForEach(x => SaveProjectMemberRegistration(projectMemberId, x.MessageId, null, status, 0, false, false, false));
                                        }
                                    }
                                }
                                else
                                {
                                    // A parent learning-path session passes the status to each
                                    // child. The five-argument call leaves propagation at its
                                    // default of false.
                                    if (GetByParentId(eventId).Any() && isTemplateSpoc)
                                    {
                                        GetByParentId(eventId).ForEach(x => SaveProjectMemberRegistration(projectMemberId, x.MessageId, null, status, 0));
                                    }
                                }
                            }

                            // Post-processing runs only after a successful registration change and
                            // receives the member id and status.
                            BusinessCommonClient.Instance.InvokeClientPostProcess(MethodInfo.GetCurrentMethod(), session, new List<object>() { projectMemberId, status });
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Registration is redirected only for sessions with SYS_UnlimitedTime "true" when the
        /// redirect feature is on in the project. A projectId of 0 means the current project.
        /// </summary>
        public static bool RedirectRegistration(int eventId, int projectId = 0)
        {
            if (projectId == 0)
            {
                projectId = BusinessCommon.CurrentProjectId;
            }

            bool.TryParse(GetExtProp("SYS_UnlimitedTime", eventId), out var unlimitedTime);
            return unlimitedTime && Features.Instance.IsEnabled("EventRedirectRegistrationToUnlimitedTimeEnabled", projectId);
        }

        public static bool CheckSendEmailRegistration(EntityEvent @event, EntityPMember projectMember, bool sendEmailToLinkedSessionEnabled)
        {
           var checkSendEmail = true;
           if (sendEmailToLinkedSessionEnabled)
               checkSendEmail = true;
           else
           {
               // The flag is keyed by the parent's id, matching the key written with the parent
               // session's MessageId after a sent email. A set flag suppresses the email for this
               // child.
               bool.TryParse(BusinessProjectMember.GetExtProp(projectMember.PMemberId, $"SYS_SessionEmailRegistration_{@event.ParentId}"), out var checkSendEmailSessionIsSend);
               checkSendEmail = !checkSendEmailSessionIsSend;
           }

           // Unless the feature for unlimited sessions is on, unlimited-time sessions never send
           // registration emails, whatever was decided above.
           if (!FeaturesManager.Emails.Presential.IsSendEmailRegistrationToUnlimitedEnabled)
           {
               bool.TryParse(GetExtProp("SYS_UnlimitedTime", @event.MessageId), out var unlimitedTime);
               if (unlimitedTime)
                   checkSendEmail = false;
           }

           return checkSendEmail;
        }

        /// <summary>
        /// if updatecomingOnly = true This method returns the events I can see if it is False, I see all event even if I'am no member of this events.
        /// </summary>
        /// <param name="resourceId"></param>
        /// <param name="updatecomingOnly"></param>
        /// <param name="projectMemberId"></param>
        /// <returns></returns>
        public static List<EntityEvent> GetResourcesEvents(int resourceId, bool updatecomingOnly = true, int? projectMemberId = null)
        {
            // A null or zero member id falls back to the current project member.
            if (projectMemberId == null || projectMemberId == 0)
                projectMemberId = Services.Common.CurrentPMember.PMemberId;
            
            List<EntityEvent> result = new List<EntityEvent>();
    
            //all event Where the member if he he there or not
            var ideaEvents = BusinessResource.GetLinkedEvents(resourceId, updatecomingOnly, false, projectMemberId.Value);

            foreach (EntityIdeaEvent ideaEvent in ideaEvents)
            {
                EntityEvent @event = ServicesEvent.Get(ideaEvent.EventId);
                // An event listed more than once is kept only the first time. The link row's
                // Status is copied onto the loaded event.
                if (!result.Any(x => x.EventId == ideaEvent.EventId))
                {
                    @event.Status = ideaEvent.Status;
                    result.Add(@event);
                }
            }

            return BusinessCommonClient.Instance.InvokeClientPostProcess(MethodInfo.GetCurrentMethod(), result);
        }

        public static List<EntityEvent> GetResourcesEventsWithoutDestinations(int resourceId, bool updatecomingOnly, bool registered)
        {
            List<EntityEvent> result = new List<EntityEvent>();
            var ideaEvents = BusinessResource.GetLinkedEventsWithoutDestinations(resourceId, updatecomingOnly, false, Services.Common.CurrentPMember.PMemberId);

            if (registered)
            {
                // Registered means a non-empty status other than "NOT DEFINED".
                ideaEvents = ideaEvents.Where(x => !string.IsNullOrEmpty(x.Status) && x.Status != "NOT DEFINED").ToList();
            }

            foreach (EntityIdeaEvent ideaEvent in ideaEvents)
            {
                EntityEvent @event = ServicesEvent.Get(ideaEvent.EventId);
                if (!result.Any(x => x.EventId == ideaEvent.EventId))
                {
                    @event.Status = ideaEvent.Status;
                    result.Add(@event);
                }
            }

            return BusinessCommonClient.Instance.InvokeClientPostProcess(MethodInfo.GetCurrentMethod(), result);
        }

        /// <summary>
        /// This methodf return just presentials events in which the currentMember in registred
        /// </summary>
        /// <param name="resourceId"></param>
        /// <param name="updatecomingOnly"></param>
        /// <returns></returns>
        public static List<EntityEvent> GetResourcesEventsWhenRegistered(int resourceId, bool updatecomingOnly = true)
        {
            List<EntityEvent> result = new List<EntityEvent>();
            
            // Always asks for all linked events, not only upcoming ones, then keeps those where
            // the current member is registered.
            var ideaEvents = BusinessResource.GetLinkedEvents(resourceId, false, false, Services.Common.CurrentPMember.PMemberId).Where(x => !string.IsNullOrEmpty(x.Status) && x.Status != "NOT DEFINED").ToList();

            foreach (EntityIdeaEvent ideaEvent in ideaEvents)
            {
                EntityEvent @event = ServicesEvent.Get(ideaEvent.EventId);
                if (!result.Any(x => x.EventId == ideaEvent.EventId))
                {
                    @event.Status = ideaEvent.Status;
                    result.Add(@event);
                }
            }

            return result;
        }
        
        public static List<EntityEvent> GetProjectMemberEventsInResource(int resourceId, int projectMemberId, string status)
        {
            return ServicesEvent.GetProjectMemberEventsInResource(resourceId, projectMemberId, status);
        }
        
        public static List<EntityEventRegistration> GetGhostRegistration(int id, int resourceId, string status, int? sectionId = null)
        {
            // Reads registrations of promotion type "2" for the event and resource with the given
            // status.
            var registrations = ServicesEvent.GetRegistrationsByPromotionType(id, resourceId, "2", status);

            if (sectionId != null)
            {
                registrations = registrations.Where(x => x.SectionId == sectionId).ToList();
                foreach (var item in registrations)
                {
                    // Within a section, a member's sent flags become true only if every row of
                    // that member has them. A member with 3 rows, 2 of them with ConventionSent,
                    // ends with ConventionSent false.
                    item.ConventionSent = registrations.Count(y => y.ProjectMemberId == item.ProjectMemberId && y.ConventionSent == true) == registrations.Count(y => y.ProjectMemberId == item.ProjectMemberId);
                    item.ConvocationSent = registrations.Count(y => y.ProjectMemberId == item.ProjectMemberId && y.ConvocationSent == true) == registrations.Count(y => y.ProjectMemberId == item.ProjectMemberId);
                    item.AttendanceSent = registrations.Count(y => y.ProjectMemberId == item.ProjectMemberId && y.AttendanceSent == true) == registrations.Count(y => y.ProjectMemberId == item.ProjectMemberId);
                }
            }

            // One registration per member is returned, chosen by
            // EntityEventRegistrationDistinctMember.
            return registrations.Distinct(new EntityEventRegistrationDistinctMember()).ToList();
        }

        public static List<EntityMessage> GetLinkedEvents(int sessionId)
        {
            return ServicesMessage.GetLinkedMessages(sessionId);
        }

        public static List<EntityPMember> GetRegistrationList(int eventId, string status = "")
        {
            return ServicesEvent.GetRegistrationList(eventId, status);
        }

        public static bool CancelMyRegistration(int eventId, int projectMemberId)
        {
            // Only a registration that belongs to the passed member is cancelled.
            if (projectMemberId > 0 && eventId > 0)
            {
                var registration = GetEventRegistrationByEvent(projectMemberId, eventId);
                if (registration != null && registration.ProjectMemberId == projectMemberId)
                {
                    // A PENDING registration is deleted outright, and its training assignment and
                    // a trace entry are removed or written. The method still ends with false.
                    if (registration.Status == "PENDING")
                    {
                        if (ServicesPMember.DeleteEventRegistration(eventId, projectMemberId) > 0)
                        {
                            var eventIdea = BusinessResource.Get(ServicesEvent.GetLinkedIdeaIdInt(eventId));
                            if (eventIdea != null)
                            {
                                BusinessAssignedResource.RemoveResourceTraining(BusinessAssignedResource.Get(projectMemberId, eventIdea.IdeaId, eventId).IdeaAsgnId);
                            }
                            var pm = BusinessProjectMember.Get(projectMemberId);
                            new TraceLogManager("unregistered", "event",
                                   eventId, new { memberId = projectMemberId, memberLastname = pm.LastName, memberFirstname = pm.FirstName, memberEmail = pm.Email, memberExternalId = pm.Member.ExternalId, resourceId = eventIdea?.IdeaId, resourceTitle = eventIdea?.Title });
                        }
                    }
                    else if (registration.Status == "PENDINGDEC")
                    {
                        // A PENDINGDEC registration is turned into a cancellation request through
                        // the normal registration path, using the current member's id.
                        return SaveProjectMemberRegistration(BusinessCommon.CurrentPMember.PMemberId, eventId,
                            null, "CANCELREQ", 0);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Update registration when the member is absent
        /// </summary>
        /// <param name="entityEventRegistration">Entity event registration</param>
        public static void UpdateRegistration(EntityEventRegistration entityEventRegistration)
        {
            ServicesEvent.UpdateRegistration(entityEventRegistration);
        }
        
        /// <summary>
        /// Update absence status and comment of a session or section for a user
        /// </summary>
        /// <param name="declareAbsenceEditor">VMDeclareAbsence</param>
        /// <returns></returns>
        public static bool DeclareAbsence(EditorForDeclareAbsence declareAbsenceEditor)
        {
            var sessions = new List<int>();
            // With a section, every session of that section in the promotion is updated; otherwise
            // only the given session.
            if (declareAbsenceEditor.SectionId > 0)
            {
                sessions = ServicesSpoc.GetSessionsBySectionId(BusinessCommon.CurrentProjectId, declareAbsenceEditor.SectionId, declareAbsenceEditor.SessionId).Select(x => x.EventId).ToList();
            }
            else
            {
                sessions = new List<int> { declareAbsenceEditor.SessionId };
            }

            foreach (var sessionId in sessions)
            {
                EntityEventRegistration entityEventRegistration = GetEventRegistrationByEvent(declareAbsenceEditor.ProjectMemberId, sessionId);
                entityEventRegistration.IsAbsent = declareAbsenceEditor.Absence;
                // An empty comment keeps the stored attendance comment.
                if (!string.IsNullOrEmpty(declareAbsenceEditor.Comment?.Value))
                {
                    entityEventRegistration.AttendanceComment = declareAbsenceEditor.Comment?.Value;
                }
                UpdateRegistration(entityEventRegistration);

                // The assignment row is updated once per session handled.
                UpdateAbsenceAssignation(declareAbsenceEditor, entityEventRegistration);
            }
            return true;
        }

        /// <summary>
        /// Get the registration coutn
        /// </summary>
        /// <param name="sessionId">Session id</param>
        /// <returns></returns>
        public static int GetRegistrationCount(int sessionId)
        {
            return ServicesEvent.GetRegistrationCount(sessionId);
        }

        /// <summary>
        /// Update abcence eith extAsgn data
        /// </summary>
        /// <param name="declareAbsenceEditor">VMDeclareAbsence</param>
        /// <param name="entityEventRegistration">Entityical registration</param>
        private static void UpdateAbsenceAssignation(EditorForDeclareAbsence declareAbsenceEditor, EntityEventRegistration entityEventRegistration)
        {
            // The assignment is found for the member and the resource linked to the registration's
            // session.
            EntityIdea resource = GetLinkedIdea(entityEventRegistration.MessageId);
            EntityIdeaAsgn ideaAsgn = BusinessAssignedResource.Get(declareAbsenceEditor.ProjectMemberId, resource.IdeaId);
            if (ideaAsgn != null)
            {
                // Absence sets "ABSENT". Clearing it restores "C" when the session has ended or
                // "I" while it runs. A session in the future leaves the assignment unchanged.
                if (declareAbsenceEditor.Absence)
                {
                    BusinessAssignedResource.Update(ideaAsgn.IdeaAsgnId, "ABSENT", null);
                }
                else
                {
                    EntityEvent sessions = Get(entityEventRegistration.MessageId);
                    if (sessions != null)
                    {
                        if (sessions.StartDate < DateTime.Now && sessions.EndDate < DateTime.Now)
                        {
                            BusinessAssignedResource.Update(ideaAsgn.IdeaAsgnId, "C", null);
                        }

                        if (sessions.StartDate < DateTime.Now && sessions.EndDate > DateTime.Now)
                        {
                            BusinessAssignedResource.Update(ideaAsgn.IdeaAsgnId, "I", null);
                        }
                    }
                }

            }

        }

        /// <summary>
        /// Get sessions linked to the caller
        /// </summary>
        /// <param name="messageId">Message id</param>
        /// <param name="parentId">Parent id</param>
        /// <returns>Linked session list</returns>
        public static IEnumerable<EntityMessage> LinkedMessagesParentsAndChildrens(int messageId, int parentId)
        {
            // Starts with the messages linked to this one, then adds those linked to the parent
            // except this message, and finally the parent itself if it is not already in the list.
            List<EntityMessage> messages = ServicesMessage.GetLinkedMessages(messageId);
            if (parentId != 0)
            {
                IEnumerable<EntityMessage> children = ServicesMessage.GetLinkedMessages(parentId).Where(x => x.MessageId != messageId);
                messages.AddRange(children);
                if (!messages.Any(item => item.MessageId == parentId))
                {
                    messages.Add(ServicesMessage.Get(parentId));
                }
            }

            return messages;
        }

        /// <summary>
        /// Update instructors from linked sessions
        /// </summary>
        /// <param name="messageId">Message Id</param>
        /// <param name="parentId">ParentId</param>
        public static void UpdateInstructorsLinkedMessages(int messageId, int parentId)
        {
            // A session without instructors inherits them from its parent; a session with
            // instructors pushes them to linked sessions on the same idea.
            List<EntityPMember> registeredInstructors = ServicesEvent.GetInstructors(messageId);
            if (registeredInstructors.Count() == 0)
            {
                UpdateInstructorsFromParentWithSameIdea(messageId, parentId);
            }
            else
            {
                CopyInstructorsToLinkedMessageWithSameIdea(messageId, parentId, registeredInstructors);
            }
        }

        /// <summary>
        /// Copy instructors to same idea sessions
        /// </summary>
        /// <param name="messageId">Message Id</param>
        /// <param name="parentId">ParentId</param>
        /// <param name="registeredInstructors">Instructors registered</param>
        private static void CopyInstructorsToLinkedMessageWithSameIdea(int messageId, int parentId, IEnumerable<EntityPMember> registeredInstructors)
        {
            IEnumerable<EntityMessage> messages = LinkedMessagesParentsAndChildrens(messageId, parentId);
            EventIdea eventIdea = ServicesEvent.GetLinkedIdea(messageId);
            foreach (EntityMessage message in messages)
            {
                // Only messages linked to the same idea as the source session receive the
                // instructors.
                if (ServicesEvent.GetLinkedIdea(message.MessageId).IdeaId == eventIdea.IdeaId)
                {
                    AddInstructorsToMessage(message.MessageId, registeredInstructors);
                }
            }
        }

        /// <summary>
        /// Get session counter
        /// </summary>
        /// <param name="startDate">Start date</param>
        /// <param name="endDate">End date</param>
        /// <param name="kind">Session or promotion</param>
        public static VMSessionCounter GetSessionsCounter(DateTime startDate, DateTime endDate, ExtPropDefKind kind)
        {
            // The status counts come from the default-filtered list. CountAll reruns the query
            // with "ALL", which for instructors uses the CheckInstructorId parameter instead of
            // InstructorId.
            var sessions = kind == ExtPropDefKind.EVENT ? FilterSessions(startDate, endDate) : FilterPromotions(startDate, endDate);

            return new VMSessionCounter
            {
                CountAll = kind == ExtPropDefKind.EVENT ? FilterSessions(startDate, endDate, "ALL").Count : FilterPromotions(startDate, endDate, "ALL").Count,
                CountNotStarted = FilterWithEventType("NOTSTARTED", sessions).Count,
                CountInProcess = FilterWithEventType("INPROCESS", sessions).Count,
                CountCanceled = FilterWithEventType("CANCELED", sessions).Count,
                CountDone = FilterWithEventType("COMPLETED", sessions).Count
            };
        }

        /// <summary>
        /// Add instructors to message
        /// </summary>
        /// <param name="messageId">Message Id</param>
        /// <param name="registeredInstructors">Registered instructors</param>
        private static void AddInstructorsToMessage(int messageId, IEnumerable<EntityPMember> registeredInstructors)
        {
            // Instructors already on the message are skipped, so repeated calls add nobody twice.
            List<EntityPMember> instructors = ServicesEvent.GetInstructors(messageId);
            foreach (EntityPMember regInstructor in registeredInstructors)
            {
                if (!instructors.Select(x => x.PMemberId).Contains(regInstructor.PMemberId))
                {
                    ServicesEvent.SaveInstructor(messageId, regInstructor.PMemberId);
                }
            }
        }

        /// <summary>
        /// Update instructors from parent session
        /// </summary>
        /// <param name="messageId">Message Id</param>
        /// <param name="parentId">ParentId</param>
        private static void UpdateInstructorsFromParentWithSameIdea(int messageId, int parentId)
        {
            EventIdea eventIdea = ServicesEvent.GetLinkedIdea(messageId);
            EventIdea parentIdea = ServicesEvent.GetLinkedIdea(parentId);
            // Instructors are copied from the parent only when it exists and is linked to the same
            // idea.
            if (parentIdea != null && eventIdea.IdeaId == parentIdea.IdeaId)
            {
                List<EntityPMember> instructors = ServicesEvent.GetInstructors(parentId);
                AddInstructorsToMessage(messageId, instructors);
            }
        }

        public static bool IsIntructor(int sessionId)
        {
            // True when the current project member is among the session's instructors.
            return ServicesEvent.GetInstructors(sessionId).Select(x => x.PMemberId).Contains(BusinessCommon.CurrentPMember.PMemberId);
        }

        public static List<EntityPMember> GetInstructors(int sessionId)
        {
            return ServicesEvent.GetInstructors(sessionId);
        }

        /// <summary>
        /// Delete an event
        /// </summary>
        /// <param name="_event">Event to delete</param>
        public static bool Delete(EntityEvent _event)
        {
            // The resource id is read before deletion for the post-process call. The event must
            // have a loaded Resource.
            var resourceId = _event.Resource.IdeaId;

            // Only events with no registrations are deleted; otherwise nothing changes and the
            // method returns false.
            if (ServicesEvent.GetRegistrationCount(_event.EventId) == 0)
            {
                var eventIdea = ServicesIdea.GetSimple(ServicesEvent.GetLinkedIdeaId(_event.EventId).IdeaId);
                if (ServicesMessage.Delete(_event.EventId))
                {
                    // The trace type is "event_alone" without a linked idea, "promotion" for an
                    // IsSpoc idea, and "event" otherwise.
                    string stacktype = "event_alone";
                    if (eventIdea != null)
                    {
                        stacktype = BusinessSpoc.IsSpoc(eventIdea.IdeaId) ? "promotion" : "event";
                    }

                    BusinessCommonClient.Instance.InvokeClientPostProcess(MethodInfo.GetCurrentMethod(), _event, new List<object>() { resourceId, "update" });
                    new TraceLogManager("deleted", stacktype, _event.MessageId, new { resourceId = eventIdea?.IdeaId, resourceTitle = eventIdea?.Title });
                    return true;
                }
            }
            return false;
        }

        public static bool Cancel(EntityEvent _event)
        {
            // Cancelling sets the event type to CANCELED and logs it with the same trace type rule
            // as Delete.
            var eventIdea = ServicesIdea.GetSimple(ServicesEvent.GetLinkedIdeaId(_event.EventId).IdeaId);
            string stacktype = "event_alone";
            if (eventIdea != null)
            {
                stacktype = BusinessSpoc.IsSpoc(eventIdea.IdeaId) ? "promotion" : "event";
            }
            ServicesEvent.setType("CANCELED", _event.MessageId);
            new TraceLogManager("canceled", stacktype, _event.MessageId, new { resourceId = eventIdea?.IdeaId, resourceTitle = eventIdea?.Title });
            // Every registration not already CANCELREQ or REFUSED is set to CANCELED, without
            // propagation, so emails follow the rules in SaveProjectMemberRegistration.
            ServicesEvent.GetRegistrationList(_event.EventId, "")
                .Where(x=> x.Status!="CANCELREQ" && x.Status!="REFUSED")
                .ToList()
                .ForEach(x => SaveProjectMemberRegistration(x.PMemberId, _event.EventId, null, "CANCELED", 0, false, false, false));
            return true;
        }

        /// <summary>
        /// Get launch button
        /// </summary>
        /// <param name="ideaId">Idea Id</param>
        /// <param name="sessionId">Session Id</param>
        /// <returns>Button text</returns>
        public static string GetLaunchText(int ideaId, int sessionId)
        {
            // The label depends on the current member's assignment for this idea and session: "I"
            // continues, P, T, F, B and C navigate, and anything else, including no assignment,
            // launches.
            EntityIdeaAsgn ideaAsgn = Services.IdeaAsgn.Get(Services.Common.CurrentPMember.PMemberId, ideaId, sessionId);
            if (ideaAsgn != null)
            {
                if (ideaAsgn.Status == "I")
                {
                    return BusinessResourceManager.GetStaticTranslation("tSPOC_Continue");
                }
                if (ideaAsgn.Status == "P" || ideaAsgn.Status == "T" || ideaAsgn.Status == "F" || ideaAsgn.Status == "B" || ideaAsgn.Status == "C")
                {
                    return BusinessResourceManager.GetStaticTranslation("tNavigate");
                }
            }
            return BusinessResourceManager.GetStaticTranslation("tLaunch");
        }

        /// <summary>
        /// Get status text of a session
        /// </summary>
        /// <param name="startDate">Start date</param>
        /// <param name="endDate">End date</param>
        /// <param name="eventType">Event type</param>
        /// <param name="isPromotion">True if is promotion</param>
        /// <returns>Status text</returns>
        public static string GetStatusText(DateTime startDate, DateTime endDate, string eventType, bool isPromotion = false)
        {
            // Cancellation types are checked before dates, so a cancelled session in the future
            // still reads as cancelled.
            if (eventType == "CANCELREQ")
            {
                return BusinessResourceManager.GetStaticTranslation("CANCELREQ", true);
            }
            else if (eventType == "CANCELED")
            {
                if (isPromotion)
                {
                    return BusinessResourceManager.GetStaticTranslation("tPromotionCanceled", true);
                }
                else
                {
                    return BusinessResourceManager.GetStaticTranslation("tSessionCanceled", true);
                }
            }
            else if (DateTime.Now < startDate)
            {
                // The dates are compared with the current local time: before start is not started,
                // after end is terminated, and in between, ends included, is in progress.
                return BusinessResourceManager.GetStaticTranslation("tNotStarted", true);
            }
            else if (DateTime.Now > endDate)
            {
                return BusinessResourceManager.GetStaticTranslation("tTerminated", true);
            }
            else
            {
                return BusinessResourceManager.GetStaticTranslation("tInProgress", true);
            }
        }

        /// <summary>
        /// Get filling text
        /// </summary>
        /// <param name="capacity">Capacity</param>
        /// <param name="numberRegistration">Number of registration</param>
        /// <returns>Filling text</returns>
        public static string GetFillingText(int capacity, int numberRegistration)
        {
            // A capacity of 0 means unlimited. Otherwise the session is full once registrations
            // reach the capacity.
            if (capacity == 0)
            {
                return BusinessResourceManager.GetStaticTranslation("tUnlimited", true);
            }
            else
            {
                if (numberRegistration >= capacity)
                {
                    return BusinessResourceManager.GetStaticTranslation("tFull", true);
                }
                else
                {
                    return BusinessResourceManager.GetStaticTranslation("tIncomplete", true);
                }
            }

        }

        /// <summary>
        /// Get remaining places text
        /// </summary>
        /// <param name="capacity">Capacity</param>
        /// <param name="numberRegistration">Number of registration</param>
        /// <returns>Remaining text</returns>
        public static string GetRemainingPlacesText(int capacity, int numberRegistration)
        {
            if (capacity == 0)
            {
                return BusinessResourceManager.GetStaticTranslation("tUnlimited", true);
            }
            else
            {
                // Remaining seats never go below zero: capacity 10 with 12 registrations shows
                // "0".
                return ((capacity >= numberRegistration) ? capacity - numberRegistration : 0).ToString();
            }

        }

        /// <summary>
        /// Get format text
        /// </summary>
        /// <param name="format">format</param>
        /// <returns>Format</returns>
        public static string GetFormatText(string format)
        {
            // Compared case-insensitively, so "FaceToFace" maps to presential. Anything else,
            // including null, shows the no-data label.
            if (format?.ToLower() == "distancing")
            {
                return BusinessResourceManager.GetStaticTranslation("tDistancing", true);
            }
            else if (format?.ToLower() == "facetoface")
            {
                return BusinessResourceManager.GetStaticTranslation("tPresential", true);
            }
            else
            {
                return BusinessResourceManager.GetStaticTranslation("tNoData", true);
            }
        }

        /// <summary>
        /// Get sessions
        /// </summary>
        /// <param name="startDate">Start date</param>
        /// <param name="endDate">End date</param>
        /// <returns>Session list</returns>
        public static List<VMSessionItem> FilterSessions(DateTime startDate, DateTime endDate, string eventType = null)
        {
            // The range is widened to whole days, from 00:00:00 on the start day to 23:59:59 on
            // the end day.
            startDate = new DateTime(startDate.Year, startDate.Month, startDate.Day, 0, 0, 0);
            endDate = new DateTime(endDate.Year, endDate.Month, endDate.Day, 23, 59, 59);

            // The stored-procedure call is built as text, with the dates run through txt2sql. By
            // default the current project member is passed so the procedure can limit visibility.
            string query = $"exec BackofficeGetSessions @ProjectId = {BusinessCommon.CurrentProjectId}, @StartDate = {startDate.ToString("yyyyMMdd HH:mm").txt2sql()}, @EndDate = {endDate.ToString("yyyyMMdd HH:mm").txt2sql()}, @ProjectMemberId ={BusinessCommon.CurrentPMember.PMemberId} ";
            // The member parameter is dropped only when visibility is not limited to project
            // members and no back-office visibility role name is set.
            if (!FeaturesManager.Events.IsLimitedToProjectMemberVisibility && string.IsNullOrWhiteSpace(BusinessCommon.GetCurrentBackOfficeVisibilityRoleName))
            {
                query = $"exec BackofficeGetSessions @ProjectId = {BusinessCommon.CurrentProjectId}, @StartDate = {startDate.ToString("yyyyMMdd HH:mm").txt2sql()}, @EndDate = {endDate.ToString("yyyyMMdd HH:mm").txt2sql()}";
            }

            // Instructors see only their own sessions, through InstructorId, except for the "ALL"
            // count, which passes CheckInstructorId.
            if (BusinessCommon.IsBackOfficeVisibilityRoleInstructor())
            {
                if (eventType != "ALL")
                {
                    query += $" , @InstructorId={BusinessCommon.CurrentPMember.PMemberId}";
                }
                else
                {
                    query += $" , @CheckInstructorId={BusinessCommon.CurrentPMember.PMemberId}";
                }
            }

            // A null end date becomes DateTime.MinValue, so such sessions count as completed and
            // are removed by the manager filter below.
            var result = Services.Common.ExecuteDataSet(query).Tables[0].AsEnumerable()
                .Select(r => new VMSessionItem
                {
                    AuthorName = r.Field<string>("AuthorName"),
                    CreationDate = r.Field<DateTime>("cdate"),
                    EndDate = r.Field<DateTime?>("enddate") ?? DateTime.MinValue,
                    StartDate = r.Field<DateTime>("startdate"),
                    ExternalId = r.Field<string>("ext_id"),
                    ResourceId = r.Field<int>("idea_id"),
                    NumberRegistration = r.Field<int>("NumberRegistration"),
                    NumberAllRegistration = r.Field<int>("NumberAllRegistration"),
                    ResourceTitle = r.Field<string>("title"),
                    SessionId = r.Field<int>("message_id"),
                    Capacity = r.Field<int>("event_capacity"),
                    Location = r.Field<string>("SessionLocation"),
                    HideFromPlanningValue = r.Field<string>("HideFromPlanning"),
                    Color = r.Field<string>("SessionColor"),
                    AuthorId = r.Field<int>("author_id"),
                    EventType = r.Field<string>("event_type"),
                    PlaceId = r.Field<int?>("place_id"),
                    CurrentMemberIsInstructor = r.Field<int>("CurrentMemberIsInstructor"),
                    PromotionId = r.Field<int?>("PromotionId"),
                    PromotionResourceId = r.Field<int?>("PromotionResourceId"),
                    PromotionTitle = r.Field<string>("PromotionTitle"),
                    IsPromotionInstructor = r.Field<int?>("PromotionId") > 0 ? true : false,
                    Instructors = r.Field<string>("Instructors"),
                    Format = r.Field<string>("SessionFormat"),
                    ToolUsed= r.Field<string>("SessionToolUsed")
                }).Distinct(new VMSessionItemComparer()).ToList();

            // Manager and organization-in-charge roles never see cancelled or already-ended
            // sessions.
            if (BusinessCommon.IsBackOfficeVisibilityRoleManager() || BusinessCommon.IsBackOfficeVisibilityRoleOrganizationInChargeOf())
            {
                result = result.Where(x => x.EventType != "CANCELED"
                                           && x.EndDate >= DateTime.Now)
                                           .ToList();
            }

            result = FilterWithEventType(eventType, result);

            return result;
        }

        public static List<VMSessionItem> FilterSessionsByProjectMember(int ProjectMemberId, DateTime startDate, DateTime endDate)
        {
            var result = new List<VMSessionItem>();
            // Maps the member's session rows to list items; each item's Kind is PROMOTION when its
            // idea IsSpoc. A null data set gives an empty list.
            var data = ServicesEvent.FilterSessionsByProjectMember(BusinessCommon.CurrentProjectId, ProjectMemberId, startDate, endDate);
            if (data != null)
            {
                result = data.Select(r => {
                    var kind = BusinessSpoc.IsSpoc(r.Field<int>("idea_id")) ? SessionKind.PROMOTION : SessionKind.EVENT;
                    return new VMSessionItem
                    {
                        AuthorName = r.Field<string>("AuthorName"),
                        CreationDate = r.Field<DateTime>("cdate"),
                        EndDate = r.Field<DateTime?>("enddate") ?? DateTime.MinValue,
                        StartDate = r.Field<DateTime>("startdate"),
                        ExternalId = r.Field<string>("ext_id"),
                        ResourceId = r.Field<int>("idea_id"),
                        NumberRegistration = r.Field<int>("NumberRegistration"),
                        NumberAllRegistration = r.Field<int>("NumberAllRegistration"),
                        ResourceTitle = r.Field<string>("title"),
                        SessionId = r.Field<int>("message_id"),
                        Capacity = r.Field<int>("event_capacity"),
                        Location = r.Field<string>("SessionLocation"),
                        HideFromPlanningValue = r.Field<string>("HideFromPlanning"),
                        Color = r.Field<string>("SessionColor"),
                        AuthorId = r.Field<int>("author_id"),
                        EventType = r.Field<string>("event_type"),
                        PlaceId = r.Field<int?>("place_id"),
                        PromotionId = r.Field<int?>("PromotionId"),
                        PromotionResourceId = r.Field<int?>("PromotionResourceId"),
                        PromotionTitle = r.Field<string>("PromotionTitle"),
                        Instructors = r.Field<string>("Instructors"),
                        Format = r.Field<string>("SessionFormat"),
                        ToolUsed = r.Field<string>("SessionToolUsed"),
                        Kind = kind
                    };
                }).Distinct(new VMSessionItemComparer()).ToList();
            }
            
            return result;
        }

        /// <summary>
        /// Filter sessions by status
        /// </summary>
        /// <param name="eventType">Status to keep</param>
        /// <param name="results">Sessions to filter</param>
        /// <returns>Session list</returns>
        public static List<VMSessionItem> FilterWithEventType(String eventType, List<VMSessionItem> results)
        {
            // Only the four known types filter. Any other value, including "ALL" and null, returns
            // the list unchanged.
            if (!string.IsNullOrEmpty(eventType))
            {
                switch (eventType)
                {
                    case "CANCELED":
                        results = results.Where(x => x.EventType == "CANCELED").ToList();
                        break;
                    case "NOTSTARTED":
                        // Cancelled sessions are excluded from the three date-based types, so each
                        // session counts in at most one of the four.
                        results = results.Where(x => x.EventType != "CANCELED"
                                                 && x.StartDate > DateTime.Now).ToList();
                        break;
                    case "INPROCESS":
                        // Both bounds are inclusive: a session whose start equals the current time
                        // is in process.
                        results = results.Where(x => x.EventType != "CANCELED"
                                                 && DateTime.Now >= x.StartDate
                                                 && DateTime.Now <= x.EndDate).ToList();
                        break;
                    case "COMPLETED":
                        results = results.Where(x => x.EventType != "CANCELED"
                                                 && x.EndDate < DateTime.Now).ToList();
                        break;
                }
            }
            return results;
        }

        public static IEnumerable<VMSessionItem> GetUserEvents(int ProjectMemberId, DateTime StartDate, DateTime EndDate)
        {
            List<VMSessionItem> result = new List<VMSessionItem>();
            // Sessions are sorted newest start first, then de-duplicated with the same comparer as
            // the source list.
            var lstSessionItems = FilterSessionsByProjectMember(ProjectMemberId, StartDate, EndDate).OrderByDescending(e => e.StartDate);

            result.AddRange(lstSessionItems);

            return result.Distinct(new VMSessionItemComparer());
        }

        public static IEnumerable<int> GetInstructorSessions(int projectMemberId,int resourceId)
        {
            // Returns the message ids of the sessions the instructor has on the resource, read
            // from the first table of the procedure's result.
            return Services.Common.ExecuteDataSet($"exec dbo.SessionsByInstrcutorAndResource @InstructorId = {projectMemberId}, @ResourceId = {resourceId}").Tables[0].AsEnumerable().Select(r => r.Field<int>("message_id"));
        }

        /// <summary>
        /// Save linked sessions
        /// </summary>
        /// <param name="editor">Current editor</param>
        /// <param name="request">Current request</param>
        /// <param name="tempData">Current temp data</param>
        /// <param name="kind">Session or promotion</param>
        public static void SaveLinkedSessions(EditorForSession editor, HttpRequestBase request, TempDataDictionary tempData, ExtPropDefKind kind, int parentEventId)
        {
            // Linked sessions are generated only when the parent is not unlimited-time, generation
            // is not disabled with the exact string "true", and date updates for linked sessions
            // are not turned off.
            var disableExtprop = GetExtProp("SYS_DISABLE_GENERATE_SESSION", parentEventId);
            bool.TryParse(GetExtProp("SYS_UnlimitedTime", parentEventId), out bool unlimitedTime);
            bool.TryParse(GetExtProp("SYS_DONTUPDATEDATELINKED", parentEventId), out bool dontUpdateDateLinked);
            if (!unlimitedTime && disableExtprop != "true" && !dontUpdateDateLinked)
            {
                // The learning path is read from editor.ResourceId before the loop replaces that
                // id with each child resource. The same holds for the GetDaysSkip call below.
                EntitySpoc learningPath = BusinessSpoc.Get(editor.ResourceId.Value);
                if (learningPath != null)
                {
                    IEnumerable<int> resourcesIds = BusinessSpoc.GetPresentialResourcesId(learningPath.IdeaId);
                    // startDatePath carries the calendar day for each child, and the two loosely
                    // parsed dates below supply the time of day for every child's start and end.
                    DateTime.TryParseExact(editor.DateFromTo.StartDate.GetStringDateTimeFromSpecificCulture(Services.Common.CurrentPMember.Culture), "yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var startDatePath);
                    bool weekendEnabled = FeaturesManager.Events.IsWeekendEnabled;

                    var daysSkip = GetDaysSkip(editor.ResourceId.Value, resourcesIds);
                    int countSkip = 0;

                    DateTime.TryParse(editor.DateFromTo.StartDate, out var startDateStringed);
                    DateTime.TryParse(editor.DateFromTo.EndDate, out var endDateStringed);

                    int numberHoursPerDay = CfgVar.EVENT_NUMBER_HOURS_PER_DAY;
                    string presentialColor = editor.ShowInPlanning?.Color;

                    IEnumerable<EntityExtPropDef> extPropDefs = ServicesProject.GetExtPropDef(BusinessCommon.CurrentProjectId).Where(x => x.Kind.HasFlag(ExtPropDefKind.EVENT));

                    // Each child resource reuses the same editor object: resource id, dates,
                    // title, session and planning fields are overwritten before each save.
                    foreach (var resourceChildId in resourcesIds)
                    {
                        if (daysSkip.Length >= countSkip + 1)
                        {
                            if (daysSkip[countSkip] > 0)
                            {
                                startDatePath = AddWorkingDays(startDatePath, daysSkip[countSkip], weekendEnabled);
                            }
                            countSkip++;
                        }

                        EntityIdea learnResource = BusinessResource.GetLearnResource(resourceChildId, BusinessCommon.CurrentProjectId);

                        if (learnResource != null)
                        {
                            // Only resources that have a learn copy in the current project get a
                            // session; the others are skipped without advancing the date.
                            editor.ResourceId = learnResource.IdeaId;

                            int.TryParse(BusinessResource.GetExtProp("SYS_REC_PARC_DURATION", learnResource.IdeaId), out int planningDuration);

                            // A start at 09:00 on the path day becomes the child start; the end
                            // day is d - 1 working days later with the parent's end time.
                            var startDate = new DateTime(startDatePath.Year, startDatePath.Month, startDatePath.Day, startDateStringed.Hour, startDateStringed.Minute, startDateStringed.Second);

                            editor.DateFromTo.StartDate = startDate.ToString();

                            DateTime endDate = planningDuration > 1 ? AddWorkingDays(startDatePath, planningDuration - 1, weekendEnabled) : startDatePath;

                            DateTime endDateCalculed = new DateTime(endDate.Year, endDate.Month, endDate.Day, endDateStringed.Hour, endDateStringed.Minute, endDateStringed.Second);
                            editor.DateFromTo.EndDate = endDateCalculed.ToString();

                            // The session is reset so the editor Save creates a new record, unless
                            // a child for this resource already exists under the parent.
                            editor.Session = null;

                            #region Title

                            editor.Title.Value = learnResource.Title;

                            #endregion

                            // An existing child is matched by parent id and resource id. Only
                            // children not found here are created; existing ones are not saved
                            // again.
                            EntityMessage currentSession = GetByParentId(parentEventId, learnResource.IdeaId).FirstOrDefault();

                            if (currentSession != null)
                            {
                                editor.Session = Get(currentSession.MessageId);
                            }

                            #region Duration

                            // Day and hour counts are recomputed from the child's dates with the
                            // project's weekend setting; 3 days at h hours per day stores 3h
                            // hours.
                            var numberDays = GetNumberDays(startDate, endDateCalculed, null);
                            editor.NumberDays.Value = numberDays.ToString();
                            editor.NumberHours.Value = (numberDays * numberHoursPerDay).ToString();
                            editor.HasParent = true;
                            #endregion

                            #region Show in planning

                            if (editor.ShowInPlanning != null)
                            {
                                // The hide flag comes from the existing child session, then from
                                // the resource. An unparsable or missing value means the child is
                                // shown.
                                var hideFormPlanningSession = currentSession?.MessageExpPropList?.FirstOrDefault(x => x.Key == "SYS_HideFromPlanning")?.Value;
                                if (String.IsNullOrEmpty(hideFormPlanningSession))
                                {
                                    hideFormPlanningSession = learnResource?.IdeaExpPropList?.FirstOrDefault(x => x.Key == "SYS_HideFromPlanning")?.Value;
                                }

                                bool.TryParse(hideFormPlanningSession, out var hideFromResourceValue);
                                
                                var colorResourceValue = learnResource?.IdeaExpPropList?.FirstOrDefault(x => x.Key == "SYS_Color")?.Value;
                                
                                var colorSessionValue = currentSession?.MessageExpPropList?.FirstOrDefault(x => x.Key == "SYS_Color")?.Value;

                                var presentialSelectedColor = string.Empty;
                                // A resource colour wins when the child has no colour or still has
                                // the parent's colour; otherwise the child's own colour stays.
                                // Without a resource colour, the child colour or the parent colour
                                // is used.
                                if (!string.IsNullOrEmpty(colorResourceValue))
                                {
                                    if (string.IsNullOrEmpty(colorSessionValue) || colorSessionValue == presentialColor)
                                    {
                                        presentialSelectedColor = colorResourceValue;
                                    } else
                                    {
                                        presentialSelectedColor = colorSessionValue;
                                    }
                                }
                                else
                                {
                                    presentialSelectedColor = !string.IsNullOrEmpty(colorSessionValue) ? colorSessionValue : presentialColor;
                                }

                                editor.ShowInPlanning.Value = !hideFromResourceValue;
                                editor.ShowInPlanning.Color = presentialSelectedColor;
                            }


                            #endregion

                            // New children are saved through the editor Save, then given the
                            // parent id, saved again, and receive the resource's session extended
                            // properties.
                            if (editor.Session == null || editor.Session.MessageId == 0)
                            {
                                if (editor.ExternalId != null)
                                {
                                    // The external id is cleared so the child does not take the
                                    // parent's external id, and a promotion child gets a generated
                                    // one.
                                    editor.ExternalId.Value = null;
                                }

                                EntityEvent entityEvent = Save(editor, request, tempData, kind, BusinessCommon.CurrentPMember);
                                entityEvent.ParentId = parentEventId;
                                ServicesMessage.Save(entityEvent);

                                // copy extentedproperties
                                CopyExtentedPropertiesFromResource(entityEvent.EventId, learnResource.IdeaExpPropList, extPropDefs);
                            }

                            // The next resource starts one working day after this one ends, before
                            // its own skip is added.
                            startDatePath = AddWorkingDays(endDate, 1, weekendEnabled);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get skiped days
        /// </summary>
        /// <param name="learningPathId"></param>
        /// <param name="resourcesIds"></param>
        /// <returns></returns>
        private static int[] GetDaysSkip(int learningPathId, IEnumerable<int> resourcesIds)
        {
            // The result has one slot per resource, in the same order as the resources. Slots
            // without a value in the SYS_DAYS_SKIP list stay 0.
            int[] daysSkip = new int[resourcesIds.Count()];

            var daysSkipString = BusinessResource.GetExtProp("SYS_DAYS_SKIP", learningPathId);
            if (!String.IsNullOrEmpty(daysSkipString) && daysSkipString.Split(",").Any())
            {
                var days = daysSkipString.Split(",");

                for (int i = 0; i < resourcesIds.Count(); i++)
                {
                    int value = 0;

                    // Extra skip values beyond the resource count are ignored, and non-numeric
                    // ones give 0: "2,x" for three resources gives [2,0,0].
                    if (days.Length > i)
                    {
                        int.TryParse(days[i], out value);
                    }

                    daysSkip[i] = value;
                }
            }

            return daysSkip;
        }

        /// <summary>
        /// Update registration when the member is request cancellation 
        /// </summary>
        /// <param name="requestCancellationEditor">EditorForRequestCancellation</param>
        public static bool RequestCancellation(EditorForRequestCancellation requestCancellationEditor)
        {
            // Nothing is changed when the member has no registration for the session, yet the
            // method still returns true.
            EntityEventRegistration entityEventRegistration = GetEventRegistrationByEvent(requestCancellationEditor.ProjectMemberId, requestCancellationEditor.SessionId);
            if (entityEventRegistration != null)
            {                
                // A comment goes to the request comment when the request is being opened, and to
                // the validation comment for any other status.
                if (!string.IsNullOrEmpty(requestCancellationEditor.Comment?.Value))
                {
                    if (requestCancellationEditor.StatusRequest == "PENDINGCANCELREQ")
                    {
                        entityEventRegistration.RequestCancellationComment = requestCancellationEditor.Comment?.Value;
                    }
                    else
                    {
                        entityEventRegistration.ValidateCancellationComment = requestCancellationEditor.Comment?.Value;
                    }
                }

                // An accepted request sets the registration to CANCELREQ with propagation, so
                // linked parent or child sessions follow.
                if (requestCancellationEditor.StatusRequest == "ACCEPTED")
                {
                    SaveProjectMemberRegistration(requestCancellationEditor.ProjectMemberId, requestCancellationEditor.SessionId, null, "CANCELREQ", 0, true);
                }
                if (requestCancellationEditor.StatusRequest == "PENDINGCANCELREQ")
                {
                    entityEventRegistration.RequestCancellationCallerId = BusinessCommon.CurrentPMember.PMemberId;
                }
                
                // The status is written to the registration object and saved after the optional
                // status change above.
                entityEventRegistration.RequestCancellationStatus = requestCancellationEditor.StatusRequest;

                UpdateRegistration(entityEventRegistration);

                // Emails are sent after the update with the stored status.
                SendEmailRequestCancellation(requestCancellationEditor, entityEventRegistration.RequestCancellationStatus);
            }
            return true;
        }

        /// <summary>
        /// Get the other place where the session is linked
        /// </summary>
        /// <param name="sessionId">Session id</param>
        /// <returns>EntityPlace</returns>
        public static IEnumerable<EntityPlace> GetPlaces(int sessionId)
        {
            return ServicesMessage.GetPlaces(sessionId);
        }

        /// <summary>
        /// Send email  request cancelation
        /// </summary>
        /// <param name="requestCancellationEditor">EditorForRequestCancellation</param>
        /// <param name="requestCancellationStatus">Request cancelation status</param>
        private static void SendEmailRequestCancellation(EditorForRequestCancellation requestCancellationEditor, string requestCancellationStatus)
        {
            EntityEvent entityEvent = Get(requestCancellationEditor.SessionId);
            var weSend = true;
            // Refusal emails depend on a feature flag; every other status sends.
            if (requestCancellationStatus == "REFUSED")
            {
                weSend = FeaturesManager.Emails.Presential.IsSendEmailRefusedRequestCancellationEnabled;
            }

            if (weSend)
            {
                BusinessEmail.SendEmailRequestCancellationToCaller(entityEvent, requestCancellationEditor.ProjectMemberId, requestCancellationStatus);

                // Opening a request also notifies the session author.
                if (requestCancellationStatus == "PENDINGCANCELREQ")
                {
                    BusinessEmail.SendEmailRequestCancellationToAuthor(entityEvent, requestCancellationEditor.ProjectMemberId);
                }
            }
        }
	 #endregion
        /// <summary>
        /// get promotions where user participates
        /// </summary>
        /// <param name="ProjectMemberId">User's id</param>
        /// <param name="startDate">Date from which we filter sessions</param>
        /// <param name="endDate">Date to which we filter sessions</param>
        /// <returns></returns>
        public static List<VMSessionItem> FilterPromotionsByProjectMember(int ProjectMemberId, DateTime startDate, DateTime endDate)
        {
            var result = new List<VMSessionItem>();
            // Same mapping as FilterSessionsByProjectMember, but enddate is read as non-nullable
            // and the promotion type is included.
            var data = ServicesEvent.FilterPromotionsByProjectMember(BusinessCommon.CurrentProjectId, ProjectMemberId, startDate, endDate);
            if (data != null)
            {
                result = data.AsEnumerable().Select(r => {
                    var kind = BusinessSpoc.IsSpoc(r.Field<int>("idea_id")) ? SessionKind.PROMOTION : SessionKind.EVENT;
                    return new VMSessionItem
                    {
                        AuthorName = r.Field<string>("AuthorName"),
                        CreationDate = r.Field<DateTime>("cdate"),
                        EndDate = r.Field<DateTime>("enddate"),
                        StartDate = r.Field<DateTime>("startdate"),
                        ExternalId = r.Field<string>("ext_id"),
                        ResourceId = r.Field<int>("idea_id"),
                        NumberRegistration = r.Field<int>("NumberRegistration"),
                        NumberAllRegistration = r.Field<int>("NumberAllRegistration"),
                        ResourceTitle = r.Field<string>("title"),
                        SessionId = r.Field<int>("message_id"),
                        Capacity = r.Field<int>("event_capacity"),
                        Color = r.Field<string>("SessionColor"),
                        HideFromPlanningValue = r.Field<string>("HideFromPlanning"),
                        AuthorId = r.Field<int>("author_id"),
                        EventType = r.Field<string>("event_type"),
                        PromotionType = r.Field<string>("PromotionType"),
                        Kind = kind
                    };
                }).Distinct(new VMSessionItemComparer()).ToList();
            }

            return result;
        }

        /// <summary>
        /// Get promotions
        /// </summary>
        /// <param name="startDate">Start date</param>
        /// <param name="endDate">End date</param>
        /// <returns>Session list</returns>
        public static List<VMSessionItem> FilterPromotions(DateTime startDate, DateTime endDate, string eventType = null)
        {
            startDate = new DateTime(startDate.Year, startDate.Month, startDate.Day, 0, 0, 0);
            endDate = new DateTime(endDate.Year, endDate.Month, endDate.Day, 23, 59, 59);

            // Promotions use their own procedure and never pass the member id for visibility.
            var query = $"exec BackofficeGetPromotions @ProjectId = {BusinessCommon.CurrentProjectId}, @StartDate = {startDate.ToString("yyyyMMdd HH:mm").txt2sql()}, @EndDate = {endDate.ToString("yyyyMMdd HH:mm").txt2sql()}";
            if (BusinessCommon.IsBackOfficeVisibilityRoleInstructor())
            {
                if (eventType != "ALL")
                {
                    query += $" , @InstructorId={BusinessCommon.CurrentPMember.PMemberId}";
                }
                else
                {
                    query += $" , @CheckInstructorId={BusinessCommon.CurrentPMember.PMemberId}";
                }
            }

            // The organization-in-charge role excludes promotions of type "2".
            if (BusinessCommon.IsBackOfficeVisibilityRoleOrganizationInChargeOf())
            {
                query += " , @ExcludePromotionType=" + "'" + "2" + "'";
            }

            var result = Services.Common.ExecuteDataSet(query).Tables[0].AsEnumerable()
                .Select(r => new VMSessionItem
                {
                    AuthorName = r.Field<string>("AuthorName"),
                    CreationDate = r.Field<DateTime>("cdate"),
                    EndDate = r.Field<DateTime>("enddate"),
                    StartDate = r.Field<DateTime>("startdate"),
                    ExternalId = r.Field<string>("ext_id"),
                    ResourceId = r.Field<int>("idea_id"),
                    NumberRegistration = r.Field<int>("NumberRegistration"),
                    NumberAllRegistration = r.Field<int>("NumberAllRegistration"),
                    ResourceTitle = r.Field<string>("title"),
                    SessionId = r.Field<int>("message_id"),
                    Capacity = r.Field<int>("event_capacity"),
                    Color = r.Field<string>("SessionColor"),
                    HideFromPlanningValue = r.Field<string>("HideFromPlanning"),
                    AuthorId = r.Field<int>("author_id"),
                    EventType = r.Field<string>("event_type"),
                    CurrentMemberIsInstructor = r.Field<int>("CurrentMemberIsInstructor"),
                    PromotionType = r.Field<string>("PromotionType")
                }).ToList();
            // Same role filter as FilterSessions, applied before the status filter. This list is
            // not de-duplicated.
            if (BusinessCommon.IsBackOfficeVisibilityRoleManager() || BusinessCommon.IsBackOfficeVisibilityRoleOrganizationInChargeOf())
            {
                result = result.Where(x => x.EventType != "CANCELED"
                                           && x.EndDate >= DateTime.Now)
                                           .ToList();
            }

            result = FilterWithEventType(eventType, result);

            return result;
        }

        /// <summary>
        /// Save blend it
        /// </summary>
        /// <param name="editor">Current editor</param>
        /// <param name="projectMember">Project member Id</param>
        public static bool BlendIt(EditorForSessionBlendIt editor, EntityPMember projectMember)
        {
            // Groups an existing session with sessions for the other presential resources of a
            // learning path under a new promotion, and returns true when that is done.
            if (editor.SessionId > 0 && editor.LearningPathId.HasValue)
            {
                EntityIdea entityIdea = BusinessResource.GetLearnResource(editor.LearningPathId.Value, projectMember.ProjectId);
                var resources = BusinessSpoc.GetPresentialResourcesId(editor.LearningPathId.Value);

                // One posted SessionsResource field is expected per presential resource except the
                // one covered by the edited session; any other count returns false.
                if (System.Web.HttpContext.Current.Request.Form.AllKeys.Where(x => x.StartsWith("SessionsResource")).Count() + 1 == resources.Count())
                {
                    // A session that already has a parent is not grouped again, and false is
                    // returned.
                    var parentId = BusinessEvent.Get(editor.SessionId).ParentId;

                    if (!parentId.HasValue)
                    {
                        //Save learning path
                        int learningPathId;
                        int.TryParse(editor.LearningPaths.Value, out learningPathId);
                        EntitySpoc sourceSpoc = BusinessSpoc.Get(learningPathId);
                        // The number of presential resources of the chosen source path decides the
                        // hidden-list step and the promotion's destination.
                        int countPresential = BusinessSpoc.GetPresentialResourcesId(sourceSpoc.SpocId).Select(x => BusinessResource.Get(x)).Count();

                        // If the path has no learn copy in this project yet, it is sent to learn
                        // here and looked up again.
                        if (entityIdea == null)
                        {
                            //Create learning path for this project
                            spoc.Spoc entitySpoc = BusinessResource.SendSpocToLearn(sourceSpoc, projectMember.ProjectId, projectMember);

                            //Get or create the destination result
                            EntityList entityList = BusinessList.GetOrCreateList(projectMember.ProjectId, "JALTAREL_Hidden", true, projectMember.PMemberId);

                            //Add destination for learning path
                            if (countPresential < 2)
                            {
                                // Paths with fewer than two presential resources are added to a
                                // hidden list, created if needed, as their destination.
                                BusinessList.AddResource(entityList.ListId, entitySpoc.IdeaId);
                            }

                            //Get resource tranfered in this project
                            entityIdea = BusinessResource.GetLearnResource(editor.LearningPathId.Value, projectMember.ProjectId);
                        }

                        //Create promotion
                        EntityEvent promotion = Save(new EditorForSession()
                        {
                            Title = new VMTextBox() { Value = entityIdea.Title },
                            ResourceId = entityIdea.IdeaId,
                            Destinations = new VMDestinations() { SelectedDestination = countPresential > 1 ? "E" : "P" }
                        }, null, null, ExtPropDefKind.PROMOTION, BusinessCommon.CurrentPMember);

                        // The learn copy is marked as blended, and the promotion is saved through
                        // the editor Save with destination "E" for several presentials and "P"
                        // otherwise.
                        BusinessExtPropDef.SetExtProp(ExtPropDefKind.IDEA, "SYS_IsBlendIt", "true", entityIdea.IdeaId);

                        DateTime startDate;
                        // Dates are date-only ("yyyyMMdd" after culture conversion); an empty or
                        // unparsable value keeps what Save set.
                        if (!string.IsNullOrWhiteSpace(editor.Date.StartDate) && DateTime.TryParseExact(editor.Date.StartDate.GetStringDateFromSpecificCulture(Services.Common.CurrentPMember.Culture), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out startDate))
                        {
                            promotion.StartDate = startDate;
                        }

                        DateTime endDate;
                        if (!string.IsNullOrWhiteSpace(editor.Date.EndDate) && DateTime.TryParseExact(editor.Date.EndDate.GetStringDateFromSpecificCulture(Services.Common.CurrentPMember.Culture), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out endDate))
                        {
                            promotion.EndDate = endDate;
                        }

                        // The promotion is saved, then attached to the learning path before its
                        // sessions are collected.
                        ServicesMessage.Save(promotion);

                        //Link learning to session
                        Services.ServicesSpoc.AttachToEvent(promotion.EventId, entityIdea.IdeaId);

                        //Save sessions selected by resource
                        int capacity = 0;


                        // Each presential resource takes the session posted for it, or the edited
                        // session when none is posted. Each chosen session becomes a child of the
                        // promotion.
                        foreach (var presential in resources)
                        {
                            int sessionId;

                            int.TryParse(System.Web.HttpContext.Current.Request.Form[string.Format("SessionsResource[{0}].Value", presential)], out sessionId);
                            if (sessionId == 0)
                            {
                                sessionId = editor.SessionId;
                            }

                            EntityEvent entityEvent = BusinessEvent.Get(sessionId);
                            entityEvent.ParentId = promotion.MessageId;
                            ServicesMessage.Save(entityEvent);

                            // The promotion's capacity becomes the largest child capacity:
                            // children with 10, 0 and 15 give 15.
                            capacity = entityEvent.Capacity > capacity ? entityEvent.Capacity : capacity;

                            // Instructors of every child are added to the promotion.
                            Services.ServicesEvent.GetInstructors(sessionId).ForEach(x => ServicesSpocSession.AddInstructor(x.PMemberId, promotion.EventId));

                            // Members accepted in any child become accepted in the promotion.
                            var registrations = Services.ServicesMessage.GetEventRegistration(sessionId).Where(x => x.Status == "ACCEPTED");
                            foreach (var registration in registrations)
                            {
                                SaveProjectMemberRegistration(registration.ProjectMemberId, promotion.EventId, null, "ACCEPTED");
                            }
                        }

                        promotion.Capacity = capacity;
                        ServicesMessage.Save(promotion);

                        //Get all registrations
                        var registrationPromotion = Services.ServicesMessage.GetEventRegistration(promotion.EventId);
                        // Every promotion registration is then accepted in every child, so a
                        // member accepted in one child ends up accepted in all of them.
                        foreach (var _session in BusinessEvent.GetByParentId(promotion.EventId))
                        {
                            registrationPromotion.ToList().ForEach(x => SaveProjectMemberRegistration(x.ProjectMemberId, _session.MessageId, null, "ACCEPTED"));
                        }

                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Get available instructors
        /// </summary>
        /// <param name="resourceId">Resource id</param>
        /// <returns>Instructor list</returns>
        public static IEnumerable<EntityPMember> GetAvailableInstructors(int resourceId)
        {
            // Starts from all instructors of the current project. When visibility is limited and a
            // resource is given, only instructors with access to that resource are kept, and the
            // filter runs when the result is enumerated.
            IEnumerable<EntityPMember> result = BusinessProjectMember.GetProjectMembersByRole(BusinessCommon.CurrentProjectId, ProjectMemberRole.INSTRUCTOR);

            if (resourceId > 0 && FeaturesManager.Events.IsLimitedToProjectMemberVisibility)
            {
                result = result.Where(x => Services.ServicesPMember.HasIdeaAccess(resourceId, x.PMemberId));
            }
            
            return result;
        }

        /// <summary>
        /// Extented properties
        /// </summary>
        public static string GetExtProp(string key, int sessionId)
        {
            // Reads one extended property of the session's message.
            return ServicesMessage.GetExtProp(key, sessionId);
        }

        /// <summary>
        /// Extented properties
        /// </summary>
        public static bool SetExtProp(string key, string value, int sessionId)
        {
            // Writes one extended property and returns the service's success flag.
            return ServicesMessage.SetExtProp(key, value, sessionId);
        }

        public static List<EntityEvent> GetSessionsBySectionId(int projectId, int sectionId, int promotionId)
        {
            // Returns the sessions of a section in the given promotion.
            return ServicesSpoc.GetSessionsBySectionId(projectId, sectionId, promotionId);
        }
        
        /// <summary>
        /// Manage sessions events by project members registration
        /// </summary>
        /// <param name="sessionId">Session id</param>
        /// <param name="sectionId">Section id</param>
        /// <returns>Session list</returns>
        public static IEnumerable<EntityMessage> EventsBySection(int sessionId, int? sectionId, EntityMessage message)
        {
            // With a section, returns that section's sessions as messages; without one, returns
            // the linked parent-and-children set.
            if (sectionId != null)
            {
                return ServicesSpoc.GetSessionsBySectionId(message.ProjectId, sectionId.Value, sessionId).Select(x => ServicesMessage.Get(x.EventId));
            }
            else
            {
                return LinkedMessagesParentsAndChildrens(sessionId, message.ParentId.GetValueOrDefault());
            }
        }

        /// <summary>
        /// Get registered project members
        /// </summary>
        /// <param name="sessionId">Session id</param>
        /// <param name="sectionId">Section id</param>
        /// <param name="projectMemberId">Project member id</param>
        /// <returns></returns>
        public static List<EntityPMember> ProjectMembersRegistrationBySection(int sessionId, int? sectionId, int? projectMemberId)
        {
            List<EntityPMember> registrations = new List<EntityPMember>();
            // An explicit member id gives just that member; otherwise a section uses accepted
            // ghost registrations, and a plain session uses its accepted registrations.
            if (projectMemberId > 0)
            {
                registrations.Add(BusinessProjectMember.Get(projectMemberId.Value));
            }
            else if (sectionId != null)
            {
                //Get registrations from linked sessions
                var eventIdea = ServicesEvent.GetLinkedIdeaId(sessionId);
                registrations = GetGhostRegistration(sessionId, eventIdea.IdeaId, "ACCEPTED", sectionId)
                    .Select(x => BusinessProjectMember.Get(x.ProjectMemberId)).ToList();
            }
            else
            {
                registrations = ServicesEvent.GetRegistrationList(sessionId, "ACCEPTED");
            }

            return registrations;
        }

        /// <summary>
        /// Is ghost
        /// </summary>
        /// <param name="sessionId">Session id</param>
        /// <returns></returns>
        public static bool IsGhost(int sessionId)
        {
            // A session is ghost only when its linked idea IsSpoc and its promotion type property
            // is the string "2".
            if (!BusinessSpoc.IsSpoc(GetLinkedIdea(sessionId).IdeaId))
            {
                return false;
            }
            else if (GetExtProp("SYS_PROMOTION_TYPE", sessionId) == "2")
            {
                return true;
            }
            else return false;

        }

        public static EntityEvent UpdateDatesFromSchedulesPerDays(EntityEvent session)
        {
            // Single-day sessions are returned unchanged.
            if (session.StartDate.ToShortDateString().Equals(session.EndDate.ToShortDateString()))
            {
                return session;
            }
            string schedules = GetExtProp("SYS_SESSION_SCHEDULES_PERDAY", session.MessageId);
            var schedulesPerDay = !String.IsNullOrEmpty(schedules) ? schedules.Split(',') : null;
            // The first entry's start hour becomes the start time and the last entry's end hour
            // becomes the end time: "9-12,14-18" gives 09:00 on the start day and 18:00 on the end
            // day. The session is changed in memory only.
            if (schedulesPerDay != null && schedules.Length > 1 && schedulesPerDay[0].Split('-').Length > 1)
            {
                int timeStart;
                int.TryParse(schedulesPerDay[0].Split('-')[0], out timeStart);
                int timeEnd;
                int.TryParse(schedulesPerDay[schedulesPerDay.Length - 1].Split('-')[1], out timeEnd);
                session.StartDate = new DateTime(session.StartDate.Year, session.StartDate.Month, session.StartDate.Day, timeStart, 0, 0);
                session.EndDate = new DateTime(session.EndDate.Year, session.EndDate.Month, session.EndDate.Day, timeEnd, 0, 0);
            }
            return session;
        }

        /// <summary>
        /// Get cseesions from idea
        /// </summary>
        /// <param name="ideaId"></param>
        public  static IEnumerable<EntityMessage> GetResourcesSessions(int ideaId)
        {
           // Passing false asks the idea service for its sessions without the upcoming filter that
           // GetUpcomingResourcesSessions uses.
           return ServicesIdea.GetEvents(ideaId, false);
        }

        public static bool CanDisplayCommunity(EntityEvent session, string registrationStatus, int projectMemberId, bool isAdmin)
        {
            if (FeaturesManager.Community.IsEnabled)
            {
                 // The community is shown only when the feature is on and the session enables it,
                 // and then only to admins, instructors or accepted members.
                 bool.TryParse(session.MessageExpPropList?.FirstOrDefault(x => x.Key == "SYS_EnableCommunity")?.Value, out var sessionEnableCommunity);

                 return sessionEnableCommunity && (isAdmin || MemberIsInstructor(projectMemberId, session.EventId) || registrationStatus == "ACCEPTED");
            }

            return false;
        }

        public static bool MemberIsInstructor(int projectMemberId, int sessionId)
        {
            // Asks the database function for a 1; null or any other value means not an instructor.
            int.TryParse(Services.Common.ExecuteScalar($"SELECT dbo.CheckMemberIsInstructor({sessionId},{projectMemberId})")?.ToString(), out int result);
            return result == 1;
        }

        public static string GetFormatText(EntityMessage session)
        {
            // Matches the stored format exactly, so only lowercase values map, and these resource
            // labels differ from the ones GetFormatText(string) uses.
            switch (session.GetExtPropKey("SYS_Format"))
            {
                case "distancing":
                    return BusinessResourceManager.GetStaticTranslation("tResourceDistancing");
                case "facetoface":
                    return BusinessResourceManager.GetStaticTranslation("tResourcePresential");
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Create element planning from session
        /// </summary>
        /// <param name="item">session Item</param>
        /// <returns></returns>
        public static PlanningElement ItemPlanningSession(VMSessionItem item, int resourcePlanningId = 0)
        {
            // The registration badge reads "[registrations/capacity]", such as "[3/10]", with the
            // unlimited label when capacity is 0.
            string registration = "<span class='regular'>[" + item.NumberRegistration.ToString() + "/" + (item.Capacity != 0 ? item.Capacity.ToString() : BusinessResourceManager.GetStaticTranslation("tUnlimited", true)) + "]</span>";
            // Black is treated as no colour: the resource colour is used when set, else grey. The
            // item itself is changed.
            if (item.Color == "#000000")
            {
                string colorResource = BusinessResource.GetExtProp("SYS_Color", item.ResourceId);
                if (!string.IsNullOrEmpty(colorResource))
                {
                    item.Color = colorResource;
                }
                else
                {
                    item.Color = "#808080";
                }
            }

            // A positive resourcePlanningId sets both promotionId and resourceId; otherwise
            // promotionId is the item's PromotionId, or 0.
            return new PlanningElement()
            {
                externalId = item.ExternalId,
                title = item.ResourceTitle,
                start = item.StartDate.ToString("yyyy-MM-ddTHH:mm:ss"),
                end = item.EndDate.ToString("yyyy-MM-ddTHH:mm:ss"),
                id = "event_" + item.SessionId.ToString(),
                color = item.Color,
                className = "eventCell",
                realId = item.SessionId,
                registration = registration,
                promotionId = resourcePlanningId != 0? resourcePlanningId : item.PromotionId ?? 0,
                resourceId= resourcePlanningId
            };
        }

        /// <summary>
        /// Create element planning from session
        /// </summary>
        /// <param name="item">session Item</param>
        /// <returns></returns>
        public static PlanningElement ItemPlanningSessionForMember(VMSessionItem item)
        {
            // Same colour fallback as ItemPlanningSession, without the registration badge or
            // promotion fields.
            if (item.Color == "#000000")
            {
                string colorResource = BusinessResource.GetExtProp("SYS_Color", item.ResourceId);
                if (!string.IsNullOrEmpty(colorResource))
                {
                    item.Color = colorResource;
                }
                else
                {
                    item.Color = "#808080";
                }
            }

            return new PlanningElement()
            {
                externalId = item.ExternalId,
                title = item.ResourceTitle,
                start = item.StartDate.ToString("yyyy-MM-ddTHH:mm:ss"),
                end = item.EndDate.ToString("yyyy-MM-ddTHH:mm:ss"),
                id = "event_" + item.SessionId.ToString(),
                color = item.Color,
                className = "eventCell",
                realId = item.SessionId
            };

        }
        /// <summary>
        /// Get message using key value method
        /// </summary>
        /// <param name="key">Key</param>
        /// <param name="value">Value</param>
        /// <param name="projectId">Project id</param>
        /// <returns>Entity Message</returns>
        public static EntityMessage GetByExtValue(string key, string value, int projectId) {
            // Finds the message whose extended property key holds the given value in the project.
            return ServicesMessage.GetByExtValue(key, value, projectId);
        }
    
    }
}
