/*
 * Handles articles, stored as Message rows of type 'A'. Get builds an article from its Message row
 * plus four further queries (extended properties, system tags via MessageTag, themes via
 * MessageCategory and destination lists via MessageList). GetAll and Create return articles loaded
 * through Get. Clone copies a Message row with insert…select and, on request, its property and
 * link rows. Each step is a separate Db call on its own connection.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Entities;

namespace Services
{
    /// <summary>
    /// Articles: rows of Message of type 'A' with their extended properties, system tags, themes and destinations.
    /// </summary>
    public static class ServicesArticle
    {
        /// <summary>
        /// Integer flags become booleans by comparison with 0. A null allow_comments reads as false
        /// through coalesce.
        /// </summary>
        const string Select =
            "select m.message_id as article_id, m.project_id, m.title, m.content, m.illustration, (coalesce(m.allow_comments, 0) <> 0) as allow_comments, " +
            "(m.is_highlighted <> 0) as is_highlighted, m.highlighted_from, m.highlighted_to from Message m ";

        public static IEnumerable<EntityArticle> GetAll(int projectId)
        {
            // Ids come newest cdate first, then each is loaded fully through Get, five queries per
            // article. Where drops any id whose row Get no longer finds.
            return Db.Query<int>("select message_id from Message where project_id = @projectId and type = 'A' order by cdate desc", new { projectId })
                .Select(Get).Where(x => x != null).ToList();
        }

        /// <summary>
        /// The article with its extended properties, system tags, themes and destination lists.
        /// </summary>
        public static EntityArticle Get(int articleId)
        {
            // Filters on message_id alone, so this row query does not check the type.
            var article = Db.First<EntityArticle>(Select + "where m.message_id = @articleId", new { articleId });
            if (article == null)
            {
                return null;
            }
            // MessageExtProp rows map onto key/value pairs, ordered by key.
            article.ArticleExpPropList = Db.Query<EntityIdeaExtProp>("select ep_key as key, ep_value as value from MessageExtProp where message_id = @articleId order by ep_key",
                new { articleId });
            article.SystemTags = Db.Query<EntityTag>("select t.tag_id, t.project_id, t.label, t.type, t.ext_id from MessageTag x join Tag t on t.tag_id = x.tag_id " +
                "where x.message_id = @articleId order by t.label", new { articleId });
            article.Themes = Db.Query<EntityTag>("select t.tag_id, t.project_id, t.label, t.type, t.ext_id, t.parent_tag_id as parent_category_id from MessageCategory x " +
                "join Tag t on t.tag_id = x.tag_id where x.message_id = @articleId order by t.label", new { articleId });
            // Column list comes from ServicesList.Columns over the List row joined as l, ordered
            // by list title.
            article.Destinations = Db.Query<EntityList>("select " + ServicesList.Columns + " from MessageList d join List l on l.list_id = d.list_id " +
                "where d.message_id = @articleId order by l.title", new { articleId });
            return article;
        }

        public static EntityArticle Create(int projectId, int authorId, string title, string content, bool allowComments, string destinationType, int destinationId,
            bool highlighted = false)
        {
            // Booleans are stored as 1/0 and the type is fixed to 'A'. returning message_id hands
            // back the new id.
            int articleId = Db.Scalar<int>("insert into Message (project_id, author_id, title, content, allow_comments, destination_type, destination_id, type, is_highlighted) " +
                "values (@projectId, @authorId, @title, @content, @allow, @destinationType, @destinationId, 'A', @highlighted) returning message_id",
                new { projectId, authorId, title, content, allow = allowComments ? 1 : 0, destinationType, destinationId, highlighted = highlighted ? 1 : 0 });
            // Re-reads so the caller gets the fully loaded article.
            return Get(articleId);
        }

        /// <summary>
        /// Records the uploaded image (its file name) as the article's illustration and returns that name.
        /// </summary>
        public static string SaveIllustration(EntityArticle article, string path)
        {
            string fileName = Path.GetFileName((path ?? string.Empty).Replace('\\', '/'));
            Db.Execute("update Message set illustration = @fileName where message_id = @ArticleId", new { fileName, article.ArticleId });
            return fileName;
        }

        /// <summary>
        /// Copies the article under the author, its title prefixed; with copyLinks its extended properties, tags, themes and
        /// destinations are copied too, and the copy gets the culture as its "lng" property. Returns the id of the copy.
        /// </summary>
        public static int Clone(int articleId, int authorId, string prefix, bool copyLinks, string culture)
        {
            // Copies the row in one insert…select, replacing the author and prefixing the title.
            // For example, prefix "Copy - " and title "News" give "Copy - News", and a null title
            // gives just the prefix. An unknown articleId selects no row, so nothing is returned
            // and ?? 0 yields 0.
            int cloneId = Db.Scalar<int?>("insert into Message (project_id, parent_id, author_id, title, content, status, event_type, start_date, end_date, capacity, " +
                "is_highlighted, highlighted_from, highlighted_to, type, allow_comments, destination_type, destination_id, location, illustration) " +
                "select project_id, parent_id, @authorId, @prefix || coalesce(title, ''), content, status, event_type, start_date, end_date, capacity, " +
                "is_highlighted, highlighted_from, highlighted_to, type, allow_comments, destination_type, destination_id, location, illustration " +
                "from Message where message_id = @articleId returning message_id", new { articleId, authorId, prefix = prefix ?? string.Empty }) ?? 0;
            // Link rows are copied only when a copy was actually created.
            if (cloneId > 0 && copyLinks)
            {
                // Four inserts run as one command sharing one parameter object, each copying the
                // source's rows under cloneId.
                Db.Execute("insert into MessageExtProp (message_id, ep_key, ep_value) select @cloneId, ep_key, ep_value from MessageExtProp where message_id = @articleId; " +
                    "insert into MessageTag (message_id, tag_id) select @cloneId, tag_id from MessageTag where message_id = @articleId; " +
                    "insert into MessageCategory (message_id, tag_id) select @cloneId, tag_id from MessageCategory where message_id = @articleId; " +
                    "insert into MessageList (message_id, list_id) select @cloneId, list_id from MessageList where message_id = @articleId", new { cloneId, articleId });
                // A blank or whitespace culture adds no "lng" property.
                if (!string.IsNullOrWhiteSpace(culture))
                {
                    // Upsert: a copied "lng" property is overwritten with the culture. on conflict
                    // (message_id, ep_key) requires a unique key on that pair.
                    Db.Execute("insert into MessageExtProp (message_id, ep_key, ep_value) values (@cloneId, 'lng', @culture) " +
                        "on conflict (message_id, ep_key) do update set ep_value = excluded.ep_value", new { cloneId, culture });
                }
            }
            // 0 means no article was copied.
            return cloneId;
        }
    }
}
