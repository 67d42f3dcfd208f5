using Services;

namespace kernel
{
    /// <summary>
    /// An article: a message of type "A".
    /// </summary>
    public class Article : Message
    {
        public int ArticleId => MessageId;

        public Article()
        {
        }

        public Article(int articleId) : base(articleId)
        {
        }

        /// <summary>Deletes the article with everything that hangs on it; false when it does not exist.</summary>
        public bool Delete()
        {
            if (MessageId <= 0)
            {
                return false;
            }
            return ServicesMessage.Delete(MessageId);
        }
    }
}
