/*
 * Builds and sends the platform's notification emails, and manages the stored email templates.
 * Most senders check a feature flag, join their values in a fixed order into a semicolon-separated
 * parameter string, and look up a stored template by project, external id and culture through Get.
 * They send that template with SendBodyEmailAsync, or fall back to SendEmail, which loads an XML
 * template from the email folder and then also goes through SendBodyEmailAsync. The low-level
 * senders wrap the body in a per-project layout, prefix the subject, split the recipients and hand
 * each message to EmailServices. The remaining methods create, save, translate and delete stored
 * templates and fill per-member placeholders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web;
using System.Threading.Tasks;

using Entities;
using kernel;
using kernel.Enums;
using Models.Areas.BackOffice.EditorFor;
using Business;
using Business.Structure.AnimationPlan;

using System.Configuration;
using Elmah;
using Services;

namespace Business
{
	/// <summary>
	/// Holds no state of its own. Methods read the current project, culture and member through
	/// BusinessCommon and Common, and several read HttpContext.Current, so their behaviour outside
	/// a web request depends on which of them pass explicit values.
	/// </summary>
	public static class BusinessEmail
	{
		#region Safe Emails

		//Just follow the Safe zone format to add new main methods
		//This prevents lateral effects for fixes and new features
		#region Safe zone

        public static void SendToResourceReferent(EntityIdea idea, EntityPMember author, EntityPMember coAuthor, string lng = "")
        {
            // Returns without sending when the co-author is the author (compared by PMemberId) or
            // the referent flag is off, so nobody is notified about adding themselves.
            if (
                coAuthor.PMemberId == author.PMemberId
                || !FeaturesManager.Emails.Resource.IsSendEmailReferentEnabled
            )
                return;


            // Positional parameters: resource title; co-author reversed name; author reversed
            // name; details link. The link is the last value and has no trailing semicolon.
            string sParameters = "";
            sParameters += idea.Title + ";";
            sParameters += coAuthor.RevertedFullName + ";";
            sParameters += author.RevertedFullName + ";";
            sParameters += String.Format("{0}/idea/details.aspx?i={1}", Common.CurrentProject.Url, idea.IdeaId);

            // The stored template is looked up with lng as given, even when it is empty, while the
            // XML fallback below substitutes the co-author's own culture for an empty lng.
            EntityEmail email = BusinessEmail.Get(BusinessCommon.CurrentProjectId, "RESOURCE_REFERENT_ADDED", lng);

            if (email != null)
                BusinessEmail.SendBodyEmailAsync(new EntityEmailAsynchrone
                {
                    To = coAuthor.Email,
                    Subject = email.Subject,
                    Body = email.Body,
                    Parameters = sParameters,
                    Culture = lng
                });
            else
                BusinessEmail.SendEmail(coAuthor.Email, CfgVar.EMAIL_REFERENT_BOOK, sParameters, (!String.IsNullOrEmpty(lng) ? lng : coAuthor.Culture));
        }

		/// <summary>
		/// Envoi un mail pour réactiver un compte avec un code digit
		/// </summary>
		/// <param name="projectMember"></param>
		public static void SendActivationByDigit(EntityPMember projectMember, string digit, string token)
		{

			if (!FeaturesManager.Emails.Resource.IsSendEmailValidationByDigit)
				return;

			// The link carries only the token; the digit code goes in as its own parameter value.
			string link = BusinessCommon.CurrentProject.Url + "/presentation/login/activatedigit?token=" + token;

			// Parameters: reversed full name; digit; link; member email with the fixed domain
			// suffix removed. Every value, the last included, ends with a semicolon.
			string parameters = "";
			parameters += projectMember.RevertedFullName + ";";
			parameters += digit + ";";
			parameters += link + ";";
			parameters += projectMember.Member.Email.Replace("@nomail.com", "") + ";";

			// There is no XML fallback here: if the current project has no
			// ACTIVATE_ACCOUNT_BY_DIGIT template for the current culture, nothing is sent.
			EntityEmail email = BusinessEmail.Get(BusinessCommon.CurrentProjectId, "ACTIVATE_ACCOUNT_BY_DIGIT", BusinessCommon.CurrentCulture);

			if (email != null)
				BusinessEmail.SendBodyEmailAsync(new EntityEmailAsynchrone
				{
					To = projectMember.Email,
					Subject = email.Subject,
					Body = email.Body,
					Parameters = parameters,
					Culture = BusinessCommon.CurrentCulture
				});
		}

		/// <summary>
		/// Envoi un mail lorsque un utilisateur accepté une Présence
		/// </summary>
        /// <param name="pmEmail"></param>
        /// <param name="emailTemplate"></param>
        /// <param name="parameters"></param>
        /// <param name="lng"></param>
        public static void SendEmailValidationIdeaAsgn(string pmEmail, string emailTemplate, string parameters, string lng)
        {
            // Gated on the same accepted-registration flag that SendEmailEvent checks for its
            // ACCEPTED case.
            if (!FeaturesManager.Emails.Presential.IsSendEmailAcceptedRegistrationEnabled)
                return;

            string extId = string.Empty;
            EntityEmail email = new EntityEmail();

            // Only the validation template path maps to a stored external id. The left side is
            // lowercased but the configured folder prefix on the right is not, so the match also
            // depends on the casing of that setting. When the lookup below returns null,
            // emailTemplate itself is sent as the XML file.
            if (emailTemplate.ToLower() == ConfigurationManager.AppSettings["EmailFolder"] + CfgVar.EVENT_EMAIL_NOTIFICATION_MEMBER_BODYFILE_VALIDATE.ToLower())
            {
                extId = "SESSION_VALIDATE_FOR_MEMBER";
            }

            email = BusinessEmail.Get(BusinessCommon.CurrentProjectId, extId, lng);

            if (email != null)
                BusinessEmail.SendBodyEmailAsync(new EntityEmailAsynchrone
                {
                    To = pmEmail,
                    Subject = email.Subject,
                    Body = email.Body,
                    Parameters = parameters,
                    Culture = lng
                });
            else
                BusinessEmail.SendEmail(pmEmail, emailTemplate, parameters, lng);

        }

		/// <summary>
		/// Envoi un mail pour l'activation du compte
		/// </summary>
		/// <param name="projectMemberId"></param>
		/// <param name="lng"></param>
		public static void SendActivationForProjectMember(int projectMemberId, string lng, EntityProject project = null, EntityConsumer consumer = null)
		{
			// Passing project and consumer explicitly avoids the current-context defaults, so the
			// method can serve a project other than the current one.
			if (project == null)
				project = BusinessCommon.CurrentProject;

			if (consumer == null)
				consumer = Common.Consumer;

			// The flag is checked for the target project id, not through the current-project
			// FeaturesManager shortcut, so the setting of the project being mailed decides.
			if (FeaturesManager.IsEnabled("EmailSendEmailActivationMemberEnabled", project.ProjectId) == false)
				return;

			// An unknown member id returns before anything is sent or counted.
			var projectMember = BusinessProjectMember.Get(projectMemberId);
			if (projectMember == null)
				return;

			// The string starts as DOMAIN + "activation/" followed by ";" and the email, with the
			// fixed domain suffix removed from the email. The next step may replace the DOMAIN
			// prefix.
			string urlParameters = kernel.CfgVar.DOMAIN + "activation/;" + projectMember.Member.Email.Replace("@nomail.com", "");

			// The consumer's domain name is used only when the project has no domain of its own.
			// Otherwise a non-empty project domain D replaces the prefix, giving D +
			// "/activation/". If neither applies, the configured DOMAIN stays.
			if (consumer != null && !string.IsNullOrEmpty(consumer.DomainName) && string.IsNullOrWhiteSpace(project.Domain))
				urlParameters = urlParameters.Replace(kernel.CfgVar.DOMAIN, consumer.DomainName);
			else if (!string.IsNullOrEmpty(project.Domain))
				urlParameters = urlParameters.Replace(kernel.CfgVar.DOMAIN, project.Domain + "/");

			// Final order: activation URL; email; reversed full name; translated gender value.
			urlParameters += ";" + projectMember.RevertedFullName;
            urlParameters += ";" + projectMember.TranslatedExtPropValue("SYS_Gender");

			// email user activation 
			EntityEmail emailActivationMember = BusinessEmail.Get(project.ProjectId, "MEMBER_ACTIVATION", lng);

			if (emailActivationMember != null)
			{
				//send activation
				BusinessEmail.SendBodyEmailAsync(new EntityEmailAsynchrone
				{
					To = projectMember.Member.EmailCalcultated,
					ProjectId = project.ProjectId,
					Subject = emailActivationMember.Subject,
					Body = emailActivationMember.Body,
					Parameters = urlParameters,
					Culture = lng
				});
			}
			else
				BusinessEmail.SendEmail(projectMember.Member.EmailCalcultated, kernel.CfgVar.ACTIVATION_EMAIL, urlParameters, lng, project.ProjectId);

			// The counter rises on every call that got past the checks, on both the template path
			// and the XML path; the send results are ignored. A missing or non-numeric stored
			// value parses to 0, so the first call stores "1", and "4" becomes "5". An exception
			// thrown by SendBodyEmailAsync skips the update.
			int tmp;
			int.TryParse(BusinessProjectMember.GetExtProp(projectMemberId, "SYS_CountSentActivation"), out tmp);

			//store count of emails sent
			BusinessProjectMember.SetExtProp("SYS_CountSentActivation", (tmp + 1).ToString(), projectMemberId);
		}

		/// <summary>
		/// Envoi un mail pour le post reset de l'activation du compte
		/// </summary>
		/// <param name="login"></param>
		/// <param name="pResetKey"></param>
		/// <param name="sessionKey"></param>
		/// <param name="lng"></param>
		/// <param name="projectMember"></param>
		public static bool SendPostActivationEmail(string login, string pResetKey, string sessionKey, string lng, EntityPMember projectMember)
		{
			// The recipient falls back to the login when the member has no calculated email.
			var email = projectMember.Member.EmailCalcultated;
			if (string.IsNullOrEmpty(email))
			{
				email = login;
			}

			// When this flag is off the method returns true without sending.
			if (FeaturesManager.Emails.Account.IsSendSendEmailActivationMemberEnabled)
			{
				//nom de domaine pour email
				kernel.Consumer objC = new kernel.Consumer();
				// Loads the consumer tied to the session key only to read its domain name for the
				// link.
				objC.LoadFromKey(sessionKey);
				string domainName = objC.DomainName;

				// Default parameters: the reset URL with e set to the login and k set to the reset
				// key, then the login itself.
				string paramaters = CfgVar.RESETPASSWORD_URL + "?e=" + login + "&k=" + pResetKey + ";" + login;

				// Swaps the configured DOMAIN inside the URL for the consumer's domain. This has
				// no effect if RESETPASSWORD_URL does not contain DOMAIN.
				if (!string.IsNullOrEmpty(domainName))
					paramaters = paramaters.Replace(CfgVar.DOMAIN, domainName);

				// Needs a live HttpContext, because the project is resolved from the request's
				// host and port. When that project has its own domain, the URL is rebuilt from
				// scratch, the scheme follows whether the current request is HTTPS, and the
				// consumer replacement above is discarded.
				var project = ServicesProject.GetByDomain(HttpContext.Current.Request.Url.Authority);
				if (project != null
				    && !string.IsNullOrEmpty(project.Domain))
					paramaters = (HttpContext.Current.Request.IsSecureConnection ? "https://" : "http://") + project.Domain + "/password/?e=" + login + "&k=" + pResetKey + ";" + login;


				// Adds the reversed full name as the third value, giving URL; login; name.
				paramaters = paramaters + ";" + projectMember.RevertedFullName;

                //envoi du code sur son email pour le changement de password
                EntityEmail email2 = BusinessEmail.Get(BusinessCommon.CurrentProjectId, "MEMBER_POST_ACTIVATION", lng);

                // Returns the result of whichever path runs. SendBodyEmailAsync reports true once
                // messages are dispatched, not once they are delivered.
                if (email2 != null)
                    return BusinessEmail.SendBodyEmailAsync(new EntityEmailAsynchrone
                    {
                        To = email,
                        Subject = email2.Subject,
                        Body = email2.Body,
                        Parameters = paramaters,
                        Culture = lng
                    });
                else
                    return BusinessEmail.SendEmail(email, kernel.CfgVar.POST_ACTIVATION_EMAIL, paramaters, lng);
			}

			return true;
		}

		public static void SendEmailEvent(EntityEmailEvent entityEmailEvent)
		{
			var extId = string.Empty;
			var subjectEmail = string.Empty;
			// Semicolons are stripped from values because the parameter string uses them as
			// separators.
			var title = entityEmailEvent.Event.Title.Replace(";", "");
			var url = string.Empty;

			// si l'event est lié à un reso "UnlimitedTime", on l'envoi pas le mail d'invitation
			EventIdea eventIdea = ServicesEvent.GetLinkedIdea(entityEmailEvent.Event.MessageId);
			bool unlimitedTime = false;
			// An absent or unparseable SYS_UnlimitedTime value leaves unlimitedTime false, so only
			// a stored "true", in any casing, suppresses the mail.
			bool.TryParse(BusinessEvent.GetExtProp("SYS_UnlimitedTime", entityEmailEvent.Event.MessageId), out unlimitedTime);

			// The session link is built only when a resource is linked and found; otherwise url
			// stays empty and the second parameter is blank. A found resource's title replaces the
			// event title.
			if (eventIdea != null && eventIdea.IdeaId > 0)
			{
				var ressource = ServicesIdea.Get(eventIdea.IdeaId);
				if (ressource != null)
				{
					url += String.Format("{0}/presentation/resource/index?id={1}&sessionId={2}", Common.CurrentProject.Url, eventIdea.IdeaId, entityEmailEvent.Event.MessageId);
					if (!string.IsNullOrEmpty(ressource.Title))
						title = ressource.Title.Replace(";", "");
				}
			}

			if (FeaturesManager.Emails.Presential.IsSendEmailMemberSessionMemberEnabled && (unlimitedTime == false))
			{
				var email = new EntityEmail
				{
					SmtpHost = ConfigurationManager.AppSettings["SmtpHost"]
				};

				try
				{
					email.SmtpPort = int.Parse(ConfigurationManager.AppSettings["SmtpPort"]);
				}
				catch (Exception)
				{
					email.SmtpPort = 25;
				}

				try
				{
					email.UserName = ConfigurationManager.AppSettings["SmtpUserName"];
				}
				catch (Exception)
				{
					email.UserName = null;
				}

				try
				{
					email.Password = ConfigurationManager.AppSettings["SmtpPassword"];
				}
				catch (Exception)
				{
					email.Password = null;
				}


				email.FromAddress = CfgVar.POSTMASTER_EMAIL;
				email.FromName = CfgVar.POSTMASTER_NAME;
				bool isSendEmailRegistrationToInChargeOfOrganizationEnabled = FeaturesManager.Emails.Presential.IsSendEmailRegistrationToInChargeOfOrganizationEnabled;
				// With the organization flag on, the mail goes to the first manager email found
				// across the member's organizations instead of to the member.
				// GetEmailInChargeOfOrganization returns an empty string when no organization has
				// one.
				email.To = isSendEmailRegistrationToInChargeOfOrganizationEnabled ? GetEmailInChargeOfOrganization(entityEmailEvent.ProjectMember) : entityEmailEvent.ProjectMember.Email;

				// Gérer le type de mail
				var cfgPath = "";

				// Demande d'Action
				if (entityEmailEvent.EmailEventType == "REQUEST"
					&& FeaturesManager.Emails.Presential.IsSendEmailRequestRegistrationEnabled)
				{
					// Each event type pairs an XML template path with a stored external id, and a
					// type is handled only when its own flag is on. An unknown type or a disabled
					// flag leaves cfgPath empty, and then nothing is sent.
					cfgPath = CfgVar.EVENT_EMAIL_NOTIFICATION_MEMBER_BODYFILE_REQUEST;
					extId = "SESSION_REQUEST_FOR_MEMBER";
				}
				// Demande d'annulation
				else if (entityEmailEvent.EmailEventType == "CANCELED"
					&& FeaturesManager.Emails.Presential.IsSendEmailCanceledRegistrationEnabled)
				{
					cfgPath = CfgVar.EVENT_EMAIL_NOTIFICATION_MEMBER_BODYFILE_CANCEL;
					extId = "SESSION_CANCEL_FOR_MEMBER";
				}
				// Confirmation
				else if (entityEmailEvent.EmailEventType == "ACCEPTED"
					&& FeaturesManager.Emails.Presential.IsSendEmailAcceptedRegistrationEnabled)
				{
					cfgPath = CfgVar.EVENT_EMAIL_NOTIFICATION_MEMBER_BODYFILE_VALIDATE;
					extId = "SESSION_VALIDATE_FOR_MEMBER";
				}
				// Refus
				else if (entityEmailEvent.EmailEventType == "REFUSED"
					&& FeaturesManager.Emails.Presential.IsSendEmailRefusedRegistrationEnabled)
				{
					cfgPath = CfgVar.EVENT_EMAIL_NOTIFICATION_MEMBER_BODYFILE_REFUSED;
					extId = "SESSION_REFUSED_FOR_MEMBER";
				}

				// cfgPath decides whether anything is sent at all. Parameters: title; session
				// link; start; reversed member name; end. Dates use the current culture's general
				// "g" format with semicolons removed; the member name is not stripped.
				if (!string.IsNullOrWhiteSpace(cfgPath))
				{
                    // cleanning the parameters ...
					subjectEmail = title +
						";" + url?.Replace(";", "") +
						";" + entityEmailEvent.Event.StartDate.ToString("g").Replace(";", "") +
                        ";" + entityEmailEvent.ProjectMember.RevertedFullName +
                        ";" + entityEmailEvent.Event.EndDate.ToString("g").Replace(";", "");

					// The stored template is looked up in the event's language, but the mail is
					// sent with the member's culture, which picks the subject prefix and the
					// layout.
					var emailevent = BusinessEmail.Get(BusinessCommon.CurrentProjectId, extId, entityEmailEvent.Language);
					if (emailevent != null)
						BusinessEmail.SendBodyEmailAsync(new EntityEmailAsynchrone
						{
							To = email.To,
							Subject = emailevent.Subject,
							Body = emailevent.Body,
							Parameters = subjectEmail,
							Culture = entityEmailEvent.ProjectMember.Culture,
						});
					else
						BusinessEmail.SendEmail(email.To, cfgPath, subjectEmail, entityEmailEvent.ProjectMember.Culture);
                      
					// Si paramètre -> email envoyé aux administrateurs
					if (FeaturesManager.Emails.Presential.IsSendEmailToAssignerRegistrationEnabled)
					{
						// The assigner receives the same template and parameters as the member.
						// The copy is skipped only when the assigner's address equals the
						// recipient exactly, so addresses that differ only in case count as
						// different.
						EntityPMember admin = BusinessProjectMember.Get(entityEmailEvent.AssignerId);
						if (admin != null
						    && !admin.Email.Equals(email.To))
						{
							if (emailevent != null)
								BusinessEmail.SendBodyEmailAsync(new EntityEmailAsynchrone
								{
									To = admin.Email,
									Subject = emailevent.Subject,
									Body = emailevent.Body,
									Parameters = subjectEmail,
									Culture = entityEmailEvent.ProjectMember.Culture
								});
							else
								BusinessEmail.SendEmail(admin.Email, cfgPath, subjectEmail, entityEmailEvent.ProjectMember.Culture);
						}

                    }
				}
			}
		}

		/// <summary>
		/// Envoi un mail lors de l'ajout d'un formateur à une session de formation
		/// </summary>
		/// <param name="event"></param>
		/// <param name="admin"></param>
		/// <param name="instructor"></param>
		/// <param name="lng"></param>
		public static bool SendInstructorAddedEmail(EntityEvent @event, EntityPMember admin, EntityPMember instructor, string lng = "")
		{
			// Without a current HTTP request the method reports success and sends nothing.
			if (HttpContext.Current == null
				|| HttpContext.Current.Request == null
				|| !FeaturesManager.Emails.Presential.IsSendEmailInstructorSessionMemberEnabled)
				return true;

			// Looks up the linked resource by EventId, whereas SendEmailEvent uses MessageId.
			var eventIdea = Services.ServicesEvent.GetLinkedIdea(@event.EventId);
			EntityIdea idea = null;
			bool isSpoc = false;
			if (eventIdea != null)
			{
				idea = BusinessResource.Get(eventIdea.IdeaId, true);
				// SPOC status decides both the template and the date format below.
				isSpoc = BusinessSpoc.IsSpoc(eventIdea.IdeaId);
			}

			string resourceTitle = idea != null ? idea.Title : @event.Title;

			//Variables objet
			string extsubjectemail = "";
			// Parameters so far: resource or event title; instructor first name; admin full name.
			// The link is added only when a resource is linked, so without it the two dates move
			// up one position.
			extsubjectemail += resourceTitle + ";";
			extsubjectemail += instructor.FirstName + ";";
			extsubjectemail += admin.FullName + ";";

			if (eventIdea != null)
				extsubjectemail += String.Format("{0}/presentation/resource/index?id={1}&sessionId={2};", Common.CurrentProject.Url, eventIdea.IdeaId, @event.EventId);

			EntityEmail email = null;
			// SPOC mails carry short dates only, while session mails carry date and time in the
			// "g" format.
			if (isSpoc)
			{

				//Variables objet
				extsubjectemail += @event.StartDate.ToShortDateString() + ";";
				extsubjectemail += @event.EndDate.ToShortDateString() + ";";
				email = BusinessEmail.Get(BusinessCommon.CurrentProjectId, "LEARNINGPATH_INSTRUCTOR_ADDED", (!string.IsNullOrEmpty(lng) ? lng : instructor.Culture));
			}
			else
			{

				//Variables objet
				extsubjectemail += @event.StartDate.ToString("g") + ";";
				extsubjectemail += @event.EndDate.ToString("g") + ";";
				email = BusinessEmail.Get(BusinessCommon.CurrentProjectId, "SESSION_INSTRUCTOR_ADDED", (!string.IsNullOrEmpty(lng) ? lng : instructor.Culture));
			}

			// The lookup fell back to the instructor's culture when lng is empty, but this send
			// passes lng as given. An empty lng then reads the same layout keys as fr-FR.
			if (email != null)
				return BusinessEmail.SendBodyEmailAsync(new EntityEmailAsynchrone
				{
					To = instructor.Email,
					Subject = email.Subject,
					Body = email.Body,
					Parameters = extsubjectemail,
					Culture = lng
				});
			else
				return BusinessEmail.SendEmail(instructor.Email, kernel.CfgVar.EMAIL_INSTRUCTOR_ADDED, extsubjectemail, (!string.IsNullOrEmpty(lng) ? lng : instructor.Culture));
		}

		/// <summary>
		/// Envoi une convocation aux administratifs
		/// </summary>
		/// <param name="entityEmailDocument"></param>
		public static void SendConvocation(EntityEmailDocument entityEmailDocument)
		{

			// The stored template is put on the document entity only when the convocation flag is
			// on. SendEmailDocumentsAdministrative uses it when the XML file yields no body.
			if (FeaturesManager.Emails.Document.IsSendEmailConvocationEnabled)
			{
				entityEmailDocument.EmailTemplate = BusinessEmail.Get(BusinessCommon.CurrentProjectId, "MEMBER_CONVOCATION", BusinessCommon.CurrentCulture);
				BusinessEmail.SendEmailDocumentsAdministrative(entityEmailDocument);
			}

			// The client post-process hook runs whether or not the flag allowed sending.
			BusinessCommonClient.Instance.InvokeClientPostProcess(System.Reflection.MethodInfo.GetCurrentMethod(), entityEmailDocument);
		}

		/// <summary>
		/// Envoi un document de présence aux administratifs
		/// </summary>
		/// <param name="entityEmailDocument"></param>
		public static void SendEmailAttendance(EntityEmailDocument entityEmailDocument)
		{
			if (FeaturesManager.Emails.Document.IsSendEmailAttendanceEnabled)
			{
				// Same pattern as SendConvocation, with the attendance template and flag.
				entityEmailDocument.EmailTemplate = BusinessEmail.Get(BusinessCommon.CurrentProjectId, "MEMBER_ATTENDANCE", BusinessCommon.CurrentCulture);
				BusinessEmail.SendEmailDocumentsAdministrative(entityEmailDocument);
			}

			BusinessCommonClient.Instance.InvokeClientPostProcess(System.Reflection.MethodInfo.GetCurrentMethod(), entityEmailDocument);
		}

		/// <summary>
		/// Envoi une convention aux administratifs
		/// </summary>
		/// <param name="entityEmailDocument"></param>
		public static void SendConvention(EntityEmailDocument entityEmailDocument)
		{
			if (FeaturesManager.Emails.Document.IsSendEmailConventionEnabled)
			{
				// Same pattern as SendConvocation, with the convention template and flag.
				entityEmailDocument.EmailTemplate = BusinessEmail.Get(BusinessCommon.CurrentProjectId, "MEMBER_CONVENTION", BusinessCommon.CurrentCulture);
				BusinessEmail.SendEmailDocumentsAdministrative(entityEmailDocument);
			}

			BusinessCommonClient.Instance.InvokeClientPostProcess(System.Reflection.MethodInfo.GetCurrentMethod(), entityEmailDocument);
		}

		/// <summary>
		/// Envoi le mail dans la gestion documentaire
		/// </summary>
		/// <param name="entityEmailDocument"></param>
		public static void SendEmailDocumentsAdministrative(EntityEmailDocument entityEmailDocument)
		{
			// This flag comes on top of each caller's own flag, so both must be on for a document
			// mail.
			if (FeaturesManager.Emails.Document.IsSendEmailDocumentsAdministrativeEnabled)
			{
				kernel.Document doc = new kernel.Document(entityEmailDocument.DocumentId);
				// Rebuilds the stored file path with the document's Extension in place of the
				// storage name's last extension: "abc.tmp" with Extension "pdf" gives
				// StorageLocation + "abc.pdf". A storage name with no dot makes LastIndexOf return
				// -1, and Substring then throws.
				string fileName = doc.StorageFileName.Substring(0, doc.StorageFileName.LastIndexOf('.'));
				string extention = doc.Extension;

				string fileNameToAttach = doc.StorageLocation + fileName + "." + extention;

				// The attachment is shown under the original upload name; copies sent to an
				// administrator get a "copie_" prefix.
				string fileNameFinalAttach = doc.OriginalFileName;
				if (entityEmailDocument.ToAdmin)
					fileNameFinalAttach = "copie_" + fileNameFinalAttach;

				Entities.EntityEmail email = new Entities.EntityEmail { FromAddress = CfgVar.POSTMASTER_EMAIL, FromName = CfgVar.POSTMASTER_NAME };

				// The XML file is the event's template name under EMAIL_FOLDER, prefixed with two
				// parent-directory steps. If that yields no body, the stored template set by the
				// caller is used instead.
				email = ServicesEmail.LoadFromXml(@"..\..\" + kernel.CfgVar.EMAIL_FOLDER + entityEmailDocument.EventEmail, entityEmailDocument.Culture, true, email);
				if (email?.Body == null)
					email = entityEmailDocument.EmailTemplate;

				// When neither source has a body, no mail is sent and no error is raised.
				if (email?.Body != null)
				{
					string parameters = string.Empty;
					// Two template styles exist. A body containing the %NOMSTAGAIRE token has its
					// named tokens replaced here and Parameters stays empty; any other body
					// receives the values as positional parameters.
					if (email.Body.Contains("%NOMSTAGAIRE"))
					{
						// %1 becomes a download link to the document on the configured DOMAIN. The
						// subject is given only the trainee name.
						email.Body = email.Body.Replace("%1", kernel.CfgVar.DOMAIN + "/presentation/document/DownloadDocument?id=" + entityEmailDocument.DocumentId);
						email.Body = email.Body.Replace("%NOMSTAGAIRE", entityEmailDocument.TraineeName);
						email.Subject = email.Subject.Replace("%NOMSTAGAIRE", entityEmailDocument.TraineeName);
						email.Body = email.Body.Replace("%NOMFORMATION", entityEmailDocument.TrainingName);
						email.Body = email.Body.Replace("%EVENTSDATA", entityEmailDocument.EventsData);
						email.Body = email.Body.Replace("%STARTDATE", entityEmailDocument.StartDate);
						email.Body = email.Body.Replace("%DOUMENTSTABLINK", kernel.CfgVar.DOMAIN + "/BackOffice//projectmembers/consult?id=" + entityEmailDocument.ProjectMemberId + "&defaulttab=documentsLink&fromExternalLink=1");
					}
					else
					{
						// Positional order: trainee; training; start; end; resource link, each
						// followed by a semicolon. EventsData is not passed in this style.
						parameters =
							entityEmailDocument.TraineeName + ";"
						+ entityEmailDocument.TrainingName + ";"
						+ entityEmailDocument.StartDate + ";"
						+ entityEmailDocument.EndDate + ";"
						+ kernel.CfgVar.DOMAIN + "/Presentation//resource/index/" + entityEmailDocument.RessourceId + ";";
					}
					//go
					email.Attachment = fileNameToAttach;
					email.CustomAttachmentFileName = fileNameFinalAttach;

					// No culture or project id is set, so SendBodyEmailAsync takes the project
					// from the current request, if there is one, and reads the bare layout keys.
					BusinessEmail.SendBodyEmailAsync(new EntityEmailAsynchrone()
					{
						To = entityEmailDocument.MailTo,
						Subject = email.Subject,
						Body = email.Body,
						Parameters = parameters,
						Attachment = email.Attachment,
						CustomAttachementFileName = email.CustomAttachmentFileName
					});
				}
			}
		}

		/// <summary>
		/// Envoi un mail pour la reinitialisation du mot de passe
		/// </summary>
		/// <param name="login"></param>
		/// <param name="pResetKey"></param>
		/// <param name="sessionKey"></param>
		/// <param name="lng"></param>
		/// <param name="email"></param>
		public static bool SendResetEmail(string login, string pResetKey, string sessionKey, string lng, string email)
		{
			// Checks the same flag as SendPostActivationEmail and builds the same link; the two
			// methods differ in the name source and the template.
			if (FeaturesManager.Emails.Account.IsSendSendEmailActivationMemberEnabled)
			{
				//nom de domaine pour email
				kernel.Consumer objC = new kernel.Consumer();
				objC.LoadFromKey(sessionKey);
				string domainName = objC.DomainName;

				string paramaters = CfgVar.RESETPASSWORD_URL + "?e=" + login + "&k=" + pResetKey + ";" + login;

				if (!string.IsNullOrEmpty(domainName))
					paramaters = paramaters.Replace(CfgVar.DOMAIN, domainName);

				// Requires HttpContext.Current, since the project is resolved from the request
				// host.
				var project = ServicesProject.GetByDomain(HttpContext.Current.Request.Url.Authority);
				if (project != null
				    && !string.IsNullOrEmpty(project.Domain))
					paramaters = (HttpContext.Current.Request.IsSecureConnection ? "https://" : "http://") + project.Domain + "/password/?e=" + login + "&k=" + pResetKey + ";" + login;

				// The name comes from looking up a member by the login as an email. When none is
				// found, the null-conditional yields null and the string ends with an empty value.
				paramaters = paramaters + ";" + BusinessMember.GetByEmail(login)?.RevertedFullName;

				// Envoi l'email de reset du password pour ResetPasswordStrategy = stdReset

				EntityEmail emailResetPass = BusinessEmail.Get(BusinessCommon.CurrentProjectId, "RESET_PASSWORD", lng);

				if (emailResetPass != null)
					return BusinessEmail.SendBodyEmailAsync(new EntityEmailAsynchrone
					{
						To = email,
						Subject = emailResetPass.Subject,
						Body = emailResetPass.Body,
						Parameters = paramaters,
						Culture = lng
					});
				else
					return BusinessEmail.SendEmail(email, kernel.CfgVar.EMAIL_RESETPASSWORD_REQUEST, paramaters, lng);
			}

			return true;
		}

		/// <summary>
		/// Envoi d'email pour une recommandation
		/// </summary>
		/// <param name="resource"></param>
		/// <param name="targetUser"></param>
		/// <param name="content"></param>
		/// <returns></returns>
		public static bool SendRecommendationEmail(EntityIdea resource, EntityPMember targetUser, string content)
		{
			if (FeaturesManager.Emails.Resource.IsSendEmailRecommendationEnabled)
			{
				var sParameters = string.Empty;
				// Parameters: sender's reversed name; resource title; recipient first name;
				// details link; message. The message has HTML removed and semicolons turned into
				// commas so it stays one value. Each newline, carriage return and tab becomes
				// <br/>, so a CRLF gives two breaks.
				sParameters += string.Format("{0};{1};{2};{3}/idea/Details.aspx?i={4};{5}", new object[] { BusinessCommon.CurrentPMember.RevertedFullName, resource.Title, targetUser.FirstName, Common.CurrentProject.Url, resource.IdeaId, mltctrl.Utils.htm2txt(content).Replace(";", ",").Replace("\n", "<br/>").Replace("\r", "<br/>").Replace("\t", "<br/>") });

				// A member without a culture falls back to en-US for both the lookup and the send.
				var lng = !string.IsNullOrEmpty(targetUser.Culture) ? targetUser.Culture : "en-US";
				var emailreco = BusinessEmail.Get(BusinessCommon.CurrentProjectId, "RESSOURCE_RECOMMENDATION", (!string.IsNullOrEmpty(targetUser.Culture) ? targetUser.Culture : "en-US"));

				if (emailreco != null)
				{
					//Envoi
					return BusinessEmail.SendBodyEmailAsync(new EntityEmailAsynchrone
					{
						To = targetUser.Member.EmailCalcultated,
						Subject = emailreco.Subject,
						Body = emailreco.Body,
						Parameters = sParameters,
						Culture = lng
					});
				}
				else
					BusinessEmail.SendEmail(targetUser.Member.EmailCalcultated, kernel.CfgVar.EMAIL_RECOMMENDATION, sParameters, (!string.IsNullOrEmpty(targetUser.Culture) ? targetUser.Culture : "en-US"));
			}

			return true;
		}

		/// <summary>
		/// V1.7.12 : envoi d'un email d'un animation plan
		/// </summary>
		public static void SendEmailTemplate(EntityEmpTemplate emailTemplate, EntityPMember projectMember, int? resourceId)
		{
			if (emailTemplate == null)
				return;

			// Subject and body come from the template's translations in the member's culture, and
			// then the member and resource placeholders are filled. Parameters is null because the
			// substitution is already done.
			var subject = BusinessEmail.ReplaceVariables(BusinessAnimationPlanTemplate.GetTranslatedSubject(projectMember.Culture, emailTemplate.TemplateId), projectMember, resourceId);
			var body = BusinessEmail.ReplaceVariables(BusinessAnimationPlanTemplate.GetTranslatedBody(projectMember.Culture, emailTemplate.TemplateId), projectMember, resourceId);

			bool isSent = BusinessEmail.SendBodyEmailAsync(new EntityEmailAsynchrone { To = projectMember.Member.EmailCalcultated, Subject = subject, Body = body, Parameters = null, Culture = projectMember.Culture });

			// A trace entry is written only when the send reports success.
			if (isSent)
				new TraceLogManager("tested", "emailtemplate", emailTemplate.TemplateId, new { emailTemplate.Label });
		}

		/// <summary>
		/// V1.7.12 : envoi d'un email d'un dashboard action
		/// </summary>
		public static void SendEmailAction(EntityEmpAction action, EntityPMember projectMember, int? resourceId)
		{
			if (action == null)
				return;

			// The translation in the member's culture is tried first. The action's own subject or
			// body is used when the translation is blank, and both pass through ReplaceVariables.
			var subject = ReplaceVariables(BusinessAction.GetTranslatedSubject(projectMember.Culture, action.ActionId), projectMember, resourceId);
			var body = ReplaceVariables(BusinessAction.GetTranslatedBody(projectMember.Culture, action.ActionId), projectMember, resourceId);
			if (string.IsNullOrWhiteSpace(subject))
				subject = ReplaceVariables(action.Subject, projectMember, resourceId);

			if (string.IsNullOrWhiteSpace(body))
				body = ReplaceVariables(action.Body, projectMember, resourceId);

			var isSent = BusinessEmail.SendBodyEmailAsync(new EntityEmailAsynchrone { To = projectMember.Member.EmailCalcultated, Subject = subject, Body = body, Parameters = null, Culture = projectMember.Culture });

			if (isSent)
				new TraceLogManager("tested", "action", action.ActionId, new { action.Label });
		}

		/// <summary>
		/// Send Email for Request Cancellation Event Registration
		/// </summary>
		/// <param name="entityEvent"></param>
		/// <param name="projectMemberId"></param>
		/// <param name="requestCancellationStatus"></param>
		/// <returns></returns>
		internal static bool SendEmailRequestCancellationToCaller(EntityEvent entityEvent, int projectMemberId, string requestCancellationStatus)
		{
			// A disabled feature, an unknown member and a null event all return true, the same
			// value a successful send gives.
			if (!FeaturesManager.Emails.Presential.IsSendEmailRequestCancellationEnabled)
				return true;

			//Récupère l'instructeur pour récupérer tous ses informations
			EntityPMember pm = BusinessProjectMember.Get(projectMemberId);
			if ((pm == null)
				|| (entityEvent == null))
				return true;

			//V1.7.4 : Tenant le nom de l'acteur le la demande
			string sParameters = "";
			// Parameters: current member's reversed name; target member's reversed name; event
			// title; start date; status text; cancellation comment.
			sParameters += BusinessCommon.CurrentPMember.RevertedFullName + ";";
			sParameters += pm.RevertedFullName + ";";
			sParameters += entityEvent.Title + ";";
			sParameters += entityEvent.StartDate.ToShortDateString() + ";";
			sParameters += BusinessEvent.GetRequestCancellationStatusText(requestCancellationStatus) + ";";

			// The comment is read from the member's registration on this event, found by
			// MessageId.
			string commenttCancellation = BusinessEvent.GetEventRegistrationByEvent(projectMemberId, entityEvent.MessageId).ValidateCancellationComment;
			sParameters += commenttCancellation + ";";

			// fichier de template de mail
			var cfgPath = String.Empty;
			string templateName = String.Empty;

			// Each status maps to a stored template id and an XML path only when its own flag is
			// on. A disabled flag or any other status leaves cfgPath empty, and the method returns
			// true.
			switch (requestCancellationStatus)
			{
				// Demande d'annulation
				case "PENDINGCANCELREQ":
					if (!FeaturesManager.Emails.Presential.IsSendEmailPendingRequestCancellationEnabled)
						break;
					templateName = "REQUEST_CANCEL_CALLER";
					cfgPath = CfgVar.EMAIL_CALLER_REQUESTCANCELLATION_EVENTREGISTRATION;
					break;
				// Confirmation
				case "ACCEPTED":
					if (!FeaturesManager.Emails.Presential.IsSendEmailAcceptedRequestCancellationEnabled)
						break;
					templateName = "VALIDATE_CANCEL_CALLER";
					cfgPath = CfgVar.EMAIL_CALLER_VALIDATECANCELLATION_EVENTREGISTRATION;
					break;
				// Refus d'annulation
				case "REFUSED":
					if (FeaturesManager.Emails.Presential.IsSendEmailRefusedRequestCancellationEnabled)
					{
						templateName = "REFUSED_CANCEL_CALLER";
						cfgPath = CfgVar.EMAIL_CALLER_REFUSECANCELLATION_EVENTREGISTRATION;
					}
					break;
			}

			if (!string.IsNullOrWhiteSpace(cfgPath))
			{
				bool isSent = false;
				//Get From Database//
				EntityEmail emailDB = BusinessEmail.Get(BusinessCommon.CurrentProjectId, templateName, BusinessCommon.CurrentCulture);
				// The current member is the default recipient. With the assigner flag on and a
				// registration found, the assigner's email replaces it, and that value may be null
				// if the assigner has no Member.
				var strToEmail = BusinessCommon.CurrentPMember.Member?.EmailCalcultated;
				// Si paramètre -> email envoyé aux administrateurs
				if (FeaturesManager.Emails.Presential.IsSendEmailToAssignerRegistrationEnabled)
				{
					EntityMessage registration = ServicesPMember.GetEventReg(projectMemberId, entityEvent.MessageId);
					if (registration != null)
					{
						EntityPMember admin = BusinessProjectMember.Get(registration.AssignerId.GetValueOrDefault());
						if (admin != null)
						{
							strToEmail = admin.Member?.EmailCalcultated;
						}
					}
				}

				if (emailDB != null)
				{
					isSent = BusinessEmail.SendBodyEmailAsync(new EntityEmailAsynchrone
					{
						To = strToEmail,
						Subject = emailDB.Subject,
						Body = emailDB.Body,
						Parameters = sParameters,
						Culture = BusinessCommon.CurrentCulture
					});
				}
				else
					//ON means don't have the email into database fall back on xml
					isSent = BusinessEmail.SendEmail(strToEmail, cfgPath, sParameters, BusinessCommon.CurrentCulture);

				// The hook receives the template (possibly null), the parameters, the XML path and
				// the member id. It runs only when a mail was attempted.
				BusinessCommonClient.Instance.InvokeClientPostProcess(System.Reflection.MethodInfo.GetCurrentMethod(), entityEvent, new List<object> { emailDB, sParameters, cfgPath, projectMemberId });

				return isSent;
			}

			return true;
		}

		/// <summary>
		///     Send Email for Request Cancellation Event Registration to Assigner and Manager
		/// </summary>
		/// <param name="entityEvent"></param>
		/// <param name="projectMemberId"></param>
		/// <returns></returns>
		internal static bool SendEmailRequestCancellationToAuthor(EntityEvent entityEvent, int projectMemberId)
		{
			// Both the admin-session flag and the author flag must be on.
			if (!FeaturesManager.Emails.Presential.IsSendEmailAdminSessionMemberEnabled
				|| !FeaturesManager.Emails.Presential.IsSendEmailRequestCancellationToAuthorEnabled)
				return true;

			//Récupère l'instructeur pour récupérer tout ses informations
			EntityPMember pm = BusinessProjectMember.Get(projectMemberId);
			if ((pm == null)
				|| (entityEvent == null))
				return true;

			//V1.7.4 : Tenant le nom de l'acteur le la demande
			string sParameters = "";
			// Parameters: event author first name; current member full name; target member full
			// name; title; start date.
			sParameters += entityEvent.AuthorFName + ";";
			sParameters += BusinessCommon.CurrentPMember.FullName + ";";
			sParameters += pm.FullName + ";";
			sParameters += entityEvent.Title + ";";
			sParameters += entityEvent.StartDate.ToShortDateString() + ";";

			//Get From Database//
			EntityEmail emailDB = BusinessEmail.Get(BusinessCommon.CurrentProjectId, "REQUEST_CANCEL_ADMIN", BusinessCommon.CurrentCulture);
			if (emailDB != null)
			{
				// The recipient is the event author's calculated email; a null Member gives a null
				// recipient.
				return BusinessEmail.SendBodyEmailAsync(new EntityEmailAsynchrone
				{
					To = entityEvent.Author.Member?.EmailCalcultated,
					Subject = emailDB.Subject,
					Body = emailDB.Body,
					Parameters = sParameters,
					Culture = BusinessCommon.CurrentCulture
				});
			}
			else
				//ON means don't have the email into database fall back on xml
				return BusinessEmail.SendEmail(entityEvent.Author.Member?.EmailCalcultated, CfgVar.EMAIL_ADMIN_REQUESTCANCELLATION_EVENTREGISTRATION, sParameters,
					BusinessCommon.CurrentCulture);
		}

        #region Scorm


        /// <summary>
        ///     Send Email when spoc scorm upload failed for logged project member
        /// </summary>
        /// <param name="projectMember"></param>
        /// <param name="fileName"></param>
        /// <param name="refusedFileName"></param>
        /// <param name="refusedFileExtension"></param>
        public static void SendScormImportFailed(EntityPMember projectMember, string fileName, List<string> refusedFileName, string refusedFileExtension)
        {
            if (!FeaturesManager.Emails.Scorm.IsSendEmailScormImportFailedEnabled)
                return;

            // Parameters: uploader's reversed name; uploader's email; file name; a text of refused
            // names and extensions. Each line of that text starts with "- " and ends with <br/>,
            // and the text is empty when nothing was refused.
            var lstRepacement = new List<string> { projectMember.RevertedFullName, projectMember.Member.EmailCalcultated, fileName };
            var refused = string.Empty;

            if (refusedFileName.Any())
                refused = "- " + BusinessResourceManager.GetStaticTranslation("tFollowingFileNameNotAllowed") + " : " + string.Join(",", refusedFileName) + "<br/>";

            if (!string.IsNullOrWhiteSpace(refusedFileExtension))
                refused += "- " + BusinessResourceManager.GetStaticTranslation("tFollowingExtensionsNotAllowed") + " : " + refusedFileExtension + "<br/>";

            lstRepacement.Add(refused);

            // Goes to the configured SCORM-failure address in fr-FR through the XML template, not
            // to the uploader.
            BusinessEmail.SendEmail(CfgVar.EMAIL_SCORM_IMPORT_FAILED_ADDRESS, CfgVar.EMAIL_SCORM_IMPORT_FAILED, string.Join(";", lstRepacement), "fr-FR");
        }

        #endregion


        /// <summary>
        /// Send Email when ShareAccount is enable
        /// </summary>
        /// <param name="email"></param>
        /// <param name="lng"></param>
        /// <returns></returns>
        public static bool SendShareAccountEnabled(string email, string lng)
		{
			if (!FeaturesManager.Emails.Account.IsSendEmailHubMemberAccountEnabled)
				return true;

			// The only parameter is the current project URL.
			string paramaters = Common.CurrentProject.Url;
			
			EntityEmail emailAccountEnabled = BusinessEmail.Get(BusinessCommon.CurrentProjectId, "HUB_ACCOUNT_ENABLED", lng);

			if (emailAccountEnabled != null)
				return BusinessEmail.SendBodyEmailAsync(new EntityEmailAsynchrone
				{
					To = email,
					Subject = emailAccountEnabled.Subject,
					Body = emailAccountEnabled.Body,
					Parameters = paramaters,
					Culture = lng
				});
			else
				return BusinessEmail.SendEmail(email, kernel.CfgVar.EMAIL_SHARE_ACCOUNT_ENABLED, paramaters, lng);

		}

		/// <summary>
		/// send email when added to a ressource as coauthor
		/// </summary>
		/// <param name="idea"></param>
		/// <param name="author"></param>
		/// <param name="coAuthor"></param>
		/// <param name="lng"></param>
		/// <returns></returns>
		public static bool SendCoAuthorAddedEmail(EntityIdea idea, EntityPMember author, EntityPMember coAuthor, string lng = "")
		{
			if (
				coAuthor.PMemberId == author.PMemberId
				|| !FeaturesManager.Emails.Resource.IsSendEmailHubCoAuthorAddedEnabled
			)
				return true;


			// Parameters: title; co-author first name; author first name; details link.
			var sParameters = string.Empty;
			sParameters += idea.Title + ";";
			sParameters += coAuthor.FirstName + ";";
			sParameters += author.FirstName + ";";
			sParameters += String.Format("{0}/idea/details.aspx?i={1}", Common.CurrentProject.Url, idea.IdeaId);

			EntityEmail email = BusinessEmail.Get(BusinessCommon.CurrentProjectId, "RESOURCE_COAUTHOR_ADDED", (!string.IsNullOrEmpty(lng) ? lng : coAuthor.Culture));

			if (email != null)
				return BusinessEmail.SendBodyEmailAsync(new EntityEmailAsynchrone
				{
					To = coAuthor.Email,
					Subject = email.Subject,
					Body = email.Body,
					Parameters = sParameters,
					Culture = lng
				});
			else
				return BusinessEmail.SendEmail(coAuthor.Email, CfgVar.EMAIL_CO_AUTHOR_ADDED, sParameters, (!string.IsNullOrEmpty(lng) ? lng : coAuthor.Culture));
		}

		/// <summary>
		/// Envoi un mail lors de la création du compte
		/// </summary>
		/// <param name="projectMember"></param>
		/// <param name="culture"></param>
		/// <param name="projectId"></param>
		internal static void SendEmailCreation(EntityPMember projectMember, string culture, int? projectId = null)
		{
			// Without a project id the current one is used, and BusinessProject.Get supplies that
			// project's URL and feature check.
			if (!projectId.HasValue)
				projectId = BusinessCommon.CurrentProjectId;
			var project = BusinessProject.Get(projectId.Value);
			if (FeaturesManager.IsEnabled("EmailSendOnCreationMemberAccountEnabled", project.ProjectId))
			{
				// Parameters: login URL; email with the fixed domain suffix removed; first name;
				// last name.
				var parameters = project.Url + "/login/;" + projectMember.Member.Email.Replace("@nomail.com", "") + ";"
				                 + projectMember.Member.FirstName + ";" + projectMember.Member.LastName;
				var emailActivationMember = BusinessEmail.Get(projectId.Value, "MEMBER_CREATED", culture);
				if (emailActivationMember != null)
					BusinessEmail.SendBodyEmailAsync(new EntityEmailAsynchrone
					{
						To = projectMember.Member.EmailCalcultated,
						Subject = emailActivationMember.Subject,
						Body = emailActivationMember.Body,
						Parameters = parameters,
						Culture = culture,
						ProjectId = project.ProjectId
					});
				else
					BusinessEmail.SendEmail(projectMember.Member.EmailCalcultated, kernel.CfgVar.CREATION_EMAIL, parameters, culture, project.ProjectId);
			}
		}

        /// <summary>
        /// V1.9.1 : Used for switch author auto or manually from a instructor
        /// </summary>
        /// <param name="switchAuthorId"></param>
        /// <param name="resource"></param>
        /// <returns></returns>
        public static bool SendMailSwitchAuthor(int switchAuthorId, EntityIdea resource)
		{
			if (!FeaturesManager.Emails.Resource.IsSendEmailHubAuthorSwitchEnabled)
				return true;

			//Envoi d'Email
			//Info pmember
			EntityPMember pm = BusinessProjectMember.Get(switchAuthorId);
			// A missing member returns true without sending.
			if (pm != null)
			{
				// Parameters: recipient first name; resource title; current member full name;
				// details link; current member email.
				string content = string.Empty;
				content += pm.FirstName + ";";
				content += resource.Title + ";";
				content += BusinessCommon.CurrentPMember.FullName + ";";
				content += String.Format("{0}/idea/details.aspx?i={1}", Common.CurrentProject.Url, resource.IdeaId) + ";";
				content += BusinessCommon.CurrentMember.Email;

				//Email
				EntityEmail email = BusinessEmail.Get(BusinessCommon.CurrentProjectId, "RESOURCE_AUTHOR_SWITCH", BusinessCommon.CurrentCulture);

				if (email != null)
					return BusinessEmail.SendBodyEmailAsync(new EntityEmailAsynchrone
					{
						To = pm.Email,
						Subject = email.Subject,
						Body = email.Body,
						Parameters = content,
						Culture = BusinessCommon.CurrentCulture
					});
				else
					return BusinessEmail.SendEmail(pm.Email, kernel.CfgVar.EMAIL_SWITCH_AUTHOR, content, BusinessCommon.CurrentCulture);
			}
			return true;
		}

		/// <summary>
		/// V1.11.1 - #12901
		/// Mail envoyé lors de création de commentaire dans la EVAL
		/// </summary>
		public static bool SendEmailComment(int commentId, int resourceId, EntityProject project, EntityPMember currentProjectMember)
		{
			var resource = ServicesIdea.Get(resourceId);
			// When the feature is off, the resource is missing or it has no referents, nothing is
			// sent and true is returned.
			if (!Features.Instance.IsEnabled("MailCommentEnabled", project.ProjectId)
			    || resource == null || !resource.Referents.Any())
				return true;

			//récupérer les infos sur le commentaire
			try
			{
				var comment = ServicesComment.Get(commentId);
				var filenames = string.Empty;
				// Attachments are keyed by storage path, with the original name as the value.
				// Documents without an original name are neither attached nor listed. Two
				// documents sharing a storage path make Add throw, and the catch turns that into
				// false.
				Dictionary<string, string> files = new Dictionary<string, string>();
				if (comment.Documents.Any())
				{
					foreach (var doc in comment.Documents.Where(x => !string.IsNullOrEmpty(x.OriginalFileName)))
					{
						files.Add(doc.StoragePath, doc.OriginalFileName);
						filenames += "<p>" + doc.OriginalFileName + "</p>";
					}
				}
				var contentHtml = comment.Content;
				//Cette méthode sert à retirer les balises html d'une string.
				var content = mltctrl.Utils.htm2txt(contentHtml).Replace(";", ",");

				//construire la partie Parameters qui sera intégré dans les différents templates d'email ou xml
				string sParameters = currentProjectMember.RevertedFullName + ";";
				// Parameters: commenter's reversed name; current local time ("g"); resource title;
				// details link; comment text; document count; file-name list. The count includes
				// unnamed documents that the list leaves out.
				sParameters += DateTime.Now.ToString("g") + ";";
				sParameters += resource.Title.Replace(";", ",") + ";";
				sParameters += "" + project.Url + "/idea/details.aspx?i=" + resource.IdeaId + ";";
				sParameters += content.Replace("\n", "<br/>").Replace("\r", "<br/>").Replace("\t", "<br/>") + ";";
				sParameters += string.Format("{0};",comment.Documents?.Count);
				sParameters += filenames.Replace(";", ",") + ";";

				// One template, in the resource's language, is fetched once and reused for every
				// referent.
				EntityEmail emailCommentAdmin = BusinessEmail.Get(project.ProjectId, "RESOURCE_COMMENT_ADMIN", resource.Language);
				foreach (var ressourceReferents in resource.Referents)
				{
					// Referents whose member record is missing are skipped; every other referent
					// gets its own send.
					var u = BusinessProjectMember.Get(ressourceReferents.ProjectMemberId);
					if (u != null)
						if (emailCommentAdmin != null)
							BusinessEmail.SendBodyEmailAsync(new EntityEmailAsynchrone
							{
								To = u.Member.EmailCalcultated,
								Subject = emailCommentAdmin.Subject,
								Body = emailCommentAdmin.Body,
								Parameters = sParameters,
								Culture = resource.Language,
								ProjectId = project.ProjectId,
								Attachments = files
							});
						else
							//----on cherche dans les fichiers
							BusinessEmail.SendEmail(u.Member.EmailCalcultated, CfgVar.CommentEmailNotificationXml, sParameters, resource.Language);
				}
				return true;
			}
			catch (Exception e)
			{
				// Any failure, including one from a single referent's send, ends the loop, is
				// signalled to Elmah and returns false. Referents handled before the failure have
				// already been mailed.
				ErrorSignal.FromCurrentContext().Raise(e);
				return false;
			}
		}

		/// <summary>
		/// Synchronous send of an XML template. Unlike SendEmail it checks no EmailsEnabled flag,
		/// and it always passes the project id, so that project's layout applies.
		/// </summary>
		public static bool SendEmailBatch(string to, string xmlFile, string parameters, string lng, int projectId, string attachment = "")
		{
			var ret = false;
			try
			{
				Email email = new Email { FromAddress = CfgVar.POSTMASTER_EMAIL, FromName = CfgVar.POSTMASTER_NAME, To = to };
				email.LoadFromXml(CfgVar.EMAIL_FOLDER + xmlFile, lng);
				email.Parameters = parameters;
				return SendBodyEmailAsyncBatch(new EntityEmailAsynchrone
				{
					To = to, Subject = email.Subject, Body = email.Body, Parameters = parameters, Culture = lng, ProjectId = projectId,
					Attachment = attachment
				});
			}
			catch (Exception e)
			{
				// A failure is logged and reported as false.
				BusinessElmah.Log(e, "");
				ret = false;
			}

			return ret;
		}
		/// <summary>
		/// Synchronous send email, used in batch
		/// </summary>
		/// <param name="entityEmailAsynchrone"></param>
		/// <returns></returns>
		public static bool SendBodyEmailAsyncBatch(EntityEmailAsynchrone entityEmailAsynchrone)
		{
			var ret = true;
			{
				try
				{
					var body = string.Empty;
					var subjectPrefix = string.Empty;
					// A missing project id is taken from the current request when one exists.
					if (!entityEmailAsynchrone.ProjectId.HasValue && HttpContext.Current != null && HttpContext.Current.Request != null)
						entityEmailAsynchrone.ProjectId = BusinessCommon.CurrentProjectId;
					//ajout du body dans le template défini en configuration
					if (entityEmailAsynchrone.ProjectId.HasValue)
					{
						// fr-FR reads the bare configuration keys; any other culture appends its
						// code, so "en-US" reads "EmailTemplateen-US". A null culture concatenates
						// as empty and also reads the bare keys.
						var code = entityEmailAsynchrone?.Culture == "fr-FR" ? "" : entityEmailAsynchrone?.Culture;
						subjectPrefix = BusinessConfiguration.GetConfiguration("EmailSubjectPrefix" + code, entityEmailAsynchrone.ProjectId.Value)?.Value;
						body = BusinessConfiguration.GetConfiguration("EmailTemplate" + code, entityEmailAsynchrone.ProjectId.Value)?.Value;
						// A configured layout containing %1 gets the message body inserted there.
						// A layout without %1, or no layout, leaves the body unchanged.
						body = !string.IsNullOrWhiteSpace(body) && body.Contains("%1") ? body.Replace("%1", entityEmailAsynchrone.Body) : entityEmailAsynchrone.Body;
					}

					if (string.IsNullOrWhiteSpace(body))
						body = entityEmailAsynchrone.Body;
					// Recipients are split on form feed, newline, carriage return, comma or
					// semicolon. Empty pieces, such as the one after a trailing ";", are kept and
					// passed on as recipients.
					var regex = new Regex("[\\f\\n\\r,;]");
					var mails = regex.Split(entityEmailAsynchrone.To);

					// Unlike SendBodyEmailAsync, no AUTHORIZED_EMAILS filter applies here, and the
					// prefix is joined to the subject without a space.
					foreach (var to in mails)
					{
							var email = new Entities.EntityEmail
							{
								FromAddress = CfgVar.POSTMASTER_EMAIL,
								FromName = CfgVar.POSTMASTER_NAME,
								To = to,
								Subject = subjectPrefix + entityEmailAsynchrone.Subject,
								Body = body,
								Parameters = entityEmailAsynchrone.Parameters,
								Attachment = entityEmailAsynchrone.Attachment,
								CustomAttachmentFileName = entityEmailAsynchrone.CustomAttachementFileName,
								Attachments = entityEmailAsynchrone.Attachments
							};
							var emailServices = new EmailServices();
							// Each send is waited for before the next starts. The first exception
							// ends the loop, and the method returns false.
							var task = System.Threading.Tasks.Task.Run(() => emailServices.SendAsync(email, true));
								task.Wait();
					}
				}
				catch (Exception)
				{
					ret = false;
					}
			}
			return ret;
        }

		/// <summary>
		/// Méthode d'envoi d'un email von Evaluation qui envoie un email à l'admin par défaut et non pas au superviseur
		/// </summary>
		/// <param name="ProjectMemberId"></param>
		/// <param name="Params"></param>
		/// <returns></returns>
        public static bool SendEvaluationEmail(int ProjectMemberId, string Params)
        {
            // On doit envoyer à l'admin lié au membre envoyant le mail
            EntityPMember pm = BusinessProjectMember.Get(ProjectMemberId);
            // The template comes from the first portal project in the default culture, not from
            // the member's project.
            EntityProject project = BusinessProject.GetAll().FirstOrDefault(x => x.Kind == ProjectKind.Portal);

            EntityEmail emailvalidationestim = BusinessEmail.Get(project.ProjectId, "MEMBER_EVALUATION_EMAIL", CfgVar.DEFAULT_CULTURE);
            // A missing template returns false without sending.
            if (emailvalidationestim == null)
                return false;
            // Sends to the member's own email and waits. Exceptions from SendEmailSync propagate
            // to the caller.
            return BusinessEmail.SendEmailSync(new EntityEmailAsynchrone
            {
                To = pm.Email,
                ProjectId = project.ProjectId,
                Subject = emailvalidationestim.Subject,
                Body = emailvalidationestim.Body,
                Parameters = Params,
                Culture = CfgVar.DEFAULT_CULTURE
            });
        }

        public static string GetEmailInChargeOfOrganization(EntityPMember projectMember)
        {
            // Organizations are tried in order, and within each one the first manager with a
            // non-empty email wins. An empty string is returned when no organization has one.
            if (projectMember.Organizations.Any())
            {
                foreach (var o in projectMember.Organizations)
                {
                    string mail = BusinessProjectMemberOrganisation.GetMemberFromRole(o.OrganizationId, BusinessCommon.CurrentProjectId, OrganizationMemberRole.Manager).FirstOrDefault(x => !string.IsNullOrEmpty(x.Email))?.Email;
                    if (!string.IsNullOrEmpty(mail))
                        return mail;
                }
            }

            return string.Empty;
        }

		/// <summary>
		/// Entry point for XML-file templates; a project id of 0 stands for the current project.
		/// </summary>
		public static bool SendEmail(string to, string xmlFile, string parameters, string lng, int projectId = 0)
		{
			if (projectId == 0)
				projectId = BusinessCommon.CurrentProjectId;

			var ret = true;

			// With EmailsEnabled off for the project, nothing is sent and true is returned.
			if (FeaturesManager.IsEnabled("EmailsEnabled", projectId))
			{
				try
				{
					Email email = new Email { FromAddress = CfgVar.POSTMASTER_EMAIL, FromName = CfgVar.POSTMASTER_NAME, To = to };
					// The XML file under EMAIL_FOLDER is read in lng. Its subject and body then go
					// through SendBodyEmailAsync with the parameters unchanged.
					email.LoadFromXml(CfgVar.EMAIL_FOLDER + xmlFile, lng);
					email.Parameters = parameters;
					return SendBodyEmailAsync(new EntityEmailAsynchrone { To = to, Subject = email.Subject, Body = email.Body, Parameters = parameters, Culture = lng, ProjectId = projectId });
				}
				catch (Exception ex)
				{
					// Exceptions, including those rethrown by SendBodyEmailAsync, are signalled to
					// Elmah and reported as false.
					ErrorSignal.FromCurrentContext().Raise(ex);
					ret = false;
				}
			}
			return ret;
		}

        /// <summary>
        /// Main send path. It settles the project, checks that sending is allowed, wraps the body
        /// in the project layout and dispatches one message per allowed recipient. It returns true
        /// whether or not any recipient was allowed, and exceptions propagate.
        /// </summary>
        public static bool SendBodyEmailAsync(EntityEmailAsynchrone entityEmailAsynchrone)
        {
            var ret = true;
			// Inside a request a missing project id is filled with the current one; outside a
			// request it stays null.
			if (!entityEmailAsynchrone.ProjectId.HasValue && HttpContext.Current != null && HttpContext.Current.Request != null)
				entityEmailAsynchrone.ProjectId = BusinessCommon.CurrentProjectId;
			// Sending goes ahead when the value returned by JALTARELEmail() contains the whole To
			// string, or when EmailsEnabled is on for the project (0 when none is known). The test
			// is made before the recipients are split.
			if ((BusinessCommon.JALTARELEmail()).Contains(entityEmailAsynchrone.To) || FeaturesManager.IsEnabled("EmailsEnabled", entityEmailAsynchrone.ProjectId??0))
			{
				try
				{
					var body = string.Empty;
					var subjectPrefix = string.Empty;
					Regex regex;
					if (entityEmailAsynchrone.ProjectId.HasValue)
					{
						var code = entityEmailAsynchrone?.Culture == "fr-FR" ? "" : entityEmailAsynchrone?.Culture;
						subjectPrefix = BusinessConfiguration.GetConfiguration("EmailSubjectPrefix" + code, entityEmailAsynchrone.ProjectId.Value)?.Value;
						body = BusinessConfiguration.GetConfiguration("EmailTemplate" + code, entityEmailAsynchrone.ProjectId.Value)?.Value;
						body = !string.IsNullOrWhiteSpace(body) && body.Contains("%1") ? body.Replace("%1", entityEmailAsynchrone.Body) : entityEmailAsynchrone.Body;
					}
					
					if (string.IsNullOrWhiteSpace(body))
						body = entityEmailAsynchrone.Body;

					// DefaultSplit is a regex pattern carried on the entity. It splits both the
					// recipients and the AUTHORIZED_EMAILS setting.
					regex = new Regex(entityEmailAsynchrone.DefaultSplit);
					string[] destinataireEmails = regex.Split(entityEmailAsynchrone.To);

					//Refactoring V1.11.3-4 - Ajout des emails autorisés
					var authorized = string.IsNullOrWhiteSpace(CfgVar.AUTHORIZED_EMAILS) ? Enumerable.Empty<string>() :  regex.Split(CfgVar.AUTHORIZED_EMAILS.ToLower()).AsEnumerable();

                    // With AUTHORIZED_EMAILS blank, every recipient is sent to; otherwise only
                    // those in the lowercased list. If DefaultSplit splits on ";", To "X;y" with
                    // the list "x" sends only to X.
                    foreach (string to in destinataireEmails)
                    {
						if(!authorized.Any() // si le paramètre n'est pas défini on envoie à tout le monde
						   || authorized.Contains(to.ToLower())) //si le paramètre est défini on fait le check
						{
                            // A space always joins prefix and subject, so a subject sent without a
                            // configured prefix starts with a space.
                            Entities.EntityEmail email = new Entities.EntityEmail
                            {
                                FromAddress = CfgVar.POSTMASTER_EMAIL,
                                FromName = CfgVar.POSTMASTER_NAME,
                                To = to,
                                Subject = subjectPrefix + " " + entityEmailAsynchrone.Subject,
                                Body = body,
                                Parameters = entityEmailAsynchrone.Parameters,
                                Attachment = entityEmailAsynchrone.Attachment,
                                Attachments = entityEmailAsynchrone.Attachments,
                                CustomAttachmentFileName = entityEmailAsynchrone.CustomAttachementFileName,
                                DefaultSplit = entityEmailAsynchrone.DefaultSplit
                            };
							var emailServices = new EmailServices();
							var task = System.Threading.Tasks.Task.Run(() => emailServices.SendAsync(email, true));
							// Inside a request with a known project, the send runs in the
							// background and is not awaited, so true does not reflect delivery.
							// Outside a request, or without a project, each send is waited for.
							if (!entityEmailAsynchrone.ProjectId.HasValue || HttpContext.Current == null)
								task.Wait();
						}
					}
                }
                catch(Exception ex)
				{
					ret = false;
					// The exception is passed on to the caller after ret is set.
					throw ex;
				}
			}
            return ret;
        }

        /// <summary>
        /// Same steps as SendBodyEmailAsync, but with no EmailsEnabled or JALTARELEmail check and
        /// no project taken from the request. Failures go to Elmah and return false instead of
        /// propagating.
        /// </summary>
        public static bool SendBodyEmailAsyncStateless(EntityEmailAsynchrone entityEmailAsynchrone)
        {
			var ret = true;
            try
			{
				var body = string.Empty;
                var subjectPrefix = string.Empty;
                if (entityEmailAsynchrone.ProjectId.HasValue)
                {
                    var code = entityEmailAsynchrone?.Culture == "fr-FR" ? "" : entityEmailAsynchrone?.Culture;
                    subjectPrefix = BusinessConfiguration.GetConfiguration("EmailSubjectPrefix" + code, entityEmailAsynchrone.ProjectId.Value)?.Value;
                    body = BusinessConfiguration.GetConfiguration("EmailTemplate" + code, entityEmailAsynchrone.ProjectId.Value)?.Value;
                    body = !string.IsNullOrWhiteSpace(body) && body.Contains("%1") ? body.Replace("%1", entityEmailAsynchrone.Body) : entityEmailAsynchrone.Body;
                }

                if (string.IsNullOrWhiteSpace(body))
                    body = entityEmailAsynchrone.Body;

                Regex regex = new Regex(entityEmailAsynchrone.DefaultSplit);
				string[] destinataireEmails = regex.Split(entityEmailAsynchrone.To);
				
				//Refactoring V1.11.3-4 - Ajout des emails autorisés
				IEnumerable<string> authorized  = string.IsNullOrWhiteSpace(CfgVar.AUTHORIZED_EMAILS) ? Enumerable.Empty<string>() : regex.Split(CfgVar.AUTHORIZED_EMAILS.ToLower()).AsEnumerable();

				foreach (string to in destinataireEmails)
				{
					if(!authorized.Any() // si le paramètre n'est pas défini on envoie à tout le monde
					   || authorized.Contains(to.ToLower())) //si le paramètre est défini on fait le check
					{
						Entities.EntityEmail email = new Entities.EntityEmail
						{
							FromAddress = CfgVar.POSTMASTER_EMAIL,
							FromName = CfgVar.POSTMASTER_NAME,
							To = to,
							Subject = subjectPrefix + " " + entityEmailAsynchrone.Subject,
							Body = body,
							Parameters = entityEmailAsynchrone.Parameters,
							Attachment = entityEmailAsynchrone.Attachment,
							Attachments = entityEmailAsynchrone.Attachments,
							CustomAttachmentFileName = entityEmailAsynchrone.CustomAttachementFileName,
							DefaultSplit = entityEmailAsynchrone.DefaultSplit
						};
						var emailServices = new EmailServices();
						var task = System.Threading.Tasks.Task.Run(() => emailServices.SendAsync(email, true));
						if (!entityEmailAsynchrone.ProjectId.HasValue || HttpContext.Current == null)
							task.Wait();
					}
				}
			}
            catch (Exception ex)
            {
				ErrorSignal.FromCurrentContext().Raise(ex);
				ret = false;
			}
            return ret;
        }

        /// <summary>
        /// Synchronous send email, used in batch
        /// </summary>
        /// <param name="entityEmailAsynchrone"></param>
        /// <returns></returns>
        public static bool SendEmailSync(EntityEmailAsynchrone entityEmailAsynchrone)
        {
            // Like SendBodyEmailAsync, but every message is waited for. result becomes true only
            // after all recipients are processed, and it stays false when sending is disabled.
            bool result = false;
			if (!entityEmailAsynchrone.ProjectId.HasValue && HttpContext.Current != null && HttpContext.Current.Request != null)
				entityEmailAsynchrone.ProjectId = BusinessCommon.CurrentProjectId;
			if ((BusinessCommon.JALTARELEmail()).Contains(entityEmailAsynchrone.To) || FeaturesManager.IsEnabled("EmailsEnabled", entityEmailAsynchrone.ProjectId??0))
			{
                try
				{
					var body = string.Empty;
					var subjectPrefix = string.Empty;
					Regex regex;
					if (entityEmailAsynchrone.ProjectId.HasValue)
					{
						var code = entityEmailAsynchrone?.Culture == "fr-FR" ? "" : entityEmailAsynchrone?.Culture;
						subjectPrefix = BusinessConfiguration.GetConfiguration("EmailSubjectPrefix" + code, entityEmailAsynchrone.ProjectId.Value)?.Value;
						body = BusinessConfiguration.GetConfiguration("EmailTemplate" + code, entityEmailAsynchrone.ProjectId.Value)?.Value;
						body = !string.IsNullOrWhiteSpace(body) && body.Contains("%1") ? body.Replace("%1", entityEmailAsynchrone.Body) : entityEmailAsynchrone.Body;
					}
					
					if (string.IsNullOrWhiteSpace(body))
						body = entityEmailAsynchrone.Body;
					regex = new Regex(entityEmailAsynchrone.DefaultSplit);
					string[] destinataireEmails = regex.Split(entityEmailAsynchrone.To);
					
					//Refactoring V1.11.3-4 - Ajout des emails autorisés
					IEnumerable<string> authorized  = string.IsNullOrWhiteSpace(CfgVar.AUTHORIZED_EMAILS) ? Enumerable.Empty<string>() : regex.Split(CfgVar.AUTHORIZED_EMAILS.ToLower()).AsEnumerable();

					foreach (string to in destinataireEmails)
					{
						if(!authorized.Any() // si le paramètre n'est pas défini on envoie à tout le monde
						   || authorized.Contains(to.ToLower())) //si le paramètre est défini on fait le check
						{
							Entities.EntityEmail email = new Entities.EntityEmail
							{
								FromAddress = CfgVar.POSTMASTER_EMAIL,
								FromName = CfgVar.POSTMASTER_NAME,
								To = to,
								Subject = subjectPrefix + " " + entityEmailAsynchrone.Subject,
								Body = body,
								Parameters = entityEmailAsynchrone.Parameters,
								Attachment = entityEmailAsynchrone.Attachment,
								Attachments = entityEmailAsynchrone.Attachments,
								CustomAttachmentFileName = entityEmailAsynchrone.CustomAttachementFileName,
								DefaultSplit = entityEmailAsynchrone.DefaultSplit
							};
							var emailServices = new EmailServices();
							var task = System.Threading.Tasks.Task.Run(() => emailServices.SendAsync(email, true));
								task.Wait();
						}
					}
					result = true;
				}
				catch (Exception ex)
				{
					Elmah.ErrorSignal.FromCurrentContext().Raise(ex);
					// Errors are signalled to Elmah and then rethrown as a new Exception that
					// carries only the message.
					throw new Exception(ex.Message);
				}
			}
            return result;
        }

        /// <summary>
        /// Error-report mail with the Elmah sender address, and no layout, prefix, flag or
        /// recipient filter.
        /// </summary>
        internal static bool SendElmahBodyEmail(string to, string subject, string body, string parameters)
		{
			var ret = true;
			try
			{
				var email = new Entities.EntityEmail
				{
					FromAddress = kernel.CfgVar.ELMAH_EMAIL,
					FromName = kernel.CfgVar.ELMAH_EMAIL_NAME,
					To = to,
					Subject = subject,
					Body = body,
					Parameters = parameters
				};
				var emailServices = new EmailServices();
				// The task is started and not awaited, so only failures while starting it reach
				// the catch; true means the send was dispatched.
				var task = System.Threading.Tasks.Task.Run(() => emailServices.SendAsync(email, true));
			}
			catch (Exception ex)
			{
				Elmah.ErrorSignal.FromCurrentContext().Raise(ex);
				ret = false;
			}
			return ret;
		}

		#endregion





		#region Helpers Methods

		/// <summary>
		/// Fills the member and resource tokens that GetTooltipVariables lists. A null text stays
		/// null through the null-conditional chain.
		/// </summary>
		internal static string ReplaceVariables(string text, EntityPMember projectMember, int? resourceId, int? apiConsumer = null)
		{
			// The external id is looked up for the current consumer unless another consumer id is
			// given.
			if (!apiConsumer.HasValue)
				apiConsumer = BusinessCommon.Consumer.ConsumerId;

			text = text?.Replace("%fname%", projectMember.FirstName);
			text = text?.Replace("%lname%", projectMember.LastName);
			text = text?.Replace("%email%", projectMember.Member.EmailCalcultated);
			text = text?.Replace("%extid%", BusinessMember.GetExternalId(projectMember.MemberId, apiConsumer));
			text = text?.Replace("%pmid%", projectMember.PMemberId.ToString());

			if (resourceId != null)
			{
				// A resource id loads the resource and its own project's URL for the link. A null
				// id makes both resource tokens a translated "not defined" text.
				var resource = BusinessResource.Get((int)resourceId, true);
				text = text?.Replace("%resourceurl%", BusinessProject.Get(resource.ProjectId).Url + "/presentation/resource/index/" + resourceId);
				text = text?.Replace("%resourcetitle%", resource.Title);
			}
			else
			{
				text = text?.Replace("%resourceurl%", BusinessResourceManager.GetStaticTranslation("tNotDefined"));
				text = text?.Replace("%resourcetitle%", BusinessResourceManager.GetStaticTranslation("tNotDefined"));
			}

			return text;
		}

		/// <summary>
		/// Help text for template editors, listing the tokens that ReplaceVariables replaces.
		/// </summary>
		public static string GetTooltipVariables()
		{
			return BusinessResourceManager.GetStaticTranslation("tFirstName") + " : %fname%<br/>" +
				   BusinessResourceManager.GetStaticTranslation("tLastName") + " : %lname%<br/>" +
				   BusinessResourceManager.GetStaticTranslation("tEmail") + " : %email%<br/>" +
				   BusinessResourceManager.GetStaticTranslation("tExternalId") + " : %extid%<br/>" +
				   BusinessResourceManager.GetStaticTranslation("tResourceUrl") + " : %resourceurl%<br/>" +
				   BusinessResourceManager.GetStaticTranslation("tResourceTitle") + " : %resourcetitle%<br/>" +
				   BusinessResourceManager.GetStaticTranslation("tInternalId") + " : %pmid%<br/>";
		}

		/// <summary>
		/// Same list without the two resource tokens.
		/// </summary>
		public static string GetNewsletterTooltipVariables()
		{
			return BusinessResourceManager.GetStaticTranslation("tFirstName") + " : %fname%<br/>" +
				   BusinessResourceManager.GetStaticTranslation("tLastName") + " : %lname%<br/>" +
				   BusinessResourceManager.GetStaticTranslation("tEmail") + " : %email%<br/>" +
				   BusinessResourceManager.GetStaticTranslation("tExternalId") + " : %extid%<br/>" +
				   BusinessResourceManager.GetStaticTranslation("tInternalId") + " : %pmid%<br/>";
		}


		#endregion
		#endregion

		#region Datas
		#region Init methods (Create default emails)

        /// <summary>
        /// Creates each default template whose external id the project lacks. The ids are the
        /// values of public fields in constant classes: portal projects use the Portal set, hub
        /// projects the Hub set, and every project also the Common set.
        /// </summary>
        public static void InitializeEmails(int projectId)
        {
            EntityProject project = BusinessProject.Get(projectId);
            // Existing ids are trimmed and gathered once, before the loops. A template created in
            // one loop is not added to them, so an id present in both a kind-specific class and
            // Common is created twice.
            var extIds = GetAll("", project.ProjectId).Select(x => x.ExternalId.Trim());

            //Init Emails
            if (project.Kind == ProjectKind.Portal)
            {
                foreach (FieldInfo field in typeof(BusinessConst.Email.Portal).GetFields())
                {
                    //Test Non existing externalId
                    var externalId = field.GetValue(null).ToString().Trim();
                    // The comparison is exact and case-sensitive after trimming.
                    if (!extIds.Contains(externalId))
                    {
                        SaveFromField(field, project.ProjectId);
                    }
                }
            }

            if (project.Kind == ProjectKind.Hub)
            {
                foreach (FieldInfo field in typeof(BusinessConst.Email.Hub).GetFields())
                {
                    //Test Non existing externalId
                    var externalId = field.GetValue(null).ToString().Trim();
                    if (!extIds.Contains(externalId))
                    {
                        SaveFromField(field, project.ProjectId);
                    }
                }
            }

            foreach (FieldInfo field in typeof(BusinessConst.Email.Common).GetFields())
            {
                //Test Non existing externalId
                var externalId = field.GetValue(null).ToString().Trim();
                if (!extIds.Contains(externalId))
                {
                    SaveFromField(field, project.ProjectId);
                }
            }
        }

		/// <summary>
		/// A new template gets the field name as title and subject and a fixed "Not implemented"
		/// body. The external id keeps the field value untrimmed.
		/// </summary>
		private static void SaveFromField(FieldInfo field, int projectId)
		{
			var externalId = field.GetValue(null).ToString();
			var email = Create(projectId, field.Name, field.Name, "Not implemented", externalId, null);
			if (email != null)
				new TraceLogManager("created", "email", email.Id, new { email.Title, email.ExternalId });
		}
		#endregion

		/// <summary>
		/// Renvoi la liste de tous les emails du projet en cours pour la langue en cours
		/// </summary>
		/// <returns></returns>
		public static List<EntityEmail> GetAll(string lng, int projectId)
		{
			return ServicesEmail.GetAll(lng, projectId);
		}

		/// <summary>
		/// Renvoi un Email
		/// </summary>
		/// <param name="id">id de l'email</param>
		/// <returns></returns>
		public static EntityEmail Get(int id)
		{
			return ServicesEmail.Get(id);
		}

		/// <summary>
		/// Renvoi un Email
		/// </summary>
		/// <param name="projectId">id du project</param>
		/// <param name="extId">External Id de l'email</param>
		/// <returns></returns>
		public static EntityEmail Get(int projectId, string extId, string culture)
		{
			// The external id is trimmed before the lookup; the culture is passed through
			// unchanged.
			return ServicesEmail.Get(projectId, extId?.Trim(), culture);
		}

		/// <summary>
		/// Indique si un autre email du projet en cours porte déjà cet External Id
		/// </summary>
		/// <param name="id">id de l'email</param>
		/// <param name="externalId">External Id de l'email</param>
		/// <returns></returns>
		public static bool Exist(int id, string externalId)
		{
			// Looks in the current project with no culture. It returns true only when a template
			// with this external id exists under a different id, so an email never clashes with
			// itself.
			EntityEmail email = BusinessEmail.Get(BusinessCommon.CurrentProjectId, externalId, null);
			if (email != null && email.Id != id)
				return true;

			return false;
		}

		/// <summary>
		/// Création d'un Email
		/// </summary>
		/// <returns></returns>
		public static EntityEmail Create(int projectId, string title, string subject, string body, string extId, string infos)
		{
			return ServicesEmail.Create(projectId, title, subject, body, extId, infos);
		}

		/// <summary>
		/// Enregistrement de l'editor
		/// </summary>
		/// <returns>true:OK/false:KO</returns>
		public static EntityEmail Save(EditorForEmail editor, HttpRequestBase request)
		{
			if (editor != null)
			{
				// is create ?
				bool create = ((editor.Email == null) || (editor.Email.Id == 0));

				if (create)
				{
                    // Create stores the values as given; the fields below are then set again and
                    // saved through Update.
                    editor.Email = Create(BusinessCommon.CurrentProjectId, editor.Title?.Value, editor.Subject?.Value,editor.Body?.Value, editor.ExternalId?.Value, editor.Informations?.Value);
                }
				else
					editor.Email = BusinessEmail.Get(editor.Email.Id);

				editor.Email.Title = editor.Title?.Value;
				editor.Email.Subject = editor.Subject?.Value;
				editor.Email.Body = editor.Body?.Value;

				// Visibility, informations, context and external id change only for users with
				// HasJALTARELRight. A blank external id keeps the stored one.
				if ((editor.Visible != null) && (BusinessCommon.HasJALTARELRight()))
					editor.Email.Visible = editor.Visible.Value;

				if (BusinessCommon.HasJALTARELRight())
				{
					editor.Email.Informations = editor.Informations?.Value;
					editor.Email.Context = editor.Context?.Value;

					if(!string.IsNullOrWhiteSpace(editor.ExternalId?.Value?.Trim()))
						editor.Email.ExternalId = editor.ExternalId?.Value;
				}

                // Update Entity
                BusinessEmail.Update(editor.Email);

				//Sauvegarde des traductions
				BusinessTranslations.Save(request,
					(lng, value) => BusinessEmail.AddSubjectTranslation(lng, value, editor.Email.Id),
					(lng, value) => BusinessEmail.AddBodyTranslation(lng, value, editor.Email.Id));

				// TraceLog
				if (create)
					new TraceLogManager("created", "email", editor.Email.Id, new { editor.Email.Title, editor.Email.ExternalId });
				else
					new TraceLogManager("updated", "email", editor.Email.Id, new { editor.Email.Title, editor.Email.ExternalId });
            }

            // Returns null when editor is null, otherwise the saved entity. Subject and body
            // translations are saved from the request before the trace is written.
            return editor?.Email;
        }

        public static int Update(EntityEmail email)
        {
            return ServicesEmail.Update(email);
        }

		/// <summary>
		/// Suppression d'un Email
		/// </summary>
		/// <param name="id">id de l'email</param>
		/// <returns></returns>
		public static bool Delete(int id)
		{
			// The email is fetched before deletion so the trace entry can carry its title.
			EntityEmail email = BusinessEmail.Get(id);
			var result = ServicesEmail.Delete(id);
			if (result)
				new TraceLogManager("deleted", "email", email.Id, new { email.Title });

			return result;
		}

        #region Methods Apply Translations during Sends
        public static string GetTranslatedSubject(string Lng, int id)
        {
            return ServicesEmail.GetTranslatedSubject(Lng, id);
        }

        public static string GetTranslatedBody(string Lng, int id)
        {
            return ServicesEmail.GetTranslatedBody(Lng, id);
        }
        #endregion

        #region Translations
        //Add
        public static int AddSubjectTranslation(string Lng, string SubjectTranslation, int id)
        {
            return ServicesEmail.AddSubjectTranslation(Lng, SubjectTranslation, id);
        }

        public static int AddBodyTranslation(string Lng, string BodyTranslation, int id)
        {
            return ServicesEmail.AddBodyTranslation(Lng, BodyTranslation, id);
        }
        #endregion
        #endregion

        #region TestEmail

        /// <summary>
        /// Envoi l'email à l'utilisateur en cours avec les données remplacées par les valeurs courantes
        /// </summary>
        /// <param name="id"></param>
        public static void SendTestEmail(int id, EntityPMember projectMember)
		{
			var email = BusinessEmail.Get(id);
			if (email != null)
			{
				// Uses the current culture's translations, falling back to the base subject and
				// body when they are blank. Parameters is null, so only the raw template text is
				// sent.
				string title = BusinessEmail.GetTranslatedSubject(BusinessCommon.CurrentCulture, email.Id);
				string body = BusinessEmail.GetTranslatedBody(BusinessCommon.CurrentCulture, email.Id);

				// ON force la traduction
				bool isSent = BusinessEmail.SendBodyEmailAsync(new EntityEmailAsynchrone
				{
					To = projectMember.Member.EmailCalcultated,
					Subject = !string.IsNullOrWhiteSpace(title) ? title : email.Subject,
					Body = !string.IsNullOrWhiteSpace(body) ? body : email.Body,
					Parameters = null,
					Culture = BusinessCommon.CurrentCulture
				});

				// A trace entry is written only when the send reports success.
				if (isSent)
					new TraceLogManager("tested", "email", email.Id, new { email.Title });
			}
		}
        #endregion
    }
}
