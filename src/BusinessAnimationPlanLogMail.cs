using Entities;
using Services;
using System;
using System.Collections.Generic;

namespace Business
{
    /// <summary>
    /// Queues animation-plan mails as log rows that are later read by GetMailsToSend and marked as
    /// sent.
    /// </summary>
    public class BusinessAnimationPlanLogMail
    {
		/// <summary>
		/// Gets the specified action id.
		/// </summary>
		/// <param name="actionId">The action id.</param>
		/// <returns>EntityEmpLogMail.</returns>
		public static EntityEmpLogMail Get(int actionId)
		{
			return ServiceEmpLogMail.Get(actionId);
		}

		/// <summary>
		/// Creates the specified p action id.
		/// </summary>
		/// <param name="pActionId">The p action id.</param>
		/// <param name="pPlannificationId">The p plannification id.</param>
		/// <param name="pSubject">The p subject.</param>
		/// <param name="pBody">The p body.</param>
		/// <param name="pUsermail">The p usermail.</param>
		/// <param name="pProjectId">The p project id.</param>
		/// <param name="sessionId">The p session id.</param>
		/// <returns>EntityEmpLogMail.</returns>
		public static EntityEmpLogMail Create(int pActionId, int pPlannificationId, string pSubject, string pBody, string pUsermail, int pProjectId, int? sessionId = null)
		{
			return ServiceEmpLogMail.Create(pActionId, pPlannificationId, pSubject, pBody, pUsermail, pProjectId, sessionId);
		}

		/// <summary>
		/// Sets the state as sended.
		/// </summary>
		/// <param name="id">The id.</param>
		/// <returns>System.Int32.</returns>
		public static int SetStateAsSended(string id)
		{
			return ServiceEmpLogMail.SetStateAsSended(id);
		}

		/// <summary>
		/// Prepares the email.
		/// </summary>
		/// <param name="actionId">The action id.</param>
		/// <param name="plannificationId">The plannification id.</param>
		/// <param name="projectMemberId">The project member id.</param>
		/// <param name="prepareLog">if set to <c>true</c> [prepare log].</param>
		/// <param name="sessionId">The session id.</param>
		public static void PrepareEmail(int actionId, int plannificationId, int projectMemberId, bool prepareLog, int? sessionId = null)
		{
			// Builds one queued mail for a recipient; disabled members get nothing, and no row is
			// written for them.
			EntityPMember recipient = BusinessProjectMember.Get(projectMemberId);

			if (recipient.IsDisabled == false)
			{
				var plannification = BusinessAnimationPlan.Get(plannificationId);
				EntityEmpAction action = BusinessAction.Get(actionId);
				var subject = action.Subject;
				var body = action.Body;


				// GET action multi language
				if (string.IsNullOrWhiteSpace(recipient.Culture) == false)
				{
					// A translation is used only when it is non-blank; otherwise the action's
					// default subject or body stays.
					var translatedSubject = BusinessAction.GetTranslatedSubject(recipient.Culture, actionId);
					var translatedBody = BusinessAction.GetTranslatedBody(recipient.Culture, actionId);
					subject = string.IsNullOrWhiteSpace(translatedSubject) ? action.Subject : translatedSubject;
					body = string.IsNullOrWhiteSpace(translatedBody) ? action.Body : translatedBody;
				}

				// Variables are replaced only for plans on an "idea" object, using the plan's
				// object id as context.
				if (plannification.ObjectType == "idea")
				{
					// Si l'animation mail concerne une idée ou projet, on remplace les variables parce que tout les membres du projet sont concerné
					subject = BusinessEmail.ReplaceVariables(subject, recipient, plannification.ObjectId, 1);
					body = BusinessEmail.ReplaceVariables(body, recipient, plannification.ObjectId, 1);
				}

				// The mail is logged under the action's project and the recipient's computed
				// e-mail address.
				Create(actionId, plannificationId, subject,
					body, recipient.Member.EmailCalcultated, action.ProjectId, sessionId);
			}
		}

		/// <summary>
		/// Counts the remaining.
		/// </summary>
		/// <returns>System.Int32.</returns>
		public static int CountRemaining()
		{
			return ServiceEmpLogMail.CountRemaining();
		}

		/// <summary>
		/// Gets the mails to send.
		/// </summary>
		/// <returns>IEnumerable&lt;EntityEmpLogMail&gt;.</returns>
		public static IEnumerable<EntityEmpLogMail> GetMailsToSend()
		{
			return ServiceEmpLogMail.GetMailsToSend();
		}
	}
}
