/*
 * A reusable email template with an external id, label, description, subject and body.
 */
namespace Entities
{
    public class EntityEmpTemplate
    {
        public int TemplateId { get; set; }
        public string ExtId { get; set; }
        public string Label { get; set; }
        public string Description { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
    }
}
