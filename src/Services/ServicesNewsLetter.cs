/*
 * Manages NewsLetter rows, each optionally tied to a mail action made by ServicesEmpAction and to
 * an EMP plannification that is found or created per object. Create makes the action first so its
 * id can be stored with the newsletter, then inserts the newsletter and reads it back. Delete
 * removes the newsletter's components before the newsletter itself, and GetEnabledActions turns
 * active, unexpired newsletters into their action entities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Entities;

namespace Services
{
    /// <summary>
    /// Newsletters: a mail action of the newsletter plannification (EMP) with its periodicity (NewsLetter).
    /// </summary>
    public static class ServicesNewsLetter
    {
        /// <summary>
        /// Columns are aliased to the entity's snake-case names, e.g. newsletter_id as
        /// news_letter_id, so Db can map them.
        /// </summary>
        const string Select = "select n.newsletter_id as news_letter_id, n.action_id, n.project_id, n.ext_id, n.periodicity, n.period_date, n.is_active, n.end_date from NewsLetter n ";

        public static EntityNewsLetter Get(int newsLetterId) => Db.First<EntityNewsLetter>(Select + "where n.newsletter_id = @newsLetterId", new { newsLetterId });

        public static EntityNewsLetter GetByExtId(string extId) => Db.First<EntityNewsLetter>(Select + "where n.ext_id = @extId", new { extId });

        public static IEnumerable<EntityNewsLetter> GetNewsLetterTree(int projectId) =>
            Db.Query<EntityNewsLetter>(Select + "where n.project_id = @projectId order by n.newsletter_id", new { projectId });

        /// <summary>The id of the newsletter plannification of the object, created when missing.</summary>
        public static int GetNewsLetterPlannification(int projectId, int projectMemberId, int objectId)
        {
            // The project's plannifications are searched for one of type "newsletter" on this
            // object; one is created only when none matches, so repeated calls return the same id.
            var plan = ServicesEmpPlannification.GetAllPlannifications(projectId).FirstOrDefault(x => x.ObjectType == "newsletter" && x.ObjectId == objectId)
                ?? ServicesEmpPlannification.Create(objectId, "newsletter", "NewsLetter", string.Empty, projectMemberId, projectId, true);
            return plan.PlannificationId;
        }

        /// <summary>Creates the mail action of the newsletter, then the newsletter itself.</summary>
        public static EntityNewsLetter Create(int plannificationId, int condDelta, string destId, string label, string description, string subject, string body,
            int authorId, int projectId, int? parentSystemId, string periodicity, DateTime periodDate, bool isActive, bool withAction, DateTime endDate)
        {
            // actionId stays null when withAction is false and that null is stored in action_id;
            // GetEnabledActions skips such newsletters.
            int? actionId = null;
            if (withAction)
                actionId = ServicesEmpAction.Create(plannificationId, condDelta, destId, label, description, subject, body, authorId, projectId, parentSystemId).ActionId;
            var id = Db.Scalar<int>("insert into NewsLetter (action_id, project_id, periodicity, period_date, is_active, end_date) values " +
                "(@actionId, @projectId, @periodicity, @periodDate, @isActive, @endDate) returning newsletter_id",
                new { actionId, projectId, periodicity, periodDate, isActive, endDate });
            // Reading the row back returns what was stored, including columns such as ext_id that
            // the insert leaves unset.
            return Get(id);
        }

        /// <summary>
        /// action_id, project_id and end_date are not written here; only ext id, periodicity,
        /// period date and the active flag change.
        /// </summary>
        public static int Update(EntityNewsLetter newsLetter) =>
            Db.Execute("update NewsLetter set ext_id = @ExtId, periodicity = @Periodicity, period_date = @PeriodDate, is_active = @IsActive where newsletter_id = @NewsLetterId",
                newsLetter);

        /// <summary>Deletes the newsletter and its components; returns 1 when it was deleted.</summary>
        public static int Delete(int newsLetterId)
        {
            // Components go first so none is left pointing at a deleted newsletter.
            Db.Execute("delete from NewsLetterCompo where newsletter_id = @newsLetterId", new { newsLetterId });
            // Returns the number of newsletter rows deleted, so 0 for an unknown id.
            return Db.Execute("delete from NewsLetter where newsletter_id = @newsLetterId", new { newsLetterId });
        }

        /// <summary>The mail actions of the active newsletters.</summary>
        public static IEnumerable<EntityEmpAction> GetEnabledActions() =>
            Db.Query<int>("select action_id from NewsLetter where is_active and action_id is not null and (end_date is null or end_date > now())")
                .Select(id => ServicesEmpAction.Get(id)).Where(x => x != null).ToList();
    }
}
