/*
 * Tests sessions and promotions through BusinessEvent. A promotion is saved on a path resource
 * after BusinessSpoc.CreateFromIdea. Sessions from the SessionsEventTests helpers are placed under
 * it by setting ParentId and saving. The tests then check the back-office listings, a member's
 * planning, registration propagation, day counting, schedule text, the PDF sign-up sheet, linked
 * sessions and blending against stored state. Links between path beans and resources are set by
 * direct SQL on SpocBean, and one test switches the thread culture around a save.
 */
using System;
using System.IO;
using System.Linq;
using Entities;
using kernel.Enums;
using Models.Areas.BackOffice.EditorFor;
using Models.Areas.Shared;
using Xunit;

namespace Business.Tests
{
    /// <summary>Promotions and their sessions in the lists, the member's planning, days and schedules, the sign-up sheet.</summary>
    public class SessionsListTests
    {
        [Fact]
        public void PromotionIsListedApartFromItsSessions()
        {
            var member = TestData.SignedIn();
            var path = SessionsEventTests.Resource(member);
            BusinessSpoc.CreateFromIdea(path.IdeaId);
            var start = DateTime.Today.AddDays(5).AddHours(9);
            // Dates are written as dd/MM/yyyy HH:mm, and ExtPropDefKind.PROMOTION makes this save
            // a promotion. Destination "E" is chosen with no further list.
            var promotion = BusinessEvent.Save(new EditorForSession
            {
                ResourceId = path.IdeaId, Title = new VMTextBox("Promotion"), CanSaveParameters = true, Type = new VMDropDownList("OPEN"),
                ExternalId = new VMTextBox(""), Destinations = new VMDestinations { SelectedDestination = "E" },
                DateFromTo = new VMDateFromTo { StartDate = start.ToString("dd/MM/yyyy HH:mm"), EndDate = start.AddDays(2).ToString("dd/MM/yyyy HH:mm") }
            }, null, null, ExtPropDefKind.PROMOTION, member);
            // A promotion made with an empty external id gets one from its id.
            Assert.Equal("JALTAREL_P" + promotion.EventId, BusinessEvent.Get(promotion.EventId).ExtId);
            // Setting SYS_PROMOTION_TYPE to "2" makes IsGhost true for the promotion but not for a
            // plain session.
            BusinessEvent.SetExtProp("SYS_PROMOTION_TYPE", "2", promotion.EventId);
            Assert.True(BusinessEvent.IsGhost(promotion.EventId));

            var session = SessionsEventTests.NewSession(member, SessionsEventTests.Resource(member), "OPEN", "5", start);
            session = BusinessEvent.Get(session.EventId);
            // A session is placed under a promotion by setting ParentId and saving the event
            // entity through ServicesMessage.
            session.ParentId = promotion.EventId;
            Services.ServicesMessage.Save(session);
            Assert.False(BusinessEvent.IsGhost(session.EventId));
            // GetByParentId returns message rows, and their MessageId is the session's EventId.
            Assert.Equal(new[] { session.EventId }, BusinessEvent.GetByParentId(promotion.EventId).Select(x => x.MessageId));

            // BackofficeGetPromotions and BackofficeGetSessions.
            var item = BusinessEvent.FilterPromotions(start, start).Single(x => x.SessionId == promotion.EventId);
            Assert.Equal("2", item.PromotionType);
            // The sessions listing leaves the promotion out but reports the promotion as the
            // parent of its session.
            Assert.DoesNotContain(BusinessEvent.FilterSessions(start, start), x => x.SessionId == promotion.EventId);
            Assert.Equal(promotion.EventId, BusinessEvent.FilterSessions(start, start).Single(x => x.SessionId == session.EventId).PromotionId);
            Assert.Equal(1, BusinessEvent.GetSessionsCounter(start, start, ExtPropDefKind.PROMOTION).CountAll);

            // The member's planning: the session they are registered to, and its promotion.
            var attendee = TestData.Member(BusinessProject.Get(member.ProjectId));
            BusinessEvent.SaveProjectMemberRegistration(attendee.PMemberId, session.EventId);
            Assert.Equal(new[] { session.EventId }, BusinessEvent.GetUserEvents(attendee.PMemberId, start.AddDays(-1), start.AddDays(1)).Select(x => x.SessionId));
            Assert.Equal(SessionKind.PROMOTION, BusinessEvent.FilterPromotionsByProjectMember(attendee.PMemberId, start, start).Single().Kind);
            // The signed-in member is not registered, so their planning is empty for the same
            // window.
            Assert.Empty(BusinessEvent.GetUserEvents(member.PMemberId, start.AddDays(-1), start.AddDays(1)));
        }

