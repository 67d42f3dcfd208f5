/*
 * Manages newsletters, each tied to an email action that holds its label, subject, body and
 * recipients. Save creates or reloads the newsletter and updates it, then updates the linked
 * action, its components, translations, regular destinations and extra destinations found by email
 * address, with trace log entries along the way. SendTestMail builds a message for one project
 * member by translating the action, replacing member variables and expanding %componentN%
 * placeholders with resource listings, then queues it. PrepareEmail does only the translation and
 * variable steps and stores the result as a log mail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Entities;
using Services;
using Models.Areas.BackOffice.EditorFor;
using kernel;
using System.Web;
using kernel.Enums;
using System.Net.Http;
using Newtonsoft.Json;

namespace Business
{
    public static class BusinessNewsLetters
    {
        /// <summary>
        /// The action is fetched before the newsletter is deleted so its label is still available
        /// for the trace entry, which is written only when the service reports exactly 1.
        /// </summary>
        public static int Delete(int id)
        {
            var action = BusinessAction.Get(BusinessNewsLetters.Get(id).ActionId);
            int result = ServicesNewsLetter.Delete(id);
            if (result == 1)
            {
                new TraceLogManager(TypeLogTrace.deleted.ToString(), TypeLogObject.newsletter.ToString(),
                    id, new { Name = action.Label });
            }
            return result;
        }

        public static EntityNewsLetter Get(int newsLetterId)
        {
            return ServicesNewsLetter.Get(newsLetterId);
        }

        public static EntityNewsLetter GetByExtId(string externalId)
        {
            return ServicesNewsLetter.GetByExtId(externalId?.Trim());
        }

        public static bool Exist(int newsLetterId, string externalId)
        {
            EntityNewsLetter newsLetterExist = BusinessNewsLetters.GetByExtId(externalId);
            if (newsLetterExist != null && newsLetterExist.NewsLetterId != newsLetterId)
            {
                return true;
            }
            return false;
        }

        public static IEnumerable<EntityNewsLetter> GetNewsLetterTree(int projectId)
        {
            return ServicesNewsLetter.GetNewsLetterTree(projectId);
        }

        /// <summary>
        /// A projectId of 0 and a missing projectMemberId fall back to the current project and
        /// current project member before any other work.
        /// </summary>
        public static EntityNewsLetter Save(EditorForNewsLetter editor, HttpRequestBase request, int projectId = 0, int? projectMemberId = null)
        {
            {
                if (projectId == 0)
                {
                    projectId = BusinessCommon.CurrentProjectId;
                }

                if (!projectMemberId.HasValue)
                {
                    projectMemberId = BusinessCommon.CurrentPMember.PMemberId;
                }
            }
            if (editor != null)
            {
                int planificationId = ServicesNewsLetter.GetNewsLetterPlannification(projectId, (int)projectMemberId, projectId);
                bool isCreate = true;

                if (editor.NewsLetter == null || editor.NewsLetter.NewsLetterId == 0)
                {
                    // A new newsletter starts with fixed default arguments and is then completed
                    // by the same update path used for edits, so the fields set below apply in
                    // both cases.
                    editor.NewsLetter = ServicesNewsLetter.Create(planificationId, 0, string.Empty, editor.Label?.Value?.Trim(), editor.Description?.Value?.Trim() ?? string.Empty, "subject", 
                        string.Empty, (int)projectMemberId, projectId, 0, "Mensuel", DateTime.Now, true, true, DateTime.MaxValue);

                    new TraceLogManager(TypeLogTrace.created.ToString(), TypeLogObject.newsletter.ToString(),
                        editor.NewsLetter.NewsLetterId, new { Name = editor.Label?.Value?.Trim() });
                }
                else
                {
                    isCreate = false;
                    editor.NewsLetter = BusinessNewsLetters.Get(editor.NewsLetter.NewsLetterId);
                }

                // A blank external id leaves any existing one in place instead of clearing it.
                if (!string.IsNullOrWhiteSpace(editor.ExternalId?.Value?.Trim()))
                {
                    editor.NewsLetter.ExtId = editor.ExternalId?.Value?.Trim();
                }
                editor.NewsLetter.Periodicity = editor.Periodicity?.Value;

                DateTime date;
                // If tDayDateRB does not parse, TryParse leaves date at DateTime.MinValue, and
                // that value is stored both as PeriodDate and as the action's CondRef.
                DateTime.TryParse(editor.tDayDateRB.Value, out date);
                editor.NewsLetter.PeriodDate = date;
                ServicesNewsLetter.Update(editor.NewsLetter);


                // The newsletter's visible texts live on its action, so label, description,
                // subject and body are written there, not on the newsletter.
                EntityEmpAction action = BusinessAction.Get(editor.NewsLetter.ActionId);
                action.Label = editor.Label?.Value?.Trim();
                action.Description = editor.Description?.Value?.Trim() ?? string.Empty;
                action.Subject = editor.Subject?.Value?.Trim();
                action.Body = editor.Body?.Value?.Trim() ?? string.Empty;
                action.CondRef = date;

                BusinessAction.Update(action);
                // An enabled or disabled entry is logged on every save according to the stored
                // IsActive flag, in addition to the created or updated entry.
                if (editor.NewsLetter.IsActive == true)
                    new TraceLogManager(TypeLogTrace.enabled.ToString(), TypeLogObject.newsletter.ToString(),
                    editor.NewsLetter.NewsLetterId, new { Name = action.Label });
                else
                    new TraceLogManager(TypeLogTrace.disabled.ToString(), TypeLogObject.newsletter.ToString(),
                    editor.NewsLetter.NewsLetterId, new { Name = action.Label });

                // Components are saved from the same editor and request once the newsletter and
                // its action are stored.
                BusinessNewsLetterCompo.Save(editor, request, 0, null);

                if(!isCreate)
                new TraceLogManager(TypeLogTrace.updated.ToString(), TypeLogObject.newsletter.ToString(),
                    editor.NewsLetter.NewsLetterId, new { Name = action.Label });


                // Subject and body translations from the request are attached to the action, not
                // to the newsletter.
                BusinessTranslations.Save(request,
                    (lng, value) => BusinessAction.AddSubjectTranslation(lng, value, action.ActionId),
                    (lng, value) => BusinessAction.AddBodyTranslation(lng, value, action.ActionId));

                // DestinationId keeps the selection as a comma-joined string, so values 3 and 7
                // give "3,7" and no selection stores an empty string. The action is updated a
                // second time to persist it.
                string actionDestination = string.Empty;

                if (editor.ActionDest != null && editor.ActionDest.Values != null && editor.ActionDest.Values.Any())
                    actionDestination = string.Join(",", editor.ActionDest.Values.ToList());

                action.DestinationId = actionDestination;
                BusinessAction.Update(action);

                // Every existing destination link is removed and then rebuilt from the posted
                // values, so the stored set matches the selection. A value that fails to parse is
                // added as 0.
                BusinessAction.GetDestination(action.ActionId).ForEach(x =>
                {
                    BusinessAction.RemoveDestination(x, action.ActionId);
                });

                if (editor.ActionDest?.Values != null)
                {
                    foreach (var item in editor.ActionDest?.Values)
                    {
                        int.TryParse(item, out int itemValue);
                        BusinessAction.AddDestination(itemValue, action.ActionId);
                    }
                }

                // RemoveDestinationExtra is called once per existing extra destination, with only
                // the action id.
                BusinessAction.GetDestinationExtra(action.ActionId).ForEach(x =>
                {
                    BusinessAction.RemoveDestinationExtra(action.ActionId);
                });
                if (!string.IsNullOrWhiteSpace(editor.ActionDestExtra?.Value))
                {
                    // Extra recipients arrive as a semicolon-separated list of email addresses.
                    // Each address that matches a member is added through its project member id in
                    // Common.CurrentProjectId, and unknown addresses are skipped. Parts are not
                    // trimmed, so text after a semicolon keeps any leading space in the lookup.
                    var emails = editor.ActionDestExtra.Value.Split(';');
                    foreach (var item in emails)
                    {
                        EntityMember member = ServicesMember.GetByEmail(item);
                        if (member != null)
                        {
                            BusinessAction.AddDestinationExtra(ServicesMember.GetProjectMemberId(Common.CurrentProjectId, member.MemberId), action.ActionId);
                        }
                    }
                }

            }
            return editor.NewsLetter;
        }

        /// <summary>
        /// Sends one member a test copy of the newsletter in the member's culture, or in
        /// CfgVar.DEFAULT_CULTURE when the member has none.
        /// </summary>
        public static void SendTestMail(int newsLetterId, int projectMemberId)
        {
            EntityPMember pmember = BusinessProjectMember.Get(projectMemberId);
            EntityEmpAction action = BusinessAction.Get(BusinessNewsLetters.Get(newsLetterId).ActionId);

            int projectId = pmember.ProjectId;

            string translatedSubject = BusinessAction.GetTranslatedSubject(!string.IsNullOrWhiteSpace(pmember.Culture) ? pmember.Culture : CfgVar.DEFAULT_CULTURE, action.ActionId);
            // A blank translation falls back to the action's own subject or body.
            action.Subject = !string.IsNullOrWhiteSpace(translatedSubject) ? translatedSubject : action.Subject;

            string translatedBody = BusinessAction.GetTranslatedBody(!string.IsNullOrWhiteSpace(pmember.Culture) ? pmember.Culture : CfgVar.DEFAULT_CULTURE, action.ActionId);
            action.Body = !string.IsNullOrWhiteSpace(translatedBody) ? translatedBody : action.Body;


            // The body's %actionsubject% is filled before the subject goes through
            // ReplaceVariables, so it receives the translated subject with its member variables
            // not yet replaced.
            action.Body = BusinessEmail.ReplaceVariables(action.Body, pmember, null).Replace("%actiontitle%", action.Label).Replace("%actionsubject%", action.Subject);
            action.Subject = BusinessEmail.ReplaceVariables(action.Subject, pmember, null).Replace("%actiontitle%", action.Label).Replace("%actionsubject%", action.Subject);
            
            // i numbers the components in the order GetByNLId returns them, so the first fills
            // %component1%, the second %component2%, and so on.
            int i = 1;
            foreach (var compo in BusinessNewsLetterCompo.GetByNLId(newsLetterId))
            {
                List<int> P = new List<int>();
                // A TagId of -1 means no tag filter and leaves P empty. Otherwise it is read as
                // comma-separated ints, so "4,9" gives 4 and 9.
                if (compo.TagId.ToString() != "-1")
                {
                    P = compo.TagId.ToString().Split(',').Select(int.Parse).ToList();
                }


                var resources = BusinessResource.GetAllForProjectMemberAndSort(compo.Type, P, string.Empty,string.Empty, compo.Quantity, projectId, 0, null, ProjectKind.NewsLetter);
                action.Body = GenerateComponent(action.Body, resources, i);
                action.Subject = GenerateComponent(action.Subject, resources, i);
                i++;
            }

            // Any %component1% to %component3% still left, because a component found no resources
            // or did not exist, is removed before sending. Higher numbers are not cleared here.
            for (int j = 1; j < 4; j++)
            {
                action.Body = action.Body.Replace(string.Format("%component{0}%", j), string.Empty);
                action.Subject = action.Subject.Replace(string.Format("%component{0}%", j), string.Empty);
            }
            
            BusinessEmail.SendBodyEmailAsync(new EntityEmailAsynchrone() { To = pmember.Member.EmailCalcultated, Subject = action.Subject, Body = action.Body, Parameters = string.Empty, Culture = !string.IsNullOrWhiteSpace(pmember.Culture) ? pmember.Culture: CfgVar.DEFAULT_CULTURE });
        }

        /// <summary>
        /// Performs the same translation and variable replacement as SendTestMail, with an extra
        /// argument 1 to ReplaceVariables. It expands no components and stores the result through
        /// BusinessAnimationPlanLogMail.Create instead of sending it.
        /// </summary>
        public static void PrepareEmail(int actionId, int projectMemberId)
        {
            EntityPMember pmember = BusinessProjectMember.Get(projectMemberId);
            EntityEmpAction action = BusinessAction.Get(actionId);

            string translatedSubject = BusinessAction.GetTranslatedSubject(!string.IsNullOrWhiteSpace(pmember.Culture) ? pmember.Culture : CfgVar.DEFAULT_CULTURE, action.ActionId);
            action.Subject = !string.IsNullOrWhiteSpace(translatedSubject) ? translatedSubject : action.Subject;

            string translatedBody = BusinessAction.GetTranslatedBody(!string.IsNullOrWhiteSpace(pmember.Culture) ? pmember.Culture : CfgVar.DEFAULT_CULTURE, action.ActionId);
            action.Body = !string.IsNullOrWhiteSpace(translatedBody) ? translatedBody : action.Body;


            action.Body = BusinessEmail.ReplaceVariables(action.Body, pmember, null, 1).Replace("%actiontitle%", action.Label).Replace("%actionsubject%", action.Subject);
            action.Subject = BusinessEmail.ReplaceVariables(action.Subject, pmember, null, 1).Replace("%actiontitle%", action.Label).Replace("%actionsubject%", action.Subject);

            BusinessAnimationPlanLogMail.Create(actionId, 0, action.Subject, action.Body, pmember.Member.EmailCalcultated, action.ProjectId);
        }

        /// <summary>
        /// Builds one HTML table per non-null resource, with a linked thumbnail and title under its
        /// project's Url, and replaces %component{i}% with the joined tables. With no resources the
        /// text is returned unchanged. Link and thumbnail are attribute-encoded and the title is
        /// HTML-encoded.
        /// </summary>
        private static string GenerateComponent(string text, List<EntityIdea> resources, int i)
        {
            string htmlListing = string.Empty;
            if (resources.Any())
            {
                foreach (var r in resources)
                {
                    if (r != null)
                    {
                        EntityProject p = BusinessProject.Get(r.ProjectId);
                        string iLink = HttpUtility.HtmlAttributeEncode(string.Format("{0}/idea/details.aspx?i={1}", p.Url, r.IdeaId));
                        string thumbnail = HttpUtility.HtmlAttributeEncode(p.Url + r.ThumbnailUrl);
                        htmlListing = htmlListing
                                    + "<TABLE WIDTH=\"550px\"><TBODY><TR>"
                                    + "<TD WIDTH=\"20%\">"
                                    + "<CENTER>"
                                    + "<A HREF=\"" + iLink + "\">"
                                    + "<IMG WIDTH=\"120\" SRC=\"" + thumbnail + "\" />"
                                    + "</A>"
                                    + "</CENTER>"
                                    + "</TD>"
                                    + "<TD WIDTH=\"80%\">"
                                    + "<A CLASS=\"cTitle\" HREF=\"" + iLink + "\">" + HttpUtility.HtmlEncode(r.Title) + "</A></TD></TR></TBODY>"
                                    + "</TABLE><br />";
                    }
                }
                text = text.Replace(string.Format("%component{0}%", i), htmlListing);
            }
            return text;
        }

        public static bool Enable(EntityNewsLetter newsletter, bool value)
        {
            newsletter.IsActive = value;
            // Any non-negative update result counts as success. The trace entry is keyed by the
            // action id rather than the newsletter id.
            if (ServicesNewsLetter.Update(newsletter) >= 0)
            {
                new TraceLogManager(value ? TypeLogTrace.enabled.ToString() : TypeLogTrace.disabled.ToString(), TypeLogObject.newsletter.ToString(),
                    newsletter.ActionId, new { ExtId = newsletter.ExtId });

                return true;
            }

            return false;
        }

        public static IEnumerable<EntityEmpAction> GetEnabledActions
        {
            get
            {
                return ServicesNewsLetter.GetEnabledActions();
            }
        }
    }
}
