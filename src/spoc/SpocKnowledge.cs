/*
 * Inserts and updates rows of SpocKnowledge through Db. Create adds a row and fills the object's
 * id, section, author and title from what it wrote. Update then writes the editable columns of the
 * row whose id is KnowledgeId, so it needs that id, either from Create or set by the caller.
 */
using System;
using Services;

namespace spoc
{
    /// <summary>
    /// A learning objective of a spoc section (row of SpocKnowledge). The author's names and e-mail are read from the author.
    /// </summary>
    public class SpocKnowledge
    {
        public int KnowledgeId { get; set; }
        public int SectionId { get; set; }
        public int AuthorId { get; set; }
        public string Title { get; set; }
        public string AuthorEmail { get; set; }
        public string AuthorFName { get; set; }
        public string AuthorLName { get; set; }
        public string Illustration { get; set; }
        public DateTime CreationDate { get; set; }
        public string CreationAge { get; set; }
        public DateTime LastModificationDate { get; set; }
        public string LastModificationAge { get; set; }

        public int Create(int sectionId, int authorId, string title)
        {
            // The new id comes back through the insert's returning clause; it is both kept in
            // KnowledgeId and returned to the caller.
            KnowledgeId = Db.Scalar<int>("insert into SpocKnowledge (section_id, author_id, title) values (@sectionId, @authorId, @title) returning knowledge_id",
                new { sectionId, authorId, title });
            SectionId = sectionId;
            AuthorId = authorId;
            Title = title;
            return KnowledgeId;
        }

        public void Update()
        {
            // A date left at default(DateTime), as it is right after Create, is written as the
            // current local time, so the first Update stamps both cdate and mdate. The age strings
            // are written exactly as they are held.
            Db.Execute("update SpocKnowledge set title = @Title, illustration = @Illustration, cdate = @Created, creation_age = @CreationAge, "
                + "mdate = @Modified, last_modification_age = @LastModificationAge where knowledge_id = @KnowledgeId",
                new
                {
                    Title, Illustration, Created = CreationDate == default(DateTime) ? DateTime.Now : CreationDate, CreationAge,
                    Modified = LastModificationDate == default(DateTime) ? DateTime.Now : LastModificationDate, LastModificationAge, KnowledgeId
                });
        }
    }
}
