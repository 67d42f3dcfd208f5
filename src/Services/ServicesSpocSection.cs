/*
 * Data access for spoc sections: the section row with its author's name and email, the beans and
 * knowledges it holds, and its opening dates for a session. Create places the new section last in
 * its spoc and reads it back through Get. GetBeans reuses ServicesSpocBean's select. Section and
 * knowledge queries left join ProjectMember and Member, so rows whose author is missing still come
 * back, with null author fields.
 */
using System.Collections.Generic;
using System.Data;
using Entities;

namespace Services
{
    /// <summary>
    /// Sections of spocs, with their beans, knowledges (objectives) and opening dates per session.
    /// </summary>
    public static class ServicesSpocSection
    {
        internal const string Select =
            "select s.section_id, s.spoc_id, s.title, s.description, s.position, s.author_id, m.fname as author_fname, m.lname as author_lname, " +
            "m.email as author_email, s.illustration, s.cdate as creation_date, s.creation_age, s.mdate as last_modification_date, s.last_modification_age " +
            "from SpocSection s left join ProjectMember pm on pm.pm_id = s.author_id left join Member m on m.member_id = pm.member_id";

        public static EntitySpocSection Get(int sectionId) => Db.First<EntitySpocSection>(Select + " where s.section_id = @sectionId", new { sectionId });

        public static EntitySpocSection Create(int spocId, string title, int authorId)
        {
            // The position is one past the spoc's highest section, or 1 for a spoc with no
            // sections yet, computed by a subquery inside the insert.
            var id = Db.Scalar<int>("insert into SpocSection (spoc_id, title, author_id, position) values (@spocId, @title, @authorId, " +
                "(select coalesce(max(position), 0) + 1 from SpocSection where spoc_id = @spocId)) returning section_id", new { spocId, title, authorId });
            return Get(id);
        }

        /// <summary>
        /// Only the listed properties are passed, so spoc_id is never changed here, and the dates
        /// are written exactly as given.
        /// </summary>
        public static void Update(EntitySpocSection section) =>
            Db.Execute("update SpocSection set title = @Title, description = @Description, position = @Position, author_id = @AuthorId, illustration = @Illustration, " +
                "cdate = @CreationDate, creation_age = @CreationAge, mdate = @LastModificationDate, last_modification_age = @LastModificationAge where section_id = @SectionId",
                new
                {
                    section.Title,
                    section.Description,
                    section.Position,
                    section.AuthorId,
                    section.Illustration,
                    section.CreationDate,
                    section.CreationAge,
                    section.LastModificationDate,
                    section.LastModificationAge,
                    section.SectionId
                });

        /// <summary>
        /// Beans are ordered by position, and bean_id breaks ties, so two beans sharing a position
        /// still come back in a fixed order.
        /// </summary>
        public static List<SpocBeanRow> GetBeans(int sectionId) =>
            Db.Query<SpocBeanRow>(ServicesSpocBean.Select + " where b.section_id = @sectionId order by b.position, b.bean_id", new { sectionId });

        /// <summary>
        /// Uses the same author joins as Select, applied to SpocKnowledge. Results are ordered by
        /// knowledge_id, since no position is selected.
        /// </summary>
        public static List<SpocKnowledgeRow> GetKnowledges(int sectionId) =>
            Db.Query<SpocKnowledgeRow>(
                "select k.knowledge_id, k.section_id, k.author_id, m.fname as author_fname, m.lname as author_lname, m.email as author_email, k.title, k.illustration, " +
                "k.cdate as creation_date, k.creation_age, k.mdate as last_modification_date, k.last_modification_age from SpocKnowledge k " +
                "left join ProjectMember pm on pm.pm_id = k.author_id left join Member m on m.member_id = pm.member_id where k.section_id = @sectionId order by k.knowledge_id",
                new { sectionId });

        /// <summary>Opening dates of the section for the session: table "Result" with date_from and date_to.</summary>
        public static DataSet IsAvailable(int sectionId, int sessionId) =>
            DataSetQuery.Fill("select date_from, date_to from SpocSectionAvailability where section_id = @sectionId and session_id = @sessionId", new { sectionId, sessionId });
    }
}
