using System.IO;
using System.Linq;
using HtmlAgilityPack;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Store;
using Lucene.Net.Util;

namespace Services
{
    /// <summary>
    /// Full-text index of the resources of a project (Lucene.Net), one document per idea: id, title, content (with its comments), keywords.
    /// </summary>
    public static class ServicesLuceneIndexer
    {
        internal const LuceneVersion Version = LuceneVersion.LUCENE_48;

        class IdeaText
        {
            public int IdeaId { get; set; }
            public string Title { get; set; }
            public string Content { get; set; }
            public string Keywords { get; set; }
        }

        /// <summary>
        /// concat_ws skips nulls, so an idea without comments keeps its own content alone. The
        /// union drops a tag linked both as a tag and as a category, so its label appears once.
        /// </summary>
        const string Select = "select i.idea_id, i.title, concat_ws(' ', i.content, (select string_agg(c.content, ' ') from IdeaComment c where c.idea_id = i.idea_id)) as content, (select string_agg(t.label, ' ') from Tag t where t.tag_id in " +
            "(select tag_id from IdeaTag where idea_id = i.idea_id union select tag_id from IdeaCategory where idea_id = i.idea_id)) as keywords from Idea i ";

        static IndexWriter OpenWriter(string path, OpenMode mode)
        {
            // Creates the folder when it is missing and does nothing when it exists, so a
            // project's first index can be written.
            System.IO.Directory.CreateDirectory(path);
            var config = new IndexWriterConfig(Version, new StandardAnalyzer(Version)) { OpenMode = mode };
            return new IndexWriter(FSDirectory.Open(path), config);
        }

        static Document ToDocument(IdeaText idea)
        {
            var doc = new Document();
            // The id is stored and not tokenized, so Term("id", ...) in IndexIdea matches it
            // exactly; the other fields are searchable but not stored, so hits give back only the
            // id.
            doc.Add(new StringField("id", idea.IdeaId.ToString(), Field.Store.YES));
            doc.Add(new TextField("title", idea.Title ?? string.Empty, Field.Store.NO));
            doc.Add(new TextField("content", HtmlToText(idea.Content), Field.Store.NO));
            doc.Add(new TextField("keywords", idea.Keywords ?? string.Empty, Field.Store.NO));
            return doc;
        }

        static string HtmlToText(string html)
        {
            if (string.IsNullOrEmpty(html))
                return string.Empty;
            var doc = new HtmlDocument();
            doc.LoadHtml(html);
            // InnerText drops the tags and DeEntitize decodes entities: "<p>a &amp; b</p>" gives
            // "a & b".
            return HtmlEntity.DeEntitize(doc.DocumentNode.InnerText);
        }

        /// <summary>The folder of the project's index: its own path, else the default folder of the filer.</summary>
        public static string IndexPath(int projectId, string luceneIndexPath) =>
            string.IsNullOrWhiteSpace(luceneIndexPath) ? kernel.CfgVar.LUCENE_INDEX_PATH + "tipi_" + projectId : luceneIndexPath;

        /// <summary>Rebuilds the index of the project's ideas in the folder.</summary>
        public static void IndexProject(int projectId, string luceneIndexPath)
        {
            var ideas = Db.Query<IdeaText>(Select + "where i.project_id = @projectId", new { projectId });
            // CREATE discards any existing index in the folder, so ideas deleted since the last
            // run vanish from it.
            using (var writer = OpenWriter(IndexPath(projectId, luceneIndexPath), OpenMode.CREATE))
            {
                foreach (var idea in ideas)
                    writer.AddDocument(ToDocument(idea));
                writer.Commit();
            }
        }

        /// <summary>Replaces the idea's document in the index (removes it when the idea no longer exists).</summary>
        internal static void IndexIdea(int ideaId, string luceneIndexPath)
        {
            var idea = Db.Query<IdeaText>(Select + "where i.idea_id = @ideaId", new { ideaId }).FirstOrDefault();
            // The path is used as given, not resolved through IndexPath, so callers must pass the
            // project's folder. UpdateDocument removes every document with that id before adding
            // the new one, which keeps one document per idea.
            using (var writer = OpenWriter(luceneIndexPath, OpenMode.CREATE_OR_APPEND))
            {
                if (idea == null)
                    writer.DeleteDocuments(new Term("id", ideaId.ToString()));
                else
                    writer.UpdateDocument(new Term("id", ideaId.ToString()), ToDocument(idea));
                writer.Commit();
            }
        }
    }
}
