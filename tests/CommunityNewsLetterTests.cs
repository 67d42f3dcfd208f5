/*
 * Drives the newsletter, contact-form and notification services end to end against a signed-in
 * project, checking results through the services' own getters and, where needed, through delivered
 * mail, the mail log or direct SQL. Newsletters are saved from a filled editor, then updated,
 * enabled, test-mailed, prepared and deleted in one ordered test, because each step reads the ids
 * the earlier ones produced. Contact forms are checked for storage, acknowledgement mail and
 * per-form extended properties, and notifications for how new articles, their comments and project
 * notices appear per member.
 */
using System.Collections.Generic;
using System.Linq;
using Entities;
using Models.Areas.BackOffice.EditorFor;
using Models.Areas.Presentation.EditorFor;
using Models.Areas.Shared;
using Services;
using Xunit;

namespace Business.Tests
{
    /// <summary>Newsletters and their compositions, contact forms and the notification menu.</summary>
    public class CommunityNewsLetterTests
    {
        /// <summary>
        /// Builds a newsletter editor with one component; the label is padded with spaces to show
        /// it is trimmed on save, and the subject and body carry placeholders that the test mail
        /// later fills or clears. The external id, component type and quantity vary per call, so
        /// the same builder serves both the first save and the updates.
        /// </summary>
        private static EditorForNewsLetter Editor(string extId, string type, string quantity) => new EditorForNewsLetter
        {
            Label = new VMTextBox(" Monthly "), Description = new VMTextArea("All the news"), ExternalId = new VMTextBox(extId),
            Subject = new VMTextBox("News for %fname% %component2%"), Body = new VMCkeditor("<p>%actionsubject% / %actiontitle% %component1%</p>"),
            tDayDateRB = new VMTextBox("2030-01-15"), Periodicity = new VMDropDownList("Mensuel"),
            TypeComponent1 = new VMDropDownList(type), Quantity1 = new VMTextBox(quantity)
        };

