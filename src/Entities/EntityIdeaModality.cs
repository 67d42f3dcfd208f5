/*
 * Holds raw data, generated HTML, a template and an author for a resource. The parameterless
 * constructor leaves every field at its default. The other constructor sets only IdeaId, RawData,
 * GeneratedHtml, TemplateId and AuthorId, so VersionId stays 0 and CreationDate stays
 * DateTime.MinValue until something else assigns them.
 */
using System;

namespace Entities
{
    /// <summary>One saved version of a resource's modality content.</summary>
    public class EntityIdeaModality
    {
        public EntityIdeaModality()
        {
        }

        public EntityIdeaModality(int ideaId, string rawData, string generatedHtml, int templateId, int authorId)
        {
            IdeaId = ideaId;
            RawData = rawData;
            GeneratedHtml = generatedHtml;
            TemplateId = templateId;
            AuthorId = authorId;
        }

        public int VersionId { get; set; }
        public int IdeaId { get; set; }
        public string RawData { get; set; }
        public string GeneratedHtml { get; set; }
        public int TemplateId { get; set; }
        public int AuthorId { get; set; }
        public DateTime CreationDate { get; set; }
    }
}