        [Fact]
        public void PromotionRegistrationReachesItsSessions()
        {
            var member = TestData.SignedIn(ProjectKind.Learn);
            var path = SessionsEventTests.Resource(member);
            BusinessSpoc.CreateFromIdea(path.IdeaId);
            var promotion = BusinessEvent.Save(new EditorForSession
            {
                ResourceId = path.IdeaId, Title = new VMTextBox("Promotion"), CanSaveParameters = true, Type = new VMDropDownList("OPEN"),
                Destinations = new VMDestinations { SelectedDestination = "E" }
            }, null, null, ExtPropDefKind.PROMOTION, member);
            var session = BusinessEvent.Get(SessionsEventTests.NewSession(member, SessionsEventTests.Resource(member)).EventId);
            session.ParentId = promotion.EventId;
            Services.ServicesMessage.Save(session);
            var attendee = TestData.Member(BusinessProject.Get(member.ProjectId));

            // The last argument true spreads the registration. The promotion, its session and the
            // path's training record, keyed by the promotion, all become ACCEPTED.
            Assert.True(BusinessEvent.SaveProjectMemberRegistration(attendee.PMemberId, promotion.EventId, null, null, 0, true));
            Assert.Equal("ACCEPTED", BusinessEvent.GetEventRegistrationByEvent(attendee.PMemberId, promotion.EventId).Status);
            Assert.Equal("ACCEPTED", BusinessEvent.GetEventRegistrationByEvent(attendee.PMemberId, session.EventId).Status);
            Assert.Equal("ACCEPTED", BusinessAssignedResource.Get(attendee.PMemberId, path.IdeaId, promotion.EventId).Status);

            // Cancelling with propagation reaches the session as well.
            Assert.True(BusinessEvent.SaveProjectMemberRegistration(attendee.PMemberId, promotion.EventId, null, "CANCELED", 0, true));
            Assert.Equal("CANCELED", BusinessEvent.GetEventRegistrationByEvent(attendee.PMemberId, session.EventId).Status);
            // Without propagation only the promotion changes.
            Assert.True(BusinessEvent.SaveProjectMemberRegistration(attendee.PMemberId, promotion.EventId, null, "ACCEPTED"));
            // The session stays CANCELED, showing that this call did not spread.
            Assert.Equal("CANCELED", BusinessEvent.GetEventRegistrationByEvent(attendee.PMemberId, session.EventId).Status);
        }

        [Fact]
        public void DaysAndSchedulesOfASession()
        {
            var member = TestData.SignedIn();
            // A Monday at 9:00 anchors the weekday arithmetic below.
            var monday = new DateTime(2026, 12, 14, 9, 0, 0);
            var session = SessionsEventTests.NewSession(member, SessionsEventTests.Resource(member), "OPEN", "5", monday);
            session = BusinessEvent.Get(session.EventId);

            // With no schedules property set, the text is empty.
            Assert.Equal("", BusinessEvent.GetTextFromSchedulesPerDays(session));
            BusinessEvent.SetExtProp("SYS_SESSION_SCHEDULES_PERDAY", "9-12,x,14-17", session.EventId);
            // In "9-12,x,14-17" the x entry adds no day and numbering runs on, so 14-17 becomes
            // J2. Each day is written "Jn Xh - Yh /".
            Assert.Equal("J1 9h - 12h /J2 14h - 17h /", BusinessEvent.GetTextFromSchedulesPerDays(session));
            session.EndDate = monday.AddDays(1);
            // With the end moved to the next day, the start is kept and the end becomes 17:00 on
            // that day, the closing hour of the last range.
            var dated = BusinessEvent.UpdateDatesFromSchedulesPerDays(session);
            Assert.Equal(monday, dated.StartDate);
            Assert.Equal(monday.AddDays(1).Date.AddHours(17), dated.EndDate);

            // Working days: Monday to Friday is 5, to the next Monday 6; with weekends, hours count.
            Assert.Equal(5, BusinessEvent.GetNumberDays(monday, monday.AddDays(4), false));
            Assert.Equal(6, BusinessEvent.GetNumberDays(monday, monday.AddDays(7), false));
            Assert.Equal(8, BusinessEvent.GetNumberDays(monday, monday.AddDays(7), true));
            // GetDaysEvent returns the count as text. SYS_NumberDays "3" overrides the computed 5,
            // and SYS_UnlimitedTime "true" makes the result empty.
            Assert.Equal("5", BusinessEvent.GetDaysEvent(monday, monday.AddDays(4), session.EventId, false));
            BusinessEvent.SetExtProp("SYS_NumberDays", "3", session.EventId);
            Assert.Equal("3", BusinessEvent.GetDaysEvent(monday, monday.AddDays(4), session.EventId, false));
            BusinessEvent.SetExtProp("SYS_UnlimitedTime", "true", session.EventId);
            Assert.Equal("", BusinessEvent.GetDaysEvent(monday, monday.AddDays(4), session.EventId, false));
            // Friday + 1 day without weekends ends on Monday.
            Assert.Equal(DayOfWeek.Monday, BusinessEvent.GetEndDate(1, monday.AddDays(4), false).DayOfWeek);
        }

