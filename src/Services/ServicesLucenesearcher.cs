/*
 * Finds the ids of ideas whose indexed title, content or keywords match a keyword string, using a
 * Lucene index on disk. Blank keywords, a missing directory or a directory without an index each
 * give an empty list instead of an error. The parser takes its version and analyzer settings from
 * ServicesLuceneIndexer.
 */
using System.Collections.Generic;
using System.Linq;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Index;
using Lucene.Net.QueryParsers.Classic;
using Lucene.Net.Search;
using Lucene.Net.Store;

namespace Services
{
    /// <summary>
    /// Keyword search in the full-text index of a project's resources.
    /// </summary>
    public static class ServicesLucenesearcher
    {
        const int MaxHits = 1000;

        /// <summary>The ids of the ideas matching the keywords, best first; none when the index does not exist.</summary>
        public static IEnumerable<string> Search(string keywords, string luceneIndexPath)
        {
            if (string.IsNullOrWhiteSpace(keywords) || string.IsNullOrEmpty(luceneIndexPath) || !System.IO.Directory.Exists(luceneIndexPath))
                return new List<string>();
            using (var directory = FSDirectory.Open(luceneIndexPath))
            {
                if (!DirectoryReader.IndexExists(directory))
                    return new List<string>();
                using (var reader = DirectoryReader.Open(directory))
                {
                    var parser = new MultiFieldQueryParser(ServicesLuceneIndexer.Version, new[] { "title", "content", "keywords" },
                        new StandardAnalyzer(ServicesLuceneIndexer.Version));
                    // Escaping makes the parser's special characters literal, so the keywords are
                    // not read as query syntax.
                    var query = parser.Parse(QueryParserBase.Escape(keywords.Trim()));
                    var searcher = new IndexSearcher(reader);
                    // Each hit is mapped to its stored "id" field, and ToList runs these lookups
                    // before the reader and directory are disposed, so the result never reads a
                    // closed index.
                    return searcher.Search(query, MaxHits).ScoreDocs.Select(hit => searcher.Doc(hit.Doc).Get("id")).ToList();
                }
            }
        }
    }
}
