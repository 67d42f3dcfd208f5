namespace Entities.Planning
{
    /// <summary>One session cell of the planning calendar; the lower-case names are the calendar's JSON fields.</summary>
    public class PlanningElement
    {
        public string id { get; set; }
        public int realId { get; set; }
        public string externalId { get; set; }
        public string title { get; set; }
        /// <summary>Start as "yyyy-MM-ddTHH:mm:ss".</summary>
        public string start { get; set; }
        /// <summary>End as "yyyy-MM-ddTHH:mm:ss".</summary>
        public string end { get; set; }
        public string color { get; set; }
        public string className { get; set; }
        /// <summary>HTML of the "[registered/capacity]" badge.</summary>
        public string registration { get; set; }
        public int promotionId { get; set; }
        public int resourceId { get; set; }
    }
}
