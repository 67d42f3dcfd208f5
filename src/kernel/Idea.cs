/*
 * Wraps one row of the Idea table and its link tables (tags, categories, competencies, destination
 * lists, extended properties) as an active record. Load or Create fills the properties from the
 * database. Update writes them all back in one statement. The Add/Remove/Set methods act on the
 * database at once, keyed by IdeaId, so they need an idea that is already loaded or created.
 * AddTag can reindex the idea through ServicesIdea after linking.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Services;

namespace kernel
{
    /// <summary>
    /// A resource (row of Idea) loaded and saved as an active record, with its tags, categories,
    /// competencies, destinations and extended properties.
    /// </summary>
    public class Idea
    {
        /// <summary>
        /// The aliases give each column the name of its property, so cdate is read as creation_date
        /// into CreationDate. The integer flags become booleans through "&lt;&gt; 0".
        /// </summary>
        const string Columns = "idea_id, project_id, author_id, title, content, code, ext_id, ext_link, status, published <> 0 as published, "
            + "highlighted <> 0 as highlighted, highlighted_from, highlighted_to, cdate as creation_date, illustration, media_id, parent_idea_id, parent_project_id";

        public int IdeaId { get; set; }
        public int ProjectId { get; set; }
        public int AuthorId { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public string Code { get; set; }
        public string ExtId { get; set; }
        public string ExtLink { get; set; }
        public string Status { get; set; }
        public bool Published { get; set; }
        public bool Highlighted { get; set; }
        public DateTime? HighlightedFrom { get; set; }
        public DateTime? HighlightedTo { get; set; }
        public DateTime CreationDate { get; set; }
        public string Illustration { get; set; }
        public int? MediaId { get; set; }
        public int? ParentIdeaId { get; set; }
        public int? ParentProjectId { get; set; }

        /// <summary>
        /// Queried on every access, so IsSurvey also costs a query. It is 0 when no survey row
        /// points at this idea.
        /// </summary>
        public int SurveyId => Db.Scalar<int?>("select survey_id from Survey where object_type = 'idea' and object_id = @IdeaId limit 1", new { IdeaId }) ?? 0;

        public bool IsSurvey => SurveyId > 0;

        public Idea()
        {
        }

        public Idea(int ideaId)
        {
            Load(ideaId);
        }

        public void Load(int ideaId)
        {
            // If no row matches, nothing is copied and the object keeps its defaults, with IdeaId
            // left at 0.
            var row = Db.First<Idea>("select " + Columns + " from Idea where idea_id = @ideaId", new { ideaId });
            if (row != null)
            {
                // The fetched row is copied field by field because a method cannot replace the
                // current instance.
                CopyFrom(row);
            }
        }

        void CopyFrom(Idea row)
        {
            IdeaId = row.IdeaId;
            ProjectId = row.ProjectId;
            AuthorId = row.AuthorId;
            Title = row.Title;
            Content = row.Content;
            Code = row.Code;
            ExtId = row.ExtId;
            ExtLink = row.ExtLink;
            Status = row.Status;
            Published = row.Published;
            Highlighted = row.Highlighted;
            HighlightedFrom = row.HighlightedFrom;
            HighlightedTo = row.HighlightedTo;
            CreationDate = row.CreationDate;
            Illustration = row.Illustration;
            MediaId = row.MediaId;
            ParentIdeaId = row.ParentIdeaId;
            ParentProjectId = row.ParentProjectId;
        }

        /// <summary>Inserts a new idea and loads it; returns its id.</summary>
        public int Create(int projectId, int authorId, string title, string content)
        {
            // Only four columns are given; loading afterwards picks up the values the database
            // filled in for the other columns.
            int id = Db.Scalar<int>("insert into Idea (project_id, author_id, title, content) values (@projectId, @authorId, @title, @content) returning idea_id",
                new { projectId, authorId, title, content });
            Load(id);
            return id;
        }

        public void Update()
        {
            // Every column is overwritten from the current properties, so properties never loaded
            // or set are stored as null or default. Load or Create first.
            Db.Execute("update Idea set project_id = @ProjectId, author_id = @AuthorId, title = @Title, content = @Content, code = @Code, ext_id = @ExtId, "
                + "ext_link = @ExtLink, status = @Status, published = @Pub, highlighted = @High, highlighted_from = @HighlightedFrom, "
                + "highlighted_to = @HighlightedTo, cdate = @CreationDate, illustration = @Illustration, media_id = @MediaId, "
                + "parent_idea_id = @ParentIdeaId, parent_project_id = @ParentProjectId where idea_id = @IdeaId",
                new
                {
                    ProjectId, AuthorId, Title, Content, Code, ExtId, ExtLink, Status, Pub = Published ? 1 : 0, High = Highlighted ? 1 : 0,
                    HighlightedFrom, HighlightedTo, CreationDate = CreationDate == default(DateTime) ? DateTime.Now : CreationDate,
                    Illustration, MediaId, ParentIdeaId, ParentProjectId, IdeaId
                });
        }

        public string GetExtProp(string key)
        {
            // Returns null when the idea has no value for that key.
            return Db.First<string>("select ep_value from IdeaExtProp where idea_id = @IdeaId and ep_key = @key", new { IdeaId, key });
        }

        public string GetExtPropKey(string key)
        {
            return GetExtProp(key);
        }

        public void SetExtProp(string key, string value)
        {
            // Upsert: a second call with the same key replaces the value, so each idea holds at
            // most one value per key.
            Db.Execute("insert into IdeaExtProp (idea_id, ep_key, ep_value) values (@IdeaId, @key, @value) "
                + "on conflict (idea_id, ep_key) do update set ep_value = excluded.ep_value", new { IdeaId, key, value });
        }

        public void DropExtProp(string key)
        {
            Db.Execute("delete from IdeaExtProp where idea_id = @IdeaId and ep_key = @key", new { IdeaId, key });
        }

        public DataSet GetDestination()
        {
            return Services.DataSetQuery.Fill("select d.list_id, l.title from IdeaList d join List l on l.list_id = d.list_id where d.idea_id = @IdeaId", new { IdeaId });
        }

        public void AddDestination(int listId)
        {
            // Adding a list already linked does nothing, thanks to "on conflict do nothing";
            // AddCategory, AddCompetencies and Link do the same.
            Db.Execute("insert into IdeaList (idea_id, list_id) values (@IdeaId, @listId) on conflict do nothing", new { IdeaId, listId });
        }

        public void RemoveDestination(int listId)
        {
            Db.Execute("delete from IdeaList where idea_id = @IdeaId and list_id = @listId", new { IdeaId, listId });
        }

        /// <summary>The first category of the idea, 0 when it has none.</summary>
        public int GetDefaultCategory()
        {
            return Db.Scalar<int?>("select tag_id from IdeaCategory where idea_id = @IdeaId order by tag_id limit 1",
                new { IdeaId }) ?? 0;
        }

        public DataSet GetCategories()
        {
            return Services.DataSetQuery.Fill("select t.tag_id, t.label from IdeaCategory c join Tag t on t.tag_id = c.tag_id where c.idea_id = @IdeaId order by t.label", new { IdeaId });
        }

        public void AddCategory(int categoryId)
        {
            Db.Execute("insert into IdeaCategory (idea_id, tag_id) values (@IdeaId, @categoryId) on conflict do nothing", new { IdeaId, categoryId });
        }

        public void RemoveCategory(int categoryId)
        {
            Db.Execute("delete from IdeaCategory where idea_id = @IdeaId and tag_id = @categoryId", new { IdeaId, categoryId });
        }

        public DataSet GetCompetencies()
        {
            return Services.DataSetQuery.Fill("select c.competencies_id, c.label from IdeaCompetencies ic join Competencies c on c.competencies_id = ic.competencies_id "
                + "where ic.idea_id = @IdeaId order by c.label", new { IdeaId });
        }

        public void AddCompetencies(int competenciesId)
        {
            Db.Execute("insert into IdeaCompetencies (idea_id, competencies_id) values (@IdeaId, @competenciesId) on conflict do nothing", new { IdeaId, competenciesId });
        }

        public void RemoveCompetencies(int competenciesId)
        {
            Db.Execute("delete from IdeaCompetencies where idea_id = @IdeaId and competencies_id = @competenciesId", new { IdeaId, competenciesId });
        }

        public List<SysTag> GetSystemTags()
        {
            return SysTag.GetByIdea(IdeaId);
        }

        public DataSet GetTags()
        {
            // Type 0 selects plain tags only, since GetTagsOfType matches the type exactly.
            return GetTagsOfType(0);
        }

        /// <summary>Links a tag; with reindex, the idea is indexed again in the project's search index.</summary>
        public void AddTag(int tagId, bool reindex)
        {
            Link(tagId);
            if (reindex)
            {
                Reindex();
            }
        }

        /// <summary>Links the keyword of that label, creating it in the project when missing.</summary>
        public void AddTag(string label, bool reindex)
        {
            if (string.IsNullOrWhiteSpace(label))
            {
                return;
            }
            // Blank labels are ignored, and the label is trimmed. Type 0 is passed, the same type
            // GetTags reads back.
            AddTag(Tag.GetOrCreate(ProjectId, label.Trim(), 0), reindex);
        }

        /// <summary>Unlinks a tag; with deleteIfUnused, a deletable tag no idea uses any more is deleted.</summary>
        public void RemoveTag(int tagId, bool deleteIfUnused)
        {
            Db.Execute("delete from IdeaTag where idea_id = @IdeaId and tag_id = @tagId", new { IdeaId, tagId });
            if (deleteIfUnused)
            {
                // The tag is removed only if it is deletable and no idea at all still links to it,
                // not just this one.
                Db.Execute("delete from Tag t where t.tag_id = @tagId and t.undeletable = 0 and not exists (select 1 from IdeaTag it where it.tag_id = t.tag_id)", new { tagId });
            }
        }

        /// <summary>Stores the illustration file for the idea and saves its new path.</summary>
        public void SaveIllustration(string localPath)
        {
            Illustration = ServicesIdea.SaveIllustration(localPath, IdeaId, ProjectId);
            // Only the illustration column is written, so other unsaved property changes are not
            // stored by this call.
            Db.Execute("update Idea set illustration = @Illustration where idea_id = @IdeaId", new { Illustration, IdeaId });
        }

        void Link(int tagId)
        {
            Db.Execute("insert into IdeaTag (idea_id, tag_id) values (@IdeaId, @tagId) on conflict do nothing", new { IdeaId, tagId });
        }

        DataSet GetTagsOfType(int type)
        {
            return Services.DataSetQuery.Fill("select t.tag_id, t.label from IdeaTag it join Tag t on t.tag_id = it.tag_id where it.idea_id = @IdeaId and t.type = @type order by t.label",
                new { IdeaId, type });
        }

        void Reindex()
        {
            ServicesIdea.UpdateLucene(IdeaId);
        }
    }
}
