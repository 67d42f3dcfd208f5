/*
 * Names a recommended object by its type and string id, with a creation date.
 */
using System;

namespace Entities
{
    public class EntityRecommendation
    {
        public string ObjectType { get; set; }
        public string ObjectId { get; set; }
        public DateTime CreationDate { get; set; }
    }
}
