using System.Collections.Generic;
using System.Linq;
using Entities;

namespace Services
{
    /// <summary>
    /// The queue of animation plan mails (table EMP_LogMail): state 0 waits to be sent, 1 is sent.
    /// </summary>
    public static class ServiceEmpLogMail
    {
        internal const string Select =
            "select id as log_mail_id, action_id, plannification_id, subject, body, usermail, project_id, session_id, state, cdate as creation_date, send_date from EMP_LogMail ";

        /// <summary>
        /// The last mail logged for the action.
        /// </summary>
        public static EntityEmpLogMail Get(int actionId)
        {
            return Db.First<EntityEmpLogMail>(Select + "where action_id = @actionId order by cdate desc, id desc", new { actionId });
        }

        public static EntityEmpLogMail Create(int actionId, int plannificationId, string subject, string body, string usermail, int projectId, int? sessionId = null)
        {
            int id = Db.Scalar<int>("insert into EMP_LogMail (action_id, plannification_id, subject, body, usermail, project_id, session_id, state) " +
                "values (@actionId, @plannificationId, @subject, @body, @usermail, @projectId, @sessionId, 0) returning id",
                new { actionId, plannificationId, subject, body, usermail, projectId, sessionId });
            return Db.First<EntityEmpLogMail>(Select + "where id = @id", new { id });
        }

        /// <summary>
        /// Marks the mails of the comma-separated id list as sent; returns the number of rows changed.
        /// </summary>
        public static int SetStateAsSended(string id)
        {
            var ids = (id ?? string.Empty).Split(',').Select(x => int.TryParse(x.Trim(), out int v) ? v : 0).Where(x => x > 0).ToArray();
            return Db.Execute("update EMP_LogMail set state = 1, send_date = now() where id = any(@ids)", new { ids });
        }

        public static int CountRemaining()
        {
            return Db.Scalar<int>("select count(*)::int from EMP_LogMail where state = 0");
        }

        public static IEnumerable<EntityEmpLogMail> GetMailsToSend()
        {
            return Db.Query<EntityEmpLogMail>(Select + "where state = 0 order by cdate, id");
        }
    }
}
