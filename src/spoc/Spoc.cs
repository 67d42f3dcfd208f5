using System.Collections.Generic;
using System.Data;
using kernel;
using Services;

namespace spoc
{
    /// <summary>
    /// A spoc (learning path): an idea with a Spoc row holding its designer list, goals and illustration.
    /// Its id is the id of its idea.
    /// </summary>
    public class Spoc
    {
        public int SpocId { get; set; }
        public int IdeaId { get; set; }
        public int ProjectId { get; set; }
        public int AuthorId { get; set; }
        public string Title { get; set; }
        public string Illustration { get; set; }
        public string InfoGoal { get; set; }
        public string InfoStudent { get; set; }
        public int DesignerListId { get; set; }

        public Spoc()
        {
        }

        public Spoc(int ideaId)
        {
            Load(ideaId);
        }

        void Load(int ideaId)
        {
            var row = Db.First<Spoc>("select s.idea_id as spoc_id, s.idea_id, i.project_id, i.author_id, i.title, coalesce(s.illustration, i.illustration) as illustration, "
                + "s.info_goal, s.info_student, coalesce(s.designer_list_id, 0) as designer_list_id from Spoc s join Idea i on i.idea_id = s.idea_id where s.idea_id = @ideaId",
                new { ideaId });
            if (row != null)
            {
                SpocId = row.SpocId;
                IdeaId = row.IdeaId;
                ProjectId = row.ProjectId;
                AuthorId = row.AuthorId;
                Title = row.Title;
                Illustration = row.Illustration;
                InfoGoal = row.InfoGoal;
                InfoStudent = row.InfoStudent;
                DesignerListId = row.DesignerListId;
            }
        }

        /// <summary>Makes the idea a spoc (kept when it is one already) and loads it; withDesignerList gives it a designer list holding its author.</summary>
        public void CreateFromIdea(int ideaId, bool withDesignerList)
        {
            Db.Execute("insert into Spoc (idea_id) values (@ideaId) on conflict (idea_id) do nothing", new { ideaId });
            Load(ideaId);
            if (withDesignerList)
            {
                AddDesigner(AuthorId);
            }
        }

        /// <summary>Saves the spoc's goals, illustration and designer list, and the title of its idea.</summary>
        public void Update()
        {
            Db.Execute("update Spoc set info_goal = @InfoGoal, info_student = @InfoStudent, illustration = @Illustration, designer_list_id = nullif(@DesignerListId, 0) "
                + "where idea_id = @IdeaId", new { InfoGoal, InfoStudent, Illustration, DesignerListId, IdeaId });
            Db.Execute("update Idea set title = @Title where idea_id = @IdeaId", new { Title, IdeaId });
        }

        /// <summary>Adds the project member to the designers, creating the designer list when the spoc has none.</summary>
        public void AddDesigner(int projectMemberId)
        {
            if (DesignerListId <= 0)
            {
                DesignerListId = Db.Scalar<int>("insert into List (project_id, author_id, title, is_system) values (@ProjectId, @AuthorId, @title, 1) returning list_id",
                    new { ProjectId, AuthorId, title = "Designers " + IdeaId });
                Db.Execute("update Spoc set designer_list_id = @DesignerListId where idea_id = @IdeaId", new { DesignerListId, IdeaId });
            }
            Db.Execute("insert into PMList (list_id, pm_id) values (@DesignerListId, @projectMemberId) on conflict do nothing", new { DesignerListId, projectMemberId });
        }

        public void AddTag(int tagId, bool reindex)
        {
            new Idea(IdeaId).AddTag(tagId, reindex);
        }

        public void RemoveTag(int tagId, bool deleteIfUnused)
        {
            new Idea(IdeaId).RemoveTag(tagId, deleteIfUnused);
        }

        public List<SysTag> GetSystemTags()
        {
            return new Idea(IdeaId).GetSystemTags();
        }

        /// <summary>
        /// The beans of the spoc in order with the member's progress in the session (table "result": section_id, bean_id,
        /// status, score); a bean not started has an empty status.
        /// </summary>
        public DataSet GetPMStats(int projectMemberId, int sessionId)
        {
            return Services.DataSetQuery.Fill("select s.section_id, b.bean_id, coalesce(st.status, '') as status, st.score from SpocSection s "
                + "join SpocBean b on b.section_id = s.section_id "
                + "left join SpocBeanStatus st on st.bean_id = b.bean_id and st.pm_id = @projectMemberId and st.session_id = @sessionId "
                + "where s.spoc_id = @IdeaId order by s.position, b.position, b.bean_id", new { projectMemberId, sessionId, IdeaId });
        }
    }
}
