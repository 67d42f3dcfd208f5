/*
 * Holds one assignment record of a resource (IdeaId), the type that EntityIdea's training lookups
 * return. It carries a status and its date, optional target and score dates, a score, elapsed
 * time, and an optional event and mandatory flag.
 */
using System;

namespace Entities
{
    public class EntityIdeaAsgn
    {
        public int IdeaAsgnId { get; set; }
        public int IdeaId { get; set; }
        public int? ProjectMemberId { get; set; }
        public int? EventId { get; set; }
        public string Title { get; set; }
        public string Status { get; set; }
        public DateTime StatusDate { get; set; }
        public DateTime? TargetDate { get; set; }
        public int Score { get; set; }
        public DateTime? ScoreDate { get; set; }
        public int Elapsedtime { get; set; }
        public string ExternalId { get; set; }
        public bool? Mandatory { get; set; }
    }
}
