/*
 * What an email about a document needs: the ids of the document, member and resource, the culture,
 * the template, event data, the recipient, whether admins get it, and the dates and names of the
 * trainee and training.
 */
namespace Entities
{
    public class EntityEmailDocument
    {
        public int DocumentId { get; set; }
        public int ProjectMemberId { get; set; }
        public int RessourceId { get; set; }
        public string Culture { get; set; }
        public EntityEmail EmailTemplate { get; set; }
        public string EventEmail { get; set; }
        public string EventsData { get; set; }
        public string MailTo { get; set; }
        public bool ToAdmin { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public string TraineeName { get; set; }
        public string TrainingName { get; set; }
    }
}
