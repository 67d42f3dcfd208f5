using System.Collections.Generic;
using System.Data;
using System.Linq;
using Entities;
using Services;

namespace kernel
{
    /// <summary>
    /// A project (row of Project) with the resource searches made on it.
    /// </summary>
    public class Project
    {
        public int ProjectId { get; set; }
        public string Title { get; set; }
        public string Domain { get; set; }
        public string LuceneIndexPath { get; set; }

        public Project()
        {
        }

        public Project(int projectId)
        {
            Fill(Db.First<Project>("select project_id, title, domain, lucene_index_path from Project where project_id = @projectId", new { projectId }));
        }

        /// <summary>Loads the project served on that domain (ProjectId stays 0 when there is none).</summary>
        public void GetByDomain(string domain)
        {
            Fill(Db.First<Project>("select project_id, title, domain, lucene_index_path from Project where lower(domain) = lower(@domain) order by project_id limit 1", new { domain }));
        }

        void Fill(Project row)
        {
            if (row != null)
            {
                ProjectId = row.ProjectId;
                Title = row.Title;
                Domain = row.Domain;
                LuceneIndexPath = ServicesLuceneIndexer.IndexPath(row.ProjectId, row.LuceneIndexPath);
            }
        }

        /// <summary>Finds or creates the tag (system tag when isSystem) and returns its id as the first cell.</summary>
        public DataSet AddTag(string label, bool isSystem)
        {
            int tagId = Tag.GetOrCreate(ProjectId, label, isSystem ? 2 : 0);
            return Services.DataSetQuery.Fill("select @tagId as tag_id", new { tagId });
        }

        /// <summary>Ideas matching the keywords in the project's search index, best first (column idea_id).</summary>
        public DataTable SearchIdeas(string keywords)
        {
            if (string.IsNullOrEmpty(LuceneIndexPath))
            {
                return Services.ServicesProject.IdsToDataSet(new int[0]).Tables["result"];
            }
            var ids = ServicesLucenesearcher.Search(keywords, LuceneIndexPath).Select(x => int.TryParse(x, out var id) ? id : 0).Where(x => x > 0);
            return Services.ServicesProject.IdsToDataSet(ids).Tables["result"];
        }

        /// <summary>Ideas of the project for a visitor, filtered as the search form asks (table "result", column idea_id).</summary>
        public DataSet GetFilteredIdeas(string tagList, string category, int authorId, string status, bool favorite, int projectMemberId, int rowCount,
            bool highlighted, string extPropKey, string extPropValue, string language, bool ignoreUnpublished)
        {
            return Filter(ProjectId, tagList, category, authorId, status, favorite, projectMemberId, rowCount, highlighted, extPropKey, extPropValue, language, ignoreUnpublished, null);
        }

        /// <summary>
        /// Orders a comma-separated list of idea ids: "relevance" with keywords follows the search index order,
        /// other sorts are made by ServicesProject.SortFoundIdeas.
        /// </summary>
        public DataSet SortFoundIdeas(string ideaList, string sort, string keywords)
        {
            var ids = (ideaList ?? string.Empty).Split(',').Select(x => int.TryParse(x.Trim(), out var id) ? id : 0).Where(x => x > 0).ToList();
            IEnumerable<int> sorted;
            if (sort == "relevance" && !string.IsNullOrWhiteSpace(keywords))
            {
                var ranked = SearchIdeas(keywords).AsEnumerable().Select(r => r.Field<int>("idea_id")).ToList();
                sorted = ids.OrderBy(x => ranked.IndexOf(x) < 0 ? int.MaxValue : ranked.IndexOf(x));
            }
            else
            {
                sorted = ServicesProject.SortFoundIdeas(string.Join(",", ids), sort, ProjectId);
            }
            return Services.ServicesProject.IdsToDataSet(sorted);
        }

        /// <summary>
        /// The ideas the project member sees, filtered by ServicesPMember.GetFilteredIdeas (the category joins the tags);
        /// ignoreUnpublished keeps published ideas only, extPropPublish keeps ideas whose property of that key is "true".
        /// </summary>
        internal static DataSet Filter(int projectId, string tagList, string category, int authorId, string status, bool favorite, int projectMemberId, int rowCount,
            bool highlighted, string extPropKey, string extPropValue, string language, bool ignoreUnpublished, string extPropPublish)
        {
            var tags = string.Join(",", new[] { tagList, category }.Where(x => !string.IsNullOrWhiteSpace(x)));
            var ids = ServicesPMember.GetFilteredIdeas(tags, string.Empty, authorId, status ?? string.Empty, favorite, projectMemberId, rowCount, highlighted,
                extPropKey ?? string.Empty, extPropValue ?? string.Empty, language ?? string.Empty, projectId, projectMemberId, false).ToArray();
            if (ignoreUnpublished || !string.IsNullOrEmpty(extPropPublish))
            {
                ids = Db.Query<int>("select i.idea_id from Idea i where i.idea_id = any(@ids) and (not @ignoreUnpublished or i.published <> 0) "
                    + "and (@key = '' or exists (select 1 from IdeaExtProp e where e.idea_id = i.idea_id and e.ep_key = @key and e.ep_value = 'true')) "
                    + "order by array_position(@ids, i.idea_id)", new { ids, ignoreUnpublished, key = extPropPublish ?? string.Empty }).ToArray();
            }
            return Services.ServicesProject.IdsToDataSet(ids);
        }
    }
}
