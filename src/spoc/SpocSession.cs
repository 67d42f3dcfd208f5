using Services;

namespace spoc
{
    /// <summary>
    /// A session (promotion) of a spoc: registrations of project members (rows of EventRegistration).
    /// </summary>
    public class SpocSession
    {
        public int SessionId { get; set; }

        public SpocSession(int sessionId)
        {
            SessionId = sessionId;
        }

        /// <summary>
        /// Registers the member (ACCEPTED when accepted, PENDING otherwise) on behalf of the inviter, or updates the
        /// existing registration; mandatory stays as it was when null. Returns the number of registrations written.
        /// </summary>
        public int RegisterSession(int projectMemberId, bool accepted, int inviterId, bool? mandatory)
        {
            var values = new { SessionId, projectMemberId, status = accepted ? "ACCEPTED" : "PENDING", inviterId, mandatory };
            int count = Db.Execute("update EventRegistration set status = @status, assigner_id = @inviterId, mandatory = coalesce(@mandatory, mandatory), udate = now() "
                + "where message_id = @SessionId and pm_id = @projectMemberId", values);
            if (count == 0)
            {
                count = Db.Execute("insert into EventRegistration (message_id, pm_id, status, assigner_id, mandatory) values (@SessionId, @projectMemberId, @status, @inviterId, @mandatory)",
                    values);
            }
            return count;
        }
    }
}