        [Fact]
        public void NewsLetterSaveEnableComposeTestMailDelete()
        {
            // The admin's project owns everything below; the reader is a second member whose
            // address receives the test mail and the prepared log entry.
            var admin = CommunityEmailTests.SignedIn();
            var reader = BusinessProjectMember.Get(TestData.Member(BusinessProject.Get(admin.ProjectId), "Grace", "Hopper").PMemberId);
            var group = BusinessList.GetOrCreateList(admin.ProjectId, TestData.Unique("readers"), false);
            var extId = TestData.Unique("nl");

            var editor = Editor(extId, "mostrecent", "3");
            // The destination is the list id as a string, which is how the action's DestinationId
            // is compared further down.
            editor.ActionDest = new VMListBox(new List<string> { group.ListId.ToString() });
            // Extra recipients are separated by semicolons; the assertion on GetDestinationExtra
            // shows that only the reader's address is kept and the second one is dropped.
            editor.ActionDestExtra = new VMTextBox(reader.Email + ";nobody@example.org");
            // A null second argument with no NewsLetter set on the editor creates a new record,
            // its action and its single composition.
            var nl = BusinessNewsLetters.Save(editor, null);
            Assert.True(nl.NewsLetterId > 0);
            Assert.Equal("mostrecent", BusinessNewsLetterCompo.GetByNLId(nl.NewsLetterId).Single().Type);
            // The lookup is given the external id with surrounding spaces and still finds the
            // record, so the id is trimmed before matching.
            Assert.Equal(nl.NewsLetterId, BusinessNewsLetters.GetByExtId(" " + extId + " ").NewsLetterId);
            // Exist reports a clash only for a record other than the one whose id is passed: with
            // 0 the saved newsletter counts against the id, while with its own id it does not.
            Assert.True(BusinessNewsLetters.Exist(0, extId));
            Assert.False(BusinessNewsLetters.Exist(nl.NewsLetterId, extId));
            Assert.Contains(BusinessNewsLetters.GetNewsLetterTree(admin.ProjectId), n => n.NewsLetterId == nl.NewsLetterId);

            // Each newsletter is scheduled through an action that carries its trimmed label, its
            // reference date parsed from tDayDateRB and its destinations.
            var action = BusinessAction.Get(nl.ActionId);
            Assert.Equal("Monthly", action.Label);
            Assert.Equal(new System.DateTime(2030, 1, 15), action.CondRef);
            Assert.Equal(group.ListId.ToString(), action.DestinationId);
            Assert.Equal(new[] { group.ListId }, BusinessAction.GetDestination(action.ActionId));
            Assert.Equal(new[] { reader.Email }, BusinessAction.GetDestinationExtra(action.ActionId));

            // Later saves update the compositions.
            var edit = Editor(extId, "mostviewed", "2");
            // Setting both NewsLetter and Id turns the save into an update of the same record
            // instead of a second insert.
            edit.NewsLetter = new EntityNewsLetter { NewsLetterId = nl.NewsLetterId };
            edit.Id = new VMTextBox(nl.NewsLetterId.ToString());
            BusinessNewsLetters.Save(edit, null);
            var compos = BusinessNewsLetterCompo.GetByNLId(nl.NewsLetterId);
            Assert.Equal("mostviewed", compos[0].Type);
            Assert.Equal(2, compos[0].Quantity);
            // The update editor sets no extra recipients, so the saved extra destinations are
            // replaced by an empty set rather than kept.
            Assert.Empty(BusinessAction.GetDestinationExtra(action.ActionId));
            edit.NewsLetter = new EntityNewsLetter { NewsLetterId = nl.NewsLetterId };
            edit.TypeComponent1 = new VMDropDownList("bestrated");
            edit.Quantity1 = new VMTextBox("5");
            // Saving the compositions alone returns them; with no tag posted the TagId comes back
            // as -1, and the count check after it shows the existing rows were rewritten, not
            // appended.
            var updated = BusinessNewsLetterCompo.Save(edit, null);
            Assert.Equal(new[] { "bestrated", "5", "-1" }, new[] { updated[0].Type, updated[0].Quantity.ToString(), updated[0].TagId.ToString() });
            Assert.Equal(compos.Count, BusinessNewsLetterCompo.GetByNLId(nl.NewsLetterId).Count);
            // A null editor yields null rather than an exception.
            Assert.Null(BusinessNewsLetterCompo.Save(null, null));

            // Enable takes the loaded entity and returns true when the flag is written;
            // GetEnabledActions, a property, lists the actions of active newsletters only, so the
            // action appears after enabling and is gone after disabling.
            Assert.True(BusinessNewsLetters.Enable(BusinessNewsLetters.Get(nl.NewsLetterId), true));
            Assert.True(BusinessNewsLetters.Get(nl.NewsLetterId).IsActive);
            Assert.Contains(BusinessNewsLetters.GetEnabledActions, a => a.ActionId == nl.ActionId);
            Assert.True(BusinessNewsLetters.Enable(BusinessNewsLetters.Get(nl.NewsLetterId), false));
            Assert.DoesNotContain(BusinessNewsLetters.GetEnabledActions, a => a.ActionId == nl.ActionId);

            // The test mail fills the member's variables and clears the components left empty; the body takes the
            // subject as it was before its variables were filled.
            BusinessNewsLetters.SendTestMail(nl.NewsLetterId, reader.PMemberId);
            // The mail is looked up by the reader's address and by the subject with %fname%
            // already replaced.
            var eml = CommunityEmailTests.Mail(reader.Email, 10000, "News for Grace");
            Assert.Contains("News for Grace", eml);
            // Traced: %actionsubject% becomes the raw subject, %actiontitle% becomes the label
            // Monthly, and %component1% becomes empty, which leaves two spaces before the slash
            // and one before the closing tag.
            Assert.Contains("<p>News for %fname%  / Monthly </p>", eml);
            Assert.DoesNotContain("%component", eml);

            // Preparing stores the rendered mail in the log instead of sending it.
            BusinessNewsLetters.PrepareEmail(nl.ActionId, reader.PMemberId);
            // The log entry is read back by action id and holds the recipient address and the
            // filled subject.
            var log = BusinessAnimationPlanLogMail.Get(nl.ActionId);
            Assert.Equal(reader.Email, log.UserMail);
            Assert.StartsWith("News for Grace", log.Subject);

            // Delete returns the number of removed records, 1 here, after which Get returns null.
            Assert.Equal(1, BusinessNewsLetters.Delete(nl.NewsLetterId));
            Assert.Null(BusinessNewsLetters.Get(nl.NewsLetterId));
        }

