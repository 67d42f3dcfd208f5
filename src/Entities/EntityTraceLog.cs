/*
 * One trace-log row: a project member's verb on an object type and an optional object id, with a
 * JSON payload and a creation time.
 */
using System;

namespace Entities
{
    public class EntityTraceLog
    {
        public int Id { get; set; }
        public int ProjectId { get; set; }
        public int ProjectMemberId { get; set; }
        public string Verb { get; set; }
        public string ObjectType { get; set; }
        public int? ObjectId { get; set; }
        public string Json { get; set; }
        public DateTime CreationDate { get; set; }
    }
}
