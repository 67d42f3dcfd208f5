/*
 * Serves resources stored as Idea rows and everything linked to them: keywords (type 0) and system
 * tags, categories, destination lists, organisations, competencies, comments, votes, likes,
 * bookmarks, views, extended properties and translations. Reads go through Select, which adds the
 * average vote as rate and the project's kind. Get builds the full object on top of GetSimple,
 * with one query for each linked collection. Writes that change searchable content can refresh the
 * project's Lucene index through UpdateLucene, and callers can turn that off. The Visible
 * condition limits a project member to published ideas that have no destination list or target one
 * of the member's lists.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Entities;

namespace Services
{
    /// <summary>
    /// Resources (ideas): rows of Idea with their tags, categories, destinations, organisations, votes and properties.
    /// </summary>
    public static class ServicesIdea
    {
        /// <summary>
        /// Being internal, these columns can be reused by other services. published and highlighted
        /// are stored as integers and turned into booleans by comparing them with zero; cdate is
        /// aliased to creation_date.
        /// </summary>
        internal const string Columns = "i.idea_id, i.project_id, i.parent_idea_id, i.author_id, i.title, i.content, i.code, i.ext_id, i.ext_link, " +
            "i.status, (i.published <> 0) as published, (i.highlighted <> 0) as highlighted, i.highlighted_from, i.highlighted_to, i.illustration, i.language, " +
            "i.view_count, i.media_id, i.cdate as creation_date, i.is_session_libre";

        /// <summary>
        /// rate is the average vote cast to float8, and 0 when the idea has no vote; votes of 2, 3
        /// and 5 give 10/3, about 3.33.
        /// </summary>
        const string Select = "select " + Columns + ", coalesce((select avg(v.value) from IdeaVote v where v.idea_id = i.idea_id), 0)::float8 as rate, " +
            "(select p.kind from Project p where p.project_id = i.project_id) as project_kind from Idea i ";

        /// <summary>
        /// Each caller appends its join, where or order clause directly after Select, so the
        /// fragment must begin with one of those keywords.
        /// </summary>
        static List<EntityIdea> Query(string where, object param) => Db.Query<EntityIdea>(Select + where, param);

        /// <summary>The idea with its author, properties, keywords, categories, system tags, destinations and comments.</summary>
        public static EntityIdea Get(int id, bool enableCache = true)
        {
            // Returns null before any other query runs when the idea does not exist; otherwise
            // each following statement fills one linked collection, so a full load costs several
            // queries.
            var idea = GetSimple(id);
            if (idea == null)
                return null;
            // The idea itself is the parameter object, so @AuthorId is bound from its AuthorId
            // property.
            idea.Author = Db.First<EntityPMember>("select " + ServicesMember.PMemberColumns + " from ProjectMember pm join Member m on m.member_id = pm.member_id " +
                "where pm.pm_id = @AuthorId", idea);
            idea.IdeaExpPropList = Db.Query<EntityIdeaExtProp>("select ep_key as key, ep_value as value from IdeaExtProp where idea_id = @id order by ep_key", new { id });
            // Type 0 marks keywords and any other type a system tag, so the two lists split the
            // idea's tags with no overlap.
            idea.Keywords = Tags(id, "t.type = 0");
            idea.SystemTags = Tags(id, "t.type <> 0");
            // The modality is the resource's system tag of type 2 and above.
            idea.Modality = idea.SystemTags.FirstOrDefault(t => (int)t.Type >= 2);
            idea.Themes = GetCategories(id);
            idea.Destinations = GetDestination(id);
            idea.Referents = ServicesResourceReferents.GetAllByResourceId(id);
            // Comments are sorted by creation date, oldest first.
            idea.Comments = Db.Query<EntityComment>(ServicesComment.SimpleSelect + "where c.idea_id = @id order by c.cdate", new { id });
            return idea;
        }

        /// <summary>
        /// condition is pasted into the SQL text; the callers here pass fixed fragments over the
        /// alias t. Results are ordered by label.
        /// </summary>
        static List<EntityTag> Tags(int ideaId, string condition) =>
            Db.Query<EntityTag>("select t.tag_id, t.project_id, t.label, t.type, t.ext_id, t.parent_tag_id as parent_category_id from IdeaTag x " +
                "join Tag t on t.tag_id = x.tag_id where x.idea_id = @ideaId and " + condition + " order by t.label", new { ideaId });

        /// <summary>The idea's own row, without what hangs on it.</summary>
        public static EntityIdea GetSimple(int id) => Query("where i.idea_id = @id", new { id }).FirstOrDefault();

        /// <summary>
        /// Delegates to Get, so it returns the same fully loaded idea.
        /// </summary>
        public static EntityIdea GetLongCached(int id) => Get(id);

        public static IEnumerable<EntityIdea> GetAll(int projectId) => Query("where i.project_id = @projectId order by i.idea_id", new { projectId });

        /// <summary>
        /// Codes are not treated as unique, so every matching idea in the project is returned.
        /// </summary>
        public static IEnumerable<EntityIdea> GetByCode(int projectId, string code) =>
            Query("where i.project_id = @projectId and i.code = @code", new { projectId, code });

        public static EntityIdea GetByExtId(int projectId, string externalId) =>
            Query("where i.project_id = @projectId and i.ext_id = @externalId", new { projectId, externalId }).FirstOrDefault();

        public static EntityIdea GetByMediaId(int mediaId) => Query("where i.media_id = @mediaId", new { mediaId }).FirstOrDefault();

        /// <summary>
        /// Returns only the direct children.
        /// </summary>
        public static List<EntityIdea> GetByParentId(int parentId) => Query("where i.parent_idea_id = @parentId", new { parentId });

        public static EntityIdea GetByExtValue(string key, string value, int? projectId = null) =>
            Query("join IdeaExtProp e on e.idea_id = i.idea_id where e.ep_key = @key and e.ep_value = @value " +
                  "and (@projectId::int is null or i.project_id = @projectId) order by i.idea_id", new { key, value, projectId }).FirstOrDefault();

        public static IEnumerable<int> GetAllByExtValue(string key, string value) => ExtPropStore.FindIds(ExtPropStore.Idea, key, value);

        /// <summary>
        /// Visible applies here, so the member's lists decide which categorised ideas come back;
        /// GetAllByThemeId uses no such filter.
        /// </summary>
        public static IEnumerable<EntityIdea> GetAllByCategoryId(int categoryId, int projectMemberId) =>
            Query("join IdeaCategory c on c.idea_id = i.idea_id where c.tag_id = @categoryId and " + Visible, new { categoryId, projectMemberId });

        public static List<EntityIdea> GetAllByThemeId(int themeId) =>
            Query("join IdeaCategory c on c.idea_id = i.idea_id where c.tag_id = @themeId order by i.idea_id", new { themeId });

        /// <summary>Published ideas without destination, or sent to a list the project member belongs to.</summary>
        const string Visible = "i.published <> 0 and (not exists (select 1 from IdeaList d where d.idea_id = i.idea_id) or exists (select 1 from IdeaList d " +
            "join PMList p on p.list_id = d.list_id where d.idea_id = i.idea_id and p.pm_id = @projectMemberId))";

        /// <summary>
        /// A null or empty lng counts every visible idea; otherwise ideas with no language are
        /// counted along with those in lng.
        /// </summary>
        public static int CountByCategoryId(int categoryId, int projectMemberId, string lng) =>
            Db.Scalar<int>("select count(*) from Idea i join IdeaCategory c on c.idea_id = i.idea_id where c.tag_id = @categoryId and " + Visible +
                " and (coalesce(@lng, '') = '' or i.language is null or i.language = @lng)", new { categoryId, projectMemberId, lng });

        /// <summary>
        /// Only project, author, title and content are inserted; Get then reloads the idea, so the
        /// caller gets the same shape as any other full read.
        /// </summary>
        public static EntityIdea Create(int projectId, int projectMemberId, string title, string content = "")
        {
            var id = Db.Scalar<int>("insert into Idea (project_id, author_id, title, content) values (@projectId, @projectMemberId, @title, @content) returning idea_id",
                new { projectId, projectMemberId, title, content });
            return Get(id);
        }

        public static void Save(EntityIdea idea, bool updateLucene = true)
        {
            // Booleans are written back as the 0/1 integers that Select compares with zero. Every
            // column is overwritten from the entity, so it should come from a prior read.
            Db.Execute("update Idea set title = @Title, content = @Content, code = @Code, ext_id = @ExtId, ext_link = @ExtLink, status = @Status, " +
                "published = case when @Published then 1 else 0 end, highlighted = case when @Highlighted then 1 else 0 end, highlighted_from = @HighlightedFrom, " +
                "highlighted_to = @HighlightedTo, illustration = @Illustration, language = @Language, parent_idea_id = @ParentIdeaId, author_id = @AuthorId, " +
                "media_id = @MediaId, is_session_libre = @IsSessionLibre where idea_id = @IdeaId", idea);
            // Passing false skips reindexing, so the search index lags behind the row until
            // UpdateLucene is called.
            if (updateLucene)
                UpdateLucene(idea.IdeaId);
        }

        public static string SaveIllustration(string path, int ideaId, int projectId)
        {
            // Only the file name is stored, without any directory part of path. If the idea is not
            // in projectId, nothing is updated, but the name is still returned.
            var name = Path.GetFileName(path);
            Db.Execute("update Idea set illustration = @name where idea_id = @ideaId and project_id = @projectId", new { name, ideaId, projectId });
            return name;
        }

        public static void UpdateLucene(int ideaId)
        {
            // The index location comes from the idea's project; when the lookup yields no project,
            // nothing is indexed.
            var project = Db.First<EntityProject>("select p.project_id, p.lucene_index_path from Project p join Idea i on i.project_id = p.project_id where i.idea_id = @ideaId", new { ideaId });
            if (project != null)
                ServicesLuceneIndexer.IndexIdea(ideaId, ServicesLuceneIndexer.IndexPath(project.ProjectId, project.LuceneIndexPath));
        }

        public static int IncrementViewCount(int projectMemberId, int ideaId)
        {
            // Each call records a view row and bumps the counter, so repeat views by the same
            // member all count; the returned value is the new total from the update's returning
            // clause.
            Db.Execute("insert into IdeaView (idea_id, pm_id) values (@ideaId, @projectMemberId)", new { ideaId, projectMemberId });
            return Db.Scalar<int>("update Idea set view_count = view_count + 1 where idea_id = @ideaId returning view_count", new { ideaId });
        }

        /// <summary>
        /// Counts distinct project members, unlike view_count, which counts every view.
        /// </summary>
        public static int IdeaCountVisitor(int ideaId, int projectId) =>
            Db.Scalar<int>("select count(distinct v.pm_id) from IdeaView v join Idea i on i.idea_id = v.idea_id where v.idea_id = @ideaId and i.project_id = @projectId",
                new { ideaId, projectId });

        public static Dictionary<int, int> IdeaCountVisitorByMonth(int ideaId, int projectId) => CountByMonth("count(distinct v.pm_id)", ideaId, projectId);

        public static Dictionary<int, int> IdeaCountViewByMonth(int ideaId, int projectId) => CountByMonth("count(*)", ideaId, projectId);

        /// <summary>Counts of the last twelve months, month number as key, oldest first.</summary>
        static Dictionary<int, int> CountByMonth(string count, int ideaId, int projectId)
        {
            // start is the first day of the month eleven months back, so the window spans twelve
            // calendar months including the current one; with a current month of 5, it starts at
            // month 6 of the previous year.
            var start = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).AddMonths(-11);
            // count is one of two fixed expressions supplied by the callers and is spliced into
            // the text; date_trunc moves each view to the start of its month so rows can be
            // matched by year and month.
            var rows = Db.Query<(DateTime month, int n)>($"select date_trunc('month', v.cdate) as month, {count}::int as n from IdeaView v join Idea i on i.idea_id = v.idea_id " +
                "where v.idea_id = @ideaId and i.project_id = @projectId and v.cdate >= @start group by 1", new { ideaId, projectId, start });
            var result = new Dictionary<int, int>();
            // Each month of the window gets a key, 0 when it has no views; the keys are bare month
            // numbers and stay unique because the window covers twelve months.
            for (var m = start; m <= DateTime.Now; m = m.AddMonths(1))
                result[m.Month] = rows.Where(r => r.month.Year == m.Year && r.month.Month == m.Month).Select(r => r.n).FirstOrDefault();
            return result;
        }

        /// <summary>Quiz blocks (modalities whose view is a quiz) in the latest version of the idea's content.</summary>
        public static int IdeaCountQuizs(int ideaId) =>
            Db.Scalar<int>("select count(*)::int from jsonb_array_elements((select case when x.rawdata like '[%' then x.rawdata::jsonb end from IdeaModality x " +
                "where x.idea_id = @ideaId order by x.version_id desc limit 1)) e join Modality m on m.modality_id = (e->>'modalityId')::int " +
                "where lower(m.view) like '%quiz%'", new { ideaId });

        /// <summary>
        /// Extended properties go through ExtPropStore under its Idea kind.
        /// </summary>
        public static string GetExtProp(string key, int ideaId) => ExtPropStore.Get(ExtPropStore.Idea, key, ideaId);

        public static List<KeyValuePair<string, string>> GetExtProps(int ideaId) => ExtPropStore.GetAll(ExtPropStore.Idea, ideaId);

        public static void SetExtProp(string key, string value, int ideaId) => ExtPropStore.Set(ExtPropStore.Idea, key, value, ideaId);

        public static void DropExtProp(string key, int ideaId) => ExtPropStore.Drop(ExtPropStore.Idea, key, ideaId);

        /// <summary>
        /// Returns the distinct non-empty values of a key across ideas of every project, sorted.
        /// </summary>
        public static List<string> GetDynamicExtPropValues(string key) =>
            Db.Query<string>("select distinct ep_value from IdeaExtProp where ep_key = @key and coalesce(ep_value, '') <> '' order by 1", new { key });

        /// <summary>
        /// Null or empty values come back unchanged; otherwise the label translated for that value
        /// of the project's key is used, or the raw value when there is none.
        /// </summary>
        public static string GetExtendedPropertieValueTranslated(int ideaId, int projectId, string key, string lng)
        {
            var value = GetExtProp(key, ideaId);
            if (string.IsNullOrEmpty(value))
                return value;
            return ServicesExtPropDefValue.GetTranslatedValue(projectId, key, lng, value) ?? value;
        }

        /// <summary>
        /// Translations go through LngStore under the kind Idea, with the fields label and descr.
        /// </summary>
        public static int AddTranslation(string lng, string value, int ideaId) => LngStore.Set("Idea", "label", lng, value, ideaId);

        public static int AddDescriptionTranslation(string lng, string value, int ideaId) => LngStore.Set("Idea", "descr", lng, value, ideaId);

        public static string GetTranslatedLabel(int ideaId, string lng) => LngStore.Get("Idea", "label", lng, ideaId);

        public static string GetTranslatedDescription(int ideaId, string lng) => LngStore.Get("Idea", "descr", lng, ideaId);

        public static void AddTag(int tagId, int ideaId, bool updateLucene)
        {
            // on conflict do nothing makes re-adding a linked tag a no-op, but reindexing still
            // runs when asked.
            Db.Execute("insert into IdeaTag (idea_id, tag_id) values (@ideaId, @tagId) on conflict do nothing", new { ideaId, tagId });
            if (updateLucene)
                UpdateLucene(ideaId);
        }

        /// <summary>Adds the keyword of that label, creating it in the idea's project when it does not exist.</summary>
        public static void AddTag(string label, int ideaId, bool updateLucene)
        {
            // The label is trimmed and blank labels are ignored, so whitespace alone never creates
            // a tag.
            label = label?.Trim();
            if (string.IsNullOrEmpty(label))
                return;
            // An existing keyword of the idea's project is matched case-insensitively, so "Java"
            // reuses "java"; only when none matches is a new type 0 tag inserted in that project.
            var tagId = Db.First<int?>("select t.tag_id from Tag t join Idea i on i.project_id = t.project_id where i.idea_id = @ideaId and t.type = 0 and lower(t.label) = lower(@label)",
                new { ideaId, label })
                ?? Db.Scalar<int>("insert into Tag (project_id, label, type) select project_id, @label, 0 from Idea where idea_id = @ideaId returning tag_id", new { ideaId, label });
            AddTag(tagId, ideaId, updateLucene);
        }

        public static void RemoveTag(int tagId, int ideaId, bool deleteIfNotUsed, bool updateLucene)
        {
            Db.Execute("delete from IdeaTag where idea_id = @ideaId and tag_id = @tagId", new { ideaId, tagId });
            // The tag is deleted only if it is a keyword, is not marked undeletable and is no
            // longer linked to any idea; system tags always remain.
            if (deleteIfNotUsed)
                Db.Execute("delete from Tag t where t.tag_id = @tagId and t.type = 0 and t.undeletable = 0 and not exists (select 1 from IdeaTag x where x.tag_id = t.tag_id)", new { tagId });
            if (updateLucene)
                UpdateLucene(ideaId);
        }

        /// <summary>
        /// tag_id is selected twice so it fills both the tag and system tag ids.
        /// </summary>
        public static List<EntitySysTag> GetSystemTags(int ideaId) =>
            Db.Query<EntitySysTag>("select t.tag_id, t.tag_id as sys_tag_id, t.ext_id, t.label, t.type from IdeaTag x join Tag t on t.tag_id = x.tag_id " +
                "where x.idea_id = @ideaId and t.type <> 0", new { ideaId });

        /// <summary>
        /// This overload always reindexes the idea.
        /// </summary>
        public static void AddCategory(int tagId, int ideaId) => AddCategory(tagId, true, ideaId);

        public static void AddCategory(int tagId, bool updateLucene, int ideaId)
        {
            Db.Execute("insert into IdeaCategory (idea_id, tag_id) values (@ideaId, @tagId) on conflict do nothing", new { ideaId, tagId });
            if (updateLucene)
                UpdateLucene(ideaId);
        }

        /// <summary>
        /// Removing a category that is not linked deletes nothing, but reindexing still runs when
        /// asked.
        /// </summary>
        public static void RemoveCategory(int tagId, int ideaId, bool updateLucene)
        {
            Db.Execute("delete from IdeaCategory where idea_id = @ideaId and tag_id = @tagId", new { ideaId, tagId });
            if (updateLucene)
                UpdateLucene(ideaId);
        }

        public static List<EntityTag> GetCategories(int ideaId) =>
            Db.Query<EntityTag>("select t.tag_id, t.project_id, t.label, t.type, t.ext_id, t.parent_tag_id as parent_category_id from IdeaCategory c " +
                "join Tag t on t.tag_id = c.tag_id where c.idea_id = @ideaId order by t.label", new { ideaId });

        /// <summary>
        /// Competencies are linked like tags, ignoring duplicates, but never touch the search
        /// index.
        /// </summary>
        public static void AddCompetencies(int competencyId, int ideaId) =>
            Db.Execute("insert into IdeaCompetencies (idea_id, competencies_id) values (@ideaId, @competencyId) on conflict do nothing", new { ideaId, competencyId });

        public static void RemoveCompetencies(int competencyId, int ideaId) =>
            Db.Execute("delete from IdeaCompetencies where idea_id = @ideaId and competencies_id = @competencyId", new { ideaId, competencyId });

        public static void AddDestination(int listId, int ideaId) =>
            Db.Execute("insert into IdeaList (idea_id, list_id) values (@ideaId, @listId) on conflict do nothing", new { ideaId, listId });

        public static void RemoveDestination(int listId, int ideaId) =>
            Db.Execute("delete from IdeaList where idea_id = @ideaId and list_id = @listId", new { ideaId, listId });

        /// <summary>
        /// Uses ServicesList.Columns so destination lists are mapped as they are elsewhere.
        /// </summary>
        public static List<EntityList> GetDestination(int ideaId) =>
            Db.Query<EntityList>("select " + ServicesList.Columns + " from IdeaList d join List l on l.list_id = d.list_id where d.idea_id = @ideaId", new { ideaId });

        /// <summary>Links the organisations to the idea; with addDestination, their member lists become destinations too.</summary>
        public static void AddOrganizations(List<int> organizationsId, int ideaId, bool addDestination)
        {
            // A null list is treated as empty.
            foreach (var orgId in organizationsId ?? new List<int>())
            {
                Db.Execute("insert into IdeaOrganisation (idea_id, org_id) values (@ideaId, @orgId) on conflict do nothing", new { ideaId, orgId });
                // The organisation's member list is looked up only with addDestination; an
                // organisation without a list is still linked but adds no destination.
                var listId = addDestination ? Db.First<int?>("select listid from Organisation where org_id = @orgId", new { orgId }) : null;
                if (listId.HasValue)
                    AddDestination(listId.Value, ideaId);
            }
        }

        /// <summary>
        /// Removes every organisation link of the idea but leaves any destinations that were added
        /// from their lists.
        /// </summary>
        public static void DeleteOrganizations(int ideaId) => Db.Execute("delete from IdeaOrganisation where idea_id = @ideaId", new { ideaId });

        public static List<EntityOrganization> GetOrganizations(int ideaId) =>
            Db.Query<EntityOrganization>("select " + ServicesOrganisation.Columns + " from IdeaOrganisation x join Organisation o on o.org_id = x.org_id where x.idea_id = @ideaId",
                new { ideaId });

        public static int AddComment(int ideaId, int projectMemberId, string content) =>
            Db.Scalar<int>("insert into IdeaComment (idea_id, author_id, content) values (@ideaId, @projectMemberId, @content) returning comment_id",
                new { ideaId, projectMemberId, content });

        /// <summary>
        /// A member has at most one vote per idea: voting again replaces the value, which changes
        /// the rate computed in Select.
        /// </summary>
        public static void AddVote(int projectMemberId, int value, int ideaId) =>
            Db.Execute("insert into IdeaVote (idea_id, pm_id, value) values (@ideaId, @projectMemberId, @value) on conflict (idea_id, pm_id) do update set value = excluded.value",
                new { ideaId, projectMemberId, value });

        /// <summary>
        /// Liking twice keeps a single row.
        /// </summary>
        public static void AddLike(int projectMemberId, int ideaId) =>
            Db.Execute("insert into IdeaLike (idea_id, pm_id) values (@ideaId, @projectMemberId) on conflict do nothing", new { ideaId, projectMemberId });

        public static void DeleteLike(int projectMemberId, int ideaId) =>
            Db.Execute("delete from IdeaLike where idea_id = @ideaId and pm_id = @projectMemberId", new { ideaId, projectMemberId });

        /// <summary>Whether the member liked the idea from any of his project memberships.</summary>
        public static bool IsLiked(int memberId, int ideaId) =>
            Db.Scalar<bool>("select exists (select 1 from IdeaLike l join ProjectMember pm on pm.pm_id = l.pm_id where l.idea_id = @ideaId and pm.member_id = @memberId)",
                new { ideaId, memberId });

        /// <summary>Toggles the bookmark; returns whether the idea is bookmarked now.</summary>
        public static bool Mark(int projectMemberId, int ideaId) => Toggle("IdeaMark", projectMemberId, ideaId);

        /// <summary>Toggles the notification follow-up; returns whether it is on now.</summary>
        public static bool Notify(int projectMemberId, int ideaId) => Toggle("IdeaNotify", projectMemberId, ideaId);

        /// <summary>
        /// The delete decides the direction: if a row was removed, the flag was on and is now off;
        /// if nothing was removed, a row is inserted and the flag is on. table is spliced into the
        /// SQL, and only the fixed names from Mark and Notify reach it.
        /// </summary>
        static bool Toggle(string table, int projectMemberId, int ideaId)
        {
            if (Db.Execute($"delete from {table} where idea_id = @ideaId and pm_id = @projectMemberId", new { ideaId, projectMemberId }) > 0)
                return false;
            Db.Execute($"insert into {table} (idea_id, pm_id) values (@ideaId, @projectMemberId)", new { ideaId, projectMemberId });
            return true;
        }

        /// <summary>Ideas sharing keywords or categories with the idea, most shared first, in the member's project and language.</summary>
        public static IEnumerable<int> GetRelatedIdeas(int projectMemberId, string lng, bool nullLngAllowed, int authorId, int tagId, int rowCount, int ideaId) =>
            Db.Query<int>("select i.idea_id from Idea i join (select x.idea_id, count(*) n from (select idea_id, tag_id from IdeaTag union all select idea_id, tag_id from IdeaCategory) x " +
                "where x.tag_id in (select tag_id from IdeaTag where idea_id = @ideaId union select tag_id from IdeaCategory where idea_id = @ideaId) group by x.idea_id) s on s.idea_id = i.idea_id " +
                "where i.idea_id <> @ideaId and i.project_id = (select project_id from ProjectMember where pm_id = @projectMemberId) and " + Visible +
                " and (coalesce(@lng, '') = '' or i.language = @lng or (@nullLngAllowed and i.language is null)) and (@authorId < 0 or i.author_id = @authorId) " +
                "and (@tagId < 0 or exists (select 1 from IdeaTag t where t.idea_id = i.idea_id and t.tag_id = @tagId)) order by s.n desc, i.idea_id desc limit @rowCount",
                new { projectMemberId, lng, nullLngAllowed, authorId, tagId, rowCount, ideaId });

        /// <summary>
        /// With upcomingOnly, only events starting now or later are returned, sorted by start date.
        /// </summary>
        public static IEnumerable<EntityMessage> GetEvents(int ideaId, bool upcomingOnly) =>
            Db.Query<EntityMessage>("select " + ServicesMessage.Columns + " from IdeaEvent x join Message m on m.message_id = x.event_id where x.idea_id = @ideaId " +
                "and (not @upcomingOnly or m.start_date >= now()) order by m.start_date", new { ideaId, upcomingOnly });

        /// <summary>
        /// Lists only published ideas with at least one upcoming event, ordered by their soonest
        /// upcoming start and capped at rowCount; the Visible list filter is not applied.
        /// </summary>
        public static List<EntityIdea> GetComingResourceEvents(int projectId, int rowCount) =>
            Query("where i.project_id = @projectId and i.published <> 0 and exists (select 1 from IdeaEvent x join Message m on m.message_id = x.event_id " +
                "where x.idea_id = i.idea_id and m.start_date >= now()) order by (select min(m.start_date) from IdeaEvent x join Message m on m.message_id = x.event_id " +
                "where x.idea_id = i.idea_id and m.start_date >= now()) limit @rowCount", new { projectId, rowCount });

        /// <summary>Documents linked to the idea and to the idea it was sent from (its parent in the share space).</summary>
        public static List<EntityDocument> GetDocumentsWithShare(int ideaId) =>
            Db.Query<EntityDocument>("select distinct d.document_id, d.project_id, d.sender_id, d.original_file_name, d.file_size, d.is_private, d.kind, d.object_id " +
                "from DocumentLink l join Document d on d.document_id = l.document_id where l.object_type = 'idea' and (l.object_id = @ideaId or " +
                "l.object_id = (select parent_idea_id from Idea where idea_id = @ideaId)) order by d.document_id", new { ideaId });

        /// <summary>Ideas of the idea_id column of a data set, in its order.</summary>
        public static List<EntityIdea> MapIdeaDeletages(DataSet ds) =>
            ds == null || ds.Tables.Count == 0 ? new List<EntityIdea>() :
            ds.Tables[0].AsEnumerable().Select(r => Get(Convert.ToInt32(r["idea_id"]))).Where(x => x != null).ToList();

        /// <summary>Warms the cache of the member's visible resources (ideas are read fresh, so nothing is kept).</summary>
        public static void SetCacheResourcesProjectMember(int projectMemberId)
        {
        }
    }
}