        [Fact]
        public void RegistrationSheetListsTheAcceptedMembers()
        {
            var member = TestData.SignedIn();
            // The session is made with null as its fourth helper argument.
            var session = SessionsEventTests.NewSession(member, SessionsEventTests.Resource(member), "OPEN", null);
            var attendee = TestData.Member(BusinessProject.Get(member.ProjectId), "Grace", "Hopper");
            BusinessEvent.SaveProjectMemberRegistration(attendee.PMemberId, session.EventId);

            // The value returned by GenerateRegistrationSheet is turned into a file path by
            // kernel.PdfFiles.Local.
            var path = kernel.PdfFiles.Local(BusinessEvent.GenerateRegistrationSheet(session.EventId));
            Assert.True(File.Exists(path));
            using (var pdf = UglyToad.PdfPig.PdfDocument.Open(path))
            {
                // The text of every page is joined, and the registered attendee's last name must
                // appear in it.
                Assert.Contains("Hopper", string.Concat(pdf.GetPages().Select(p => p.Text)));
            }
        }
    
        [Fact]
        public void PromotionGetsOneSessionPerPresentialResourceOfThePath()
        {
            var member = TestData.SignedIn();
            var path = SessionsEventTests.Resource(member);
            BusinessSpoc.CreateFromIdea(path.IdeaId);
            var shared = SessionsEventTests.Resource(member);
            var presential = SessionsEventTests.Resource(member);
            // The presential resource is made a child of the shared one, and SYS_REC_PARC_DURATION
            // "2" is set on it.
            presential.ParentIdeaId = shared.IdeaId;
            BusinessResource.Save(presential);
            BusinessExtPropDef.SetExtProp(ExtPropDefKind.IDEA, "SYS_REC_PARC_DURATION", "2", presential.IdeaId);
            var section = Services.ServicesSpocSection.Create(path.IdeaId, "Classroom", member.PMemberId);
            var bean = Services.ServicesSpocBean.Create(section.SectionId, member.PMemberId, "Day in class");
            // The bean is made synchronous and pointed at the shared resource by a direct update.
            Services.Db.Execute("update SpocBean set is_synchronous = true, idea_id = @IdeaId where bean_id = @BeanId", new { shared.IdeaId, bean.BeanId });
            // AddSession creates the promotion over five days on the path and returns its id, used
            // below as the parent.
            var promotion = Services.ServicesSpoc.AddSession(new DateTime(2026, 12, 14), new DateTime(2026, 12, 18), "OPEN", 0, BusinessSpoc.Get(path.IdeaId), false);

            // A fresh editor is built for each save, so the second save posts the same values as
            // the first.
            Func<EditorForSession> editor = () => new EditorForSession
            {
                ResourceId = path.IdeaId, Title = new VMTextBox("x"), CanSaveParameters = true, Type = new VMDropDownList("OPEN"),
                NumberDays = new VMTextBox(), NumberHours = new VMTextBox(), Destinations = new VMDestinations { SelectedDestination = "E" },
                DateFromTo = new VMDateFromTo { StartDate = "14/12/2026 09:00", EndDate = "14/12/2026 17:00" }
            };
            // The web front end runs the request in the member's culture, in which the dates are written and read back.
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(member.Culture);
            try
            {
                BusinessEvent.SaveLinkedSessions(editor(), null, null, ExtPropDefKind.EVENT, promotion);
            }
            finally
            {
                // The culture is restored in finally, so a failing save cannot leave the thread in
                // the member's culture.
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }

            // One child session is created, named and linked after the presential resource. The
            // bean points at the shared resource, whose child that resource is.
            var child = BusinessEvent.Get(BusinessEvent.GetByParentId(promotion).Single().MessageId);
            Assert.Equal(presential.Title, child.Title);
            Assert.Equal(presential.IdeaId, BusinessEvent.GetLinkedResourceId(child.EventId));
            Assert.Equal(new DateTime(2026, 12, 14, 9, 0, 0), child.StartDate);
            // The duration of 2 gives two days, from 09:00 on the first day to 17:00 on the next,
            // and stores SYS_NumberDays "2".
            Assert.Equal(new DateTime(2026, 12, 15, 17, 0, 0), child.EndDate);
            Assert.Equal("2", BusinessEvent.GetExtProp("SYS_NumberDays", child.EventId));

            // Saved again: the existing session is kept.
            BusinessEvent.SaveLinkedSessions(editor(), null, null, ExtPropDefKind.EVENT, promotion);
            // The second save finds the existing child, so there is still one session.
            Assert.Single(BusinessEvent.GetByParentId(promotion));
        }
    
