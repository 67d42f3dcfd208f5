/*
 * A record of one mail sent by a plan action to a user's address, with its subject and body;
 * SessionId may be null.
 */
namespace Entities
{
    public class EntityEmpLogMail
    {
        public int LogMailId { get; set; }
        public int ActionId { get; set; }
        public int PlannificationId { get; set; }
        public int ProjectId { get; set; }
        public int? SessionId { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public string UserMail { get; set; }
    }
}
