using System.Collections.Generic;

namespace Entities
{
    /// <summary>An article: a message with an illustration, themes, system tags and destination lists.</summary>
    public class EntityArticle : EntityMessage
    {
        public int ArticleId
        {
            get { return MessageId; }
            set { MessageId = value; }
        }

        /// <summary>The article's extended properties (same list as MessageExpPropList).</summary>
        public List<EntityIdeaExtProp> ArticleExpPropList
        {
            get { return MessageExpPropList; }
            set { MessageExpPropList = value; }
        }

        public string Illustration { get; set; }
        public List<EntityTag> SystemTags { get; set; } = new List<EntityTag>();
        public List<EntityTag> Themes { get; set; } = new List<EntityTag>();
        public List<EntityList> Destinations { get; set; } = new List<EntityList>();
    }
}
