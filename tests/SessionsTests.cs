/*
 * Tests the session (event) services of the business layer in three classes. SessionsEventTests
 * holds the shared helpers that the other classes call. Resource creates and publishes a resource,
 * and NewSession fills an EditorForSession and saves it through BusinessEvent.Save. Sessions start
 * three days ahead at 9:00 and last eight hours, so the date filters can use the start day.
 * Registration tests register through SaveProjectMemberRegistration and then read the status from
 * the registration, the resource assignment and the lists. Place tests save a place and move a
 * session onto it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Entities;
using kernel.Enums;
using Models.Areas.BackOffice.EditorFor;
using Models.Areas.Shared;
using Xunit;

namespace Business.Tests
{
    /// <summary>Sessions (events): creation, reading, lists, instructors, cancel and delete.</summary>
    public class SessionsEventTests
    {
        /// <summary>A published resource of the member's project.</summary>
        internal static EntityIdea Resource(EntityPMember member)
        {
            var resource = BusinessResource.Create(member.ProjectId, member.PMemberId, TestData.Unique("resource "), "content");
            // Published is set on the entity Create returned and written back by Save; without
            // Save the stored resource keeps Create's state.
            resource.Published = true;
            BusinessResource.Save(resource);
            return resource;
        }

        /// <summary>
        /// The defaults give an OPEN session with capacity 2, and passing a null capacity unchecks
        /// LimitedCapacity. Instructors, when given, are member ids as strings put into the Former
        /// list box.
        /// </summary>
        internal static EntityEvent NewSession(EntityPMember member, EntityIdea resource, string type = "OPEN", string capacity = "2",
            DateTime? start = null, List<string> instructors = null)
        {
            // The default start is today plus three days at 9:00, the same value the tests compute
            // for their date filters.
            var from = start ?? DateTime.Today.AddDays(3).AddHours(9);
            // Title and Location carry outer spaces that the save is expected to trim, as the
            // read-back "Room 4" shows. Dates are posted as dd/MM/yyyy HH:mm text, with the end
            // eight hours after the start.
            var editor = new EditorForSession
            {
                ResourceId = resource.IdeaId, Title = new VMTextBox(" Session title "), CanSaveParameters = true,
                LimitedCapacity = new VMCheckbox(capacity != null), Capacity = new VMTextBox(capacity), Type = new VMDropDownList(type),
                Location = new VMTextBox(" Room 4 "), FreeAddress = new VMCheckbox(true), ExternalId = new VMTextBox(TestData.Unique("ext")),
                Destinations = new VMDestinations { SelectedDestination = "E" }, Former = instructors == null ? null : new VMListBox(instructors),
                DateFromTo = new VMDateFromTo { StartDate = from.ToString("dd/MM/yyyy HH:mm"), EndDate = from.AddHours(8).ToString("dd/MM/yyyy HH:mm") },
            };
            // Save returns the stored session, and the tests reuse its EventId and ExtId.
            return BusinessEvent.Save(editor, null, null, ExtPropDefKind.EVENT, member);
        }

        [Fact]
        public void SessionIsCreatedReadAndListed()
        {
            var member = TestData.SignedIn();
            var instructor = TestData.Member(BusinessProject.Get(member.ProjectId));
            var resource = Resource(member);
            var start = DateTime.Today.AddDays(3).AddHours(9);

            // Capacity is posted as the text "12" and read back as the number 12.
            var saved = NewSession(member, resource, "OPEN", "12", start, new List<string> { instructor.PMemberId.ToString() });

            var session = BusinessEvent.Get(saved.EventId);
            Assert.Equal(12, session.Capacity);
            Assert.Equal("OPEN", session.EventType);
            Assert.Equal("Room 4", session.Location);
            // The start and end read back equal the computed DateTime values. This holds because
            // the start has whole minutes and zero seconds, so the dd/MM/yyyy HH:mm text loses
            // nothing.
            Assert.Equal(start, session.StartDate);
            Assert.Equal(start.AddHours(8), session.EndDate);
            Assert.Equal(saved.ExtId, session.ExtId);
            Assert.Equal(resource.IdeaId, session.Resource.IdeaId);
            Assert.Equal(session.EventId, BusinessEvent.GetByExternalId(member.ProjectId, saved.ExtId).EventId);

            // Instructors: listed, checked by the database function and found by resource.
            Assert.Equal(new[] { instructor.PMemberId }, BusinessEvent.GetInstructors(saved.EventId).Select(x => x.PMemberId));
            // True for the instructor put in Former, false for the creator, who was not.
            Assert.True(BusinessEvent.MemberIsInstructor(instructor.PMemberId, saved.EventId));
            Assert.False(BusinessEvent.MemberIsInstructor(member.PMemberId, saved.EventId));
            Assert.Equal(new[] { saved.EventId }, BusinessEvent.GetInstructorSessions(instructor.PMemberId, resource.IdeaId));

            // The back-office list (BackofficeGetSessions) between the dates.
            var item = BusinessEvent.FilterSessions(start.AddDays(-1), start.AddDays(1)).Single(x => x.SessionId == saved.EventId);
            // The window from one day before to one day after the start includes the session. Its
            // item carries the location and an instructors text that contains the last name.
            Assert.Equal("Room 4", item.Location);
            Assert.Contains(instructor.LastName, item.Instructors);
            // A window from two to three days after the start misses it.
            Assert.DoesNotContain(BusinessEvent.FilterSessions(start.AddDays(2), start.AddDays(3)), x => x.SessionId == saved.EventId);
            // A window of just the start still finds it. NOTSTARTED keeps it because it starts
            // three days ahead, and COMPLETED leaves it out.
            Assert.Single(BusinessEvent.FilterSessions(start, start, "NOTSTARTED"), x => x.SessionId == saved.EventId);
            Assert.DoesNotContain(BusinessEvent.FilterSessions(start, start, "COMPLETED"), x => x.SessionId == saved.EventId);
            // Exactly one not-started session is expected on that day.
            Assert.Equal(1, BusinessEvent.GetSessionsCounter(start, start, ExtPropDefKind.EVENT).CountNotStarted);
        }

        [Fact]
        public void InstructorSeesTheSessionsTheyTeachAndThoseAddressedToThem()
        {
            var member = TestData.SignedIn();
            var instructor = TestData.Member(BusinessProject.Get(member.ProjectId));
            var resource = Resource(member);
            // There are three sessions on one resource: one taught by the instructor, one with no
            // destination, and one addressed to a fresh list the instructor is not added to.
            var taught = NewSession(member, resource, instructors: new List<string> { instructor.PMemberId.ToString() });
            var open = NewSession(member, resource);
            var listed = NewSession(member, resource);
            BusinessEvent.AddDestination(BusinessList.GetOrCreateList(member.ProjectId, TestData.Unique("list"), true, member.PMemberId).ListId, listed.EventId);
            // All three share the default start, so one day covers them.
            var day = taught.StartDate;

            // The instructor's back-office (visibility role Instructor): the sessions they teach; with ALL, every session
            // they can see, flagged.
            BusinessProject.InitializeSessions(instructor);
            // The visibility role is read from the request's ASP.NET session, so it is written
            // there directly, after the instructor's sessions are initialised.
            System.Web.HttpContext.Current.Session["CurrentBackOfficeVisibilityRole"] = ProjectMemberRole.Instructor.ToString();
            // With no status filter only the taught session comes back.
            Assert.Equal(new[] { taught.EventId }, BusinessEvent.FilterSessions(day, day).Select(x => x.SessionId));
            var all = BusinessEvent.FilterSessions(day, day, "ALL");
            // ALL adds the open session but not the list-addressed one. The sorted comparison
            // relies on taught being created before open.
            Assert.Equal(new[] { taught.EventId, open.EventId }, all.Select(x => x.SessionId).OrderBy(x => x));
            // CurrentMemberIsInstructor is an int flag: 1 on the taught session, 0 on the open
            // one.
            Assert.Equal(1, all.Single(x => x.SessionId == taught.EventId).CurrentMemberIsInstructor);
            Assert.Equal(0, all.Single(x => x.SessionId == open.EventId).CurrentMemberIsInstructor);
            // IsIntructor takes no member id. With the context now set to the instructor, it finds
            // them teaching this session.
            Assert.True(BusinessEvent.IsIntructor(taught.EventId));
        }

        [Fact]
        public void SessionIsMovedToAnotherResourceAndAddressedToAList()
        {
            var member = TestData.SignedIn();
            var session = NewSession(member, Resource(member));
            var other = Resource(member);
            // LinkResource moves the session from its first resource to other.
            BusinessEvent.LinkResource(session.EventId, other.IdeaId);
            Assert.Equal(other.IdeaId, BusinessEvent.GetLinkedIdea(session.EventId).IdeaId);
            // GetResourcesSessions lists the session under MessageId, which is matched against
            // EventId.
            Assert.Contains(BusinessEvent.GetResourcesSessions(other.IdeaId), x => x.MessageId == session.EventId);
            var list = BusinessList.GetOrCreateList(member.ProjectId, TestData.Unique("list"), true, member.PMemberId);
            BusinessEvent.AddDestination(list.ListId, session.EventId);
            Assert.Equal(new[] { list.ListId }, BusinessEvent.Get(session.EventId).Destinations.Select(x => x.ListId));
            // The unknown id 0 gives null rather than throwing.
            Assert.Null(BusinessEvent.GetLinkedIdea(0));

            // Saved again by an editor that posts no destination section: the save goes through and drops the list.
            var from = DateTime.Today.AddDays(3).AddHours(9);
            // ResourceId stays other so the link made above is kept. LimitedCapacity is unchecked
            // with an empty capacity, and a new external id is posted.
            BusinessEvent.Save(new EditorForSession
            {
                Session = BusinessEvent.Get(session.EventId), ResourceId = other.IdeaId, Title = new VMTextBox("Session title"), CanSaveParameters = true,
                LimitedCapacity = new VMCheckbox(false), Capacity = new VMTextBox(""), Type = new VMDropDownList("OPEN"), Location = new VMTextBox("Room 4"),
                FreeAddress = new VMCheckbox(true), ExternalId = new VMTextBox(TestData.Unique("ext")),
                DateFromTo = new VMDateFromTo { StartDate = from.ToString("dd/MM/yyyy HH:mm"), EndDate = from.AddHours(8).ToString("dd/MM/yyyy HH:mm") },
            }, null, null, ExtPropDefKind.EVENT, member);
            Assert.Empty(BusinessEvent.Get(session.EventId).Destinations);
        }

        [Fact]
        public void SessionIsCanceledAndDeletedOnlyWithoutRegistrations()
        {
            var member = TestData.SignedIn();
            var resource = Resource(member);
            var session = NewSession(member, resource);
            var other = NewSession(member, resource);
            var attendee = TestData.Member(BusinessProject.Get(member.ProjectId));
            // This registration is what blocks deleting session below; other has none.
            Assert.True(BusinessEvent.SaveProjectMemberRegistration(attendee.PMemberId, session.EventId));

            // Delete refuses a session with a registration and leaves it readable.
            Assert.False(BusinessEvent.Delete(BusinessEvent.Get(session.EventId)));
            Assert.NotNull(BusinessEvent.Get(session.EventId));

            // Cancel succeeds where Delete failed. Both the session type and the attendee's
            // registration status become CANCELED.
            Assert.True(BusinessEvent.Cancel(BusinessEvent.Get(session.EventId)));
            Assert.Equal("CANCELED", BusinessEvent.Get(session.EventId).EventType);
            Assert.Equal("CANCELED", BusinessEvent.GetEventRegistrationByEvent(attendee.PMemberId, session.EventId).Status);

            // other has no registrations, so Delete removes it and Get then returns null.
            Assert.True(BusinessEvent.Delete(BusinessEvent.Get(other.EventId)));
            Assert.Null(BusinessEvent.Get(other.EventId));
        }
    }
}

namespace Business.Tests
{
    /// <summary>Registrations and attendance: register, cancel my registration, absence, lists, remaining places.</summary>
    public class SessionsRegistrationTests
    {
        [Fact]
        public void MemberRegistersToAnOpenSession()
        {
            var member = TestData.SignedIn(ProjectKind.Learn);
            var resource = SessionsEventTests.Resource(member);
            // An OPEN session with capacity 2, where a registration is accepted at once.
            var session = SessionsEventTests.NewSession(member, resource, "OPEN", "2");
            var attendee = TestData.Member(BusinessProject.Get(member.ProjectId), "Grace", "Hopper");

            // True here because a new registration is written.
            Assert.True(BusinessEvent.SaveProjectMemberRegistration(attendee.PMemberId, session.EventId));
            Assert.Equal("ACCEPTED", BusinessEvent.GetEventRegistrationByEvent(attendee.PMemberId, session.EventId).Status);
            Assert.Equal(new[] { attendee.PMemberId }, BusinessEvent.GetRegistrationList(session.EventId, "ACCEPTED").Select(x => x.PMemberId));
            Assert.Equal(attendee.PMemberId, BusinessEvent.GetEventRegistrationList(session.EventId, resource.IdeaId, "ACCEPTED").Single().ProjectMemberId);
            // Remaining places: never below 0.
            Assert.Equal("1", BusinessEvent.GetRemainingPlacesText(2, BusinessEvent.GetRegistrationCount(session.EventId)));
            // With capacity 2 and one registration the text is "1". With 5 registered the result
            // would be -3, which is shown as "0".
            Assert.Equal("0", BusinessEvent.GetRemainingPlacesText(2, 5));
            // MessageId is matched against the session's EventId.
            Assert.Contains(BusinessEvent.GetEventRegistrationByProjectMember(attendee.PMemberId), x => x.MessageId == session.EventId);
            // The registration is also an assignment of the resource for that session.
            Assert.Equal("ACCEPTED", BusinessAssignedResource.Get(attendee.PMemberId, resource.IdeaId, session.EventId).Status);
            // The same status again changes nothing.
            Assert.False(BusinessEvent.SaveProjectMemberRegistration(attendee.PMemberId, session.EventId, null, "ACCEPTED"));
            // The resource's sessions as the member sees them, with the member's status.
            Assert.Equal("ACCEPTED", BusinessEvent.GetResourcesEvents(resource.IdeaId, false, attendee.PMemberId).Single(x => x.EventId == session.EventId).Status);
            // Only this member's ACCEPTED sessions of this resource.
            Assert.Equal(new[] { session.EventId }, BusinessEvent.GetProjectMemberEventsInResource(resource.IdeaId, attendee.PMemberId, "ACCEPTED").Select(x => x.EventId));
            Assert.Equal("ACCEPTED", BusinessEvent.GetEventRegistration(attendee.PMemberId, resource.IdeaId).Single().Status);
            Assert.Empty(BusinessEvent.GetResourcesEventsWhenRegistered(resource.IdeaId));
        }

        [Fact]
        public void PendingRegistrationIsCanceledByTheMember()
        {
            var member = TestData.SignedIn(ProjectKind.Learn);
            var resource = SessionsEventTests.Resource(member);
            // With a REQUEST session the same call stores PENDING instead of ACCEPTED.
            var session = SessionsEventTests.NewSession(member, resource, "REQUEST");

            // Here the signed-in member registers themselves, unlike the other tests, which
            // register a second member.
            Assert.True(BusinessEvent.SaveProjectMemberRegistration(member.PMemberId, session.EventId));
            Assert.Equal("PENDING", BusinessEvent.GetEventRegistrationByEvent(member.PMemberId, session.EventId).Status);
            // A PENDING registration already creates the resource assignment for the session.
            Assert.NotNull(BusinessAssignedResource.Get(member.PMemberId, resource.IdeaId, session.EventId));

            // A deleted PENDING registration returns false; the row and its assignment are gone.
            Assert.False(BusinessEvent.CancelMyRegistration(session.EventId, member.PMemberId));
            Assert.Null(BusinessEvent.GetEventRegistrationByEvent(member.PMemberId, session.EventId));
            Assert.Null(BusinessAssignedResource.Get(member.PMemberId, resource.IdeaId, session.EventId));
            // Unknown ids: nothing to cancel.
            Assert.False(BusinessEvent.CancelMyRegistration(0, member.PMemberId));
            // A registration cancelled above gives false, just as id 0 does.
            Assert.False(BusinessEvent.CancelMyRegistration(session.EventId, member.PMemberId));
        }

        [Fact]
        public void AbsenceAndCancellationRequestAreRecorded()
        {
            var member = TestData.SignedIn(ProjectKind.Learn);
            var resource = SessionsEventTests.Resource(member);
            var session = SessionsEventTests.NewSession(member, resource, "OPEN");
            var attendee = TestData.Member(BusinessProject.Get(member.ProjectId));
            // The result is not checked here; an OPEN session makes the registration ACCEPTED, as
            // in the test above.
            BusinessEvent.SaveProjectMemberRegistration(attendee.PMemberId, session.EventId);

            // DeclareAbsence updates both the registration and the attendee's assignment of the
            // resource. The registration gets IsAbsent and the comment, and the assignment gets
            // status ABSENT.
            Assert.True(BusinessEvent.DeclareAbsence(new EditorForDeclareAbsence
            {
                SessionId = session.EventId, ProjectMemberId = attendee.PMemberId, Absence = true, Comment = new VMTextArea("ill")
            }));
            var registration = BusinessEvent.GetEventRegistrationByEvent(attendee.PMemberId, session.EventId);
            Assert.True(registration.IsAbsent);
            Assert.Equal("ill", registration.AttendanceComment);
            // Read without a session id, the assignment for the resource shows ABSENT.
            Assert.Equal("ABSENT", BusinessAssignedResource.Get(attendee.PMemberId, resource.IdeaId).Status);

            // An empty comment keeps the earlier one.
            BusinessEvent.DeclareAbsence(new EditorForDeclareAbsence { SessionId = session.EventId, ProjectMemberId = attendee.PMemberId, Absence = false });
            registration = BusinessEvent.GetEventRegistrationByEvent(attendee.PMemberId, session.EventId);
            // Absence false clears the flag, while the omitted comment leaves "ill" in place.
            Assert.False(registration.IsAbsent);
            Assert.Equal("ill", registration.AttendanceComment);

            Assert.True(BusinessEvent.RequestCancellation(new EditorForRequestCancellation
            {
                SessionId = session.EventId, ProjectMemberId = attendee.PMemberId, StatusRequest = "PENDINGCANCELREQ", Comment = new VMTextArea("cannot come")
            }));
            registration = BusinessEvent.GetEventRegistrationByEvent(attendee.PMemberId, session.EventId);
            Assert.Equal("PENDINGCANCELREQ", registration.RequestCancellationStatus);
            Assert.Equal("cannot come", registration.RequestCancellationComment);
            // The caller recorded is the signed-in member who made the request, not the attendee.
            Assert.Equal(member.PMemberId, registration.RequestCancellationCallerId);
            // Accepted: the registration moves to CANCELREQ and keeps the validation comment.
            Assert.True(BusinessEvent.RequestCancellation(new EditorForRequestCancellation
            {
                SessionId = session.EventId, ProjectMemberId = attendee.PMemberId, StatusRequest = "ACCEPTED", Comment = new VMTextArea("ok")
            }));
            registration = BusinessEvent.GetEventRegistrationByEvent(attendee.PMemberId, session.EventId);
            // Accepting moves the registration status to CANCELREQ and sets
            // RequestCancellationStatus to ACCEPTED. The request comment stays, and the new
            // comment goes to ValidateCancellationComment.
            Assert.Equal("CANCELREQ", registration.Status);
            Assert.Equal("ACCEPTED", registration.RequestCancellationStatus);
            Assert.Equal("ok", registration.ValidateCancellationComment);
            Assert.Equal("cannot come", registration.RequestCancellationComment);
            // No registration: nothing to update and no mail.
            BusinessEvent.RequestCancellation(new EditorForRequestCancellation
            {
                SessionId = session.EventId, ProjectMemberId = member.PMemberId, StatusRequest = "PENDINGCANCELREQ"
            });
            // The signed-in member never registered, and the request creates no registration row
            // for them.
            Assert.Null(BusinessEvent.GetEventRegistrationByEvent(member.PMemberId, session.EventId));
        }
    }

    /// <summary>Places: create, update, link to a session, delete.</summary>
    public class SessionsPlaceTests
    {
        [Fact]
        public void PlaceIsSavedLinkedAndDeleted()
        {
            var member = TestData.SignedIn();
            var ext = TestData.Unique("place");
            // Name and Address carry outer spaces that are expected trimmed, and capacity is
            // posted as the text "30".
            var place = BusinessPlace.Save(new EditorForPlace
            {
                Name = new VMTextBox(" Room A "), Address = new VMTextBox(" 1 rue X "), Capacity = new VMTextBox("30"),
                Type = new VMDropDownList("0"), ExternalId = new VMTextBox(ext)
            }, null);

            var read = BusinessPlace.Get(place.Id);
            Assert.Equal("Room A", read.Name);
            Assert.Equal("1 rue X", read.Address);
            Assert.Equal(30, read.Capacity);
            Assert.Equal(new[] { place.Id }, BusinessPlace.GetAll(member.ProjectId).Select(x => x.Id));
            // Exist ignores the place whose id is given, so it is false for the place itself and
            // true with 0.
            Assert.False(BusinessPlace.Exist(place.Id, ext));
            Assert.True(BusinessPlace.Exist(0, ext));

            // Update: an empty external id keeps the stored one.
            BusinessPlace.Save(new EditorForPlace { Place = read, Name = new VMTextBox("Room B"), Address = new VMTextBox(""), ExternalId = new VMTextBox("") }, null);
            // The update posts no capacity or type; the name becomes Room B.
            Assert.Equal("Room B", BusinessPlace.Get(place.Id).Name);
            Assert.Equal(ext, BusinessPlace.Get(place.Id).ExtId);

            // A session on a place (not a free address).
            var resource = SessionsEventTests.Resource(member);
            var session = SessionsEventTests.NewSession(member, resource);
            // This save turns FreeAddress off and picks the place from Places, while still posting
            // City, PostalCode and Location.
            BusinessEvent.Save(new EditorForSession
            {
                Session = BusinessEvent.Get(session.EventId), ResourceId = resource.IdeaId, CanSaveParameters = true, FreeAddress = new VMCheckbox(false),
                Places = new VMDropDownList(place.Id.ToString()), City = new VMTextBox("Lyon"), PostalCode = new VMTextBox("69000"), Location = new VMTextBox("here"), Type = new VMDropDownList("OPEN")
            }, null, null, ExtPropDefKind.EVENT, member);
            // The place's own address is used: city and location are blanked.
            Assert.Equal("", BusinessEvent.GetExtProp("City", session.EventId));
            Assert.Equal("", BusinessEvent.Get(session.EventId).Location);
            // The session is linked to exactly this place.
            Assert.Equal(new[] { place.Id }, BusinessEvent.GetPlaces(session.EventId).Select(x => x.Id));
            Assert.Contains(BusinessEvent.GetAllUsedPlaces(), x => x.Id == place.Id);
            // GetPlaceByType finds it as the session's SessionLocation place.
            Assert.Equal(new[] { place.Id }, BusinessPlace.GetPlaceByType(session.EventId, PlaceType.SessionLocation).Select(x => x.Id));

            // Delete returns a count, 1 for the one place. The session's link to the place goes
            // with it, as the empty GetPlaces shows.
            Assert.Equal(1, BusinessPlace.Delete(place.Id));
            Assert.Null(BusinessPlace.Get(place.Id));
            Assert.Empty(BusinessEvent.GetPlaces(session.EventId));
        }
    }
}
