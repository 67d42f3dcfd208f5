using System.Collections.Generic;

namespace Socle.Contract.ResourceTrainingBlock
{
    /// <summary>
    /// Filter of ResourceTrainingService.SearchResourceTraining; a null field does not filter.
    /// MatchStatus lists the statuses kept (a null or empty entry keeps rows without status);
    /// SortingPropertyName is a column of IdeaAsgn (e.g. "status_date").
    /// </summary>
    public class ResourceTrainingSearchDTO
    {
        public int? ResourceId { get; set; }
        public int? ProjectMemberId { get; set; }
        public int? EventId { get; set; }
        public bool? IsExcluded { get; set; }
        public List<string> MatchStatus { get; set; }
        public string SortingPropertyName { get; set; }
        public bool? Ascending { get; set; }
    }
}