        [Fact]
        public void ContactFormIsStoredAndAcknowledged()
        {
            var admin = CommunityEmailTests.SignedIn();
            // Form type 2 picks the template whose code ends in _2, so that template is created
            // for the project before saving.
            CommunityEmailTests.Template(admin.ProjectId, "CONTACT_FORM_2");
            var email = CommunityEmailTests.Addr("contact");
            var form = new EditorForContactForm
            {
                ProjectId = admin.ProjectId, Type = 2, FirstName = new VMTextBox("Marie"), LastName = new VMTextBox("Curie"), Email = new VMTextBox(email),
                Company = new VMTextBox("Lab"), Message = new VMTextArea("Call me"), UrgentNeed = new VMCheckbox(true)
            };
            // The one-argument Save stores the form and sends the acknowledgement to the posted
            // address.
            int id = BusinessContactForm.Save(form);
            Assert.True(id > 0);
            var stored = BusinessContactForm.GetAllContacts().Single(c => c.Id == id);
            // CommercialInfos was never set on the editor, so it is stored as false; UrgentNeed
            // comes from the checked box.
            Assert.Equal(new object[] { "Marie", "Curie", "Lab", "Call me", true, false, 2 },
                new object[] { stored.FirstName, stored.LastName, stored.Company, stored.Message, stored.UrgentNeed, stored.CommercialInfos, stored.Type });
            Assert.Contains("B-CONTACT_FORM_2 [Marie]", CommunityEmailTests.Mail(email));

            // Without mail nothing is sent; extended properties are kept per form.
            var quiet = CommunityEmailTests.Addr("quiet");
            form.Email = new VMTextBox(quiet);
            // Passing false as the second argument stores the form without sending mail; the
            // returned id is the key for its extended properties.
            int second = BusinessContactForm.Save(form, false);
            BusinessContactForm.SetExtProp("origin", "landing", second);
            // Read straight from the ContactFormExtProp table to prove the key and value are
            // stored against this form's id.
            Assert.Equal("landing", Db.Scalar<string>("select ep_value from ContactFormExtProp where contact_form_id = @second and ep_key = 'origin'", new { second }));
            Assert.Null(CommunityEmailTests.Mail(quiet, 1000));
        }

        [Fact]
        public void NotificationsListNewActivityOncePerTitle()
        {
            var admin = TestData.SignedIn();
            var reader = TestData.Member(BusinessProject.Get(admin.ProjectId));
            var article = ServicesArticle.Create(admin.ProjectId, admin.PMemberId, "Fresh news", "", true, null, 0);
            ServicesMessage.AddComment(article.ArticleId, admin.PMemberId, "first", 0);
            ServicesMessage.AddComment(article.ArticleId, admin.PMemberId, "second", 0);
            // Notify adds a project notice for the reader; its item opens the community page in a
            // slider with the id passed here, 77.
            ServicesProject.Notify(reader.PMemberId, 77, "community");

            var notifications = BusinessNotification.GetNotifications(reader.PMemberId);
            // The article item is matched on its details link and on a title ending in the
            // article's name.
            var article1 = notifications.items.Single(i => i.Href == "/article/details.aspx?a=" + article.ArticleId && i.Title.EndsWith(": Fresh news"));
            Assert.True(article1.IsNew);
            // Comments on it come as one more item (the web application's resources hold the texts, with the count in %1).
            Assert.Single(notifications.items, i => i.Title == "tNotification_NewComments Fresh news");
            Assert.Contains(notifications.items, i => i.OnClick == "SliderWindow.Open('/Community/Home/Index/77')");
            // The count of new notifications equals the number of items flagged new, so each new
            // item is counted once.
            Assert.Equal(notifications.items.Count(i => i.IsNew), notifications.NumberNewNotifications);

            // The author does not see his own comments.
            Assert.DoesNotContain(BusinessNotification.GetNotifications(admin.PMemberId).items, i => i.Title == "tNotification_NewComments Fresh news");
        }
    }
}
