/*
 * Reads, creates and updates beans of the SpocBean table as SpocBeanRow, with the author's name
 * and email joined in through ProjectMember and Member. Create inserts a bean and then reads it
 * back through the shared Select. ServicesSpocSection also uses that Select to list a section's
 * beans.
 */
namespace Services
{
    /// <summary>
    /// Beans (steps) of spoc sections.
    /// </summary>
    public static class ServicesSpocBean
    {
        /// <summary>
        /// The left joins keep a bean whose author_id matches no project member, with null author
        /// fields. A null quiz_id comes back as 0.
        /// </summary>
        internal const string Select =
            "select b.bean_id, b.section_id, b.author_id, m.fname as author_fname, m.lname as author_lname, m.email as author_email, b.title, b.introduction, " +
            "b.illustration, b.custom_parameter, b.position, b.duration, coalesce(b.quiz_id, 0) as quiz_id, b.idea_id, b.display_community_link, b.is_synchronous, " +
            "b.is_mission, b.validation_next, b.created_from_idea, b.cdate as creation_date, b.mdate as last_modification_date, " +
            "b.creation_age, b.last_modification_age from SpocBean b left join ProjectMember pm on pm.pm_id = b.author_id left join Member m on m.member_id = pm.member_id";

        public static SpocBeanRow Create(int sectionId, int authorId, string title)
        {
            // The new bean takes the position one past the highest in its section. An empty
            // section gives 1, and a section with positions 1 to 3 gives 4.
            var id = Db.Scalar<int>("insert into SpocBean (section_id, author_id, title, position) values (@sectionId, @authorId, @title, " +
                "(select coalesce(max(position), 0) + 1 from SpocBean where section_id = @sectionId)) returning bean_id", new { sectionId, authorId, title });
            return Db.First<SpocBeanRow>(Select + " where b.bean_id = @id", new { id });
        }

        /// <summary>
        /// Writes back every editable column except section and author, dates and position
        /// included. A QuizId of 0 is stored as null, which undoes the coalesce in Select.
        /// </summary>
        public static void Update(SpocBeanRow bean) =>
            Db.Execute("update SpocBean set title = @Title, introduction = @Introduction, illustration = @Illustration, custom_parameter = @CustomParameter, " +
                "position = @Position, duration = @Duration, quiz_id = nullif(@QuizId, 0), idea_id = @IdeaId, display_community_link = @DisplayCommunityLink, " +
                "is_synchronous = @IsSynchronous, is_mission = @IsMission, validation_next = @ValidationNext, created_from_idea = @CreatedFromIdea, " +
                "cdate = @CreationDate, creation_age = @CreationAge, mdate = @LastModificationDate, last_modification_age = @LastModificationAge where bean_id = @BeanId",
                bean);
    }
}
