/*
 * Runs two sending passes in a fixed order, first the queued animation plan mails and then the
 * evaluation mails, both writing into one sub-log that is returned to the caller. Each pass counts
 * what it sent and logs the total at its end. Nothing is recorded for a send that fails, so that
 * item is tried again on the next run.
 */
using System;
using System.Linq;
using Entities;
using kernel;
using kernel.Enums;

namespace Business.Batch.Tasks
{
    /// <summary>
    /// Sends the queued animation plan mails, then the evaluation mails whose time has come.
    /// </summary>
    public static class TaskSendPreparedAndEvaluationEmail
    {
        public static BatchLog Execute(BatchLog log)
        {
            log.AddSubRepositoryLog("TaskSendPreparedAndEvaluationEmail");
            SendPrepared(log);
            SendEvaluations(log);
            return log;
        }

        /// <summary>Each queued mail that is sent is marked as sent; a failed one stays queued for the next run.</summary>
        static void SendPrepared(BatchLog log)
        {
            int sent = 0;
            // The queue is read into a list before the loop, so marking mails as sent inside the
            // loop does not change what is being enumerated.
            foreach (var mail in BusinessAnimationPlanLogMail.GetMailsToSend().ToList())
            {
                try
                {
                    if (BusinessEmail.SendBodyEmailAsyncBatch(new EntityEmailAsynchrone { To = mail.UserMail, Subject = mail.Subject, Body = mail.Body, ProjectId = mail.ProjectId }))
                    {
                        BusinessAnimationPlanLogMail.SetStateAsSended(mail.LogMailId.ToString());
                        sent++;
                    }
                    else
                    {
                        log.Append("mail " + mail.LogMailId + " to " + mail.UserMail + " not sent", LogLevel.Warning);
                    }
                }
                catch (Exception e)
                {
                    // The catch wraps one mail, so an exception is logged and the loop goes on to
                    // the next mail.
                    log.Catch(e, "mail " + mail.LogMailId);
                }
            }
            log.Append(sent + " prepared mails sent, " + BusinessAnimationPlanLogMail.CountRemaining() + " remaining");
        }

        /// <summary>
        /// Mails once each subscribed member who may answer an evaluation and has not been mailed for it yet;
        /// a delayed evaluation waits its number of days after the end of the session or the member's last status change.
        /// </summary>
        static void SendEvaluations(BatchLog log)
        {
            int sent = 0;
            foreach (var evaluation in BusinessEvaluationInResource.GetAll())
            {
                try
                {
                    // Evaluations with a MessageId belong to a session; the others are tied to a
                    // resource through IdeaId.
                    var session = evaluation.MessageId.HasValue ? BusinessEvent.Get(evaluation.MessageId.Value) : null;
                    foreach (var projectMemberId in BusinessEvaluationInResource.GetSubscriptions(evaluation))
                    {
                        // An existing evaluation email record for this member is what keeps the
                        // member from being mailed twice.
                        if (BusinessEvaluationEmails.EvaluationGetEmailByEvaluationInResourceIdAndProjectMemberId(evaluation.Id, projectMemberId) != null
                            || !BusinessEvaluationInResource.MemberHasAccess(evaluation.Id, projectMemberId))
                        {
                            continue;
                        }
                        if (evaluation.DelayDay.HasValue)
                        {
                            // The delay counts from the session's end, or else from the member's
                            // assignment status date, or else from now. For example, with DelayDay
                            // 3 and a session ending on day 10, the member is mailed from day 13
                            // on.
                            var from = session != null ? session.EndDate : BusinessAssignedResource.Get(projectMemberId, evaluation.IdeaId.Value)?.StatusDate ?? DateTime.Now;
                            if (from.AddDays(evaluation.DelayDay.Value) > DateTime.Now)
                            {
                                continue;
                            }
                        }
                        var title = session != null ? session.Title : BusinessResource.Get(evaluation.IdeaId.Value, true)?.Title;
                        var link = CfgVar.DOMAIN + "presentation/evaluation/index?id=" + evaluation.Id;
                        // The mail takes title and link joined by ";", so any ";" in the title is
                        // turned into "," to keep the two parts apart.
                        if (BusinessEmail.SendEvaluationEmail(projectMemberId, (title ?? string.Empty).Replace(";", ",") + ";" + link))
                        {
                            BusinessEvaluationEmails.Save(new EntityEvaluationEmails { EvaluationInResourceId = evaluation.Id, ProjectMemberId = projectMemberId });
                            sent++;
                        }
                    }
                }
                catch (Exception e)
                {
                    // An exception here stops the remaining members of this evaluation but not the
                    // evaluations after it.
                    log.Catch(e, "evaluation " + evaluation.Id);
                }
            }
            log.Append(sent + " evaluation mails sent");
        }
    }
}