        [Fact]
        public void SessionIsBlendedIntoAPromotionOfALearningPath()
        {
            var member = TestData.SignedIn();
            var hubPath = SessionsEventTests.Resource(member);
            BusinessSpoc.CreateFromIdea(hubPath.IdeaId);
            var presential = SessionsEventTests.Resource(member);
            var bean = Services.ServicesSpocBean.Create(Services.ServicesSpocSection.Create(hubPath.IdeaId, "Class", member.PMemberId).SectionId, member.PMemberId, "Day");
            // The hub path gets a synchronous bean pointing at the presential resource.
            Services.Db.Execute("update SpocBean set is_synchronous = true, idea_id = @IdeaId where bean_id = @BeanId", new { presential.IdeaId, bean.BeanId });
            var learnPath = SessionsEventTests.Resource(member);
            // The learning path becomes a child of the hub path, and BlendIt targets the hub by
            // id.
            learnPath.ParentIdeaId = hubPath.IdeaId;
            BusinessResource.Save(learnPath);

            var instructor = TestData.Member(BusinessProject.Get(member.ProjectId));
            // The session has capacity "7" and one instructor, and gets one registered attendee
            // below.
            var session = SessionsEventTests.NewSession(member, SessionsEventTests.Resource(member), "OPEN", "7", null, new System.Collections.Generic.List<string> { instructor.PMemberId.ToString() });
            var attendee = TestData.Member(BusinessProject.Get(member.ProjectId));
            BusinessEvent.SaveProjectMemberRegistration(attendee.PMemberId, session.EventId);
            var editor = new EditorForSessionBlendIt
            {
                SessionId = session.EventId, LearningPathId = hubPath.IdeaId, LearningPaths = new VMDropDownList(hubPath.IdeaId.ToString()),
                Date = new VMDateFromTo { StartDate = "14/12/2026", EndDate = "18/12/2026" }
            };

            // BlendIt places the session under a promotion linked to the learning path. The
            // promotion takes capacity 7, the posted start and end dates, the attendee's ACCEPTED
            // registration and the instructor. SYS_IsBlendIt is set to "true" on the learning
            // path.
            Assert.True(BusinessEvent.BlendIt(editor, member));
            var promotion = BusinessEvent.Get(BusinessEvent.Get(session.EventId).ParentId.Value);
            Assert.Equal(learnPath.IdeaId, BusinessEvent.GetLinkedResourceId(promotion.EventId));
            Assert.Equal(7, promotion.Capacity);
            Assert.Equal(new DateTime(2026, 12, 14), promotion.StartDate);
            Assert.Equal(new DateTime(2026, 12, 18), promotion.EndDate);
            Assert.Equal("ACCEPTED", BusinessEvent.GetEventRegistrationByEvent(attendee.PMemberId, promotion.EventId).Status);
            Assert.Equal(new[] { instructor.PMemberId }, BusinessSpocSession.GetInstructor(0, promotion.EventId).Select(x => x.PMemberId));
            Assert.Equal("true", BusinessResource.GetExtProp("SYS_IsBlendIt", learnPath.IdeaId));
            // A session already in a promotion is not blended again.
            Assert.False(BusinessEvent.BlendIt(editor, member));
        }
    }
}
