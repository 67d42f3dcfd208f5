/*
 * Lets collections dedupe or look up resources by IdeaId alone, ignoring every other field; two
 * nulls are equal, and a null is never equal to a non-null.
 */
using System.Collections.Generic;

namespace Entities
{
    /// <summary>Compares EntityIdea by IdeaId.</summary>
    public class EntityIdeaComparer : IEqualityComparer<EntityIdea>
    {
        public bool Equals(EntityIdea x, EntityIdea y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }
            if (x == null || y == null)
            {
                return false;
            }
            return x.IdeaId == y.IdeaId;
        }

        /// <summary>
        /// Hashing null to 0 keeps GetHashCode consistent with Equals.
        /// </summary>
        public int GetHashCode(EntityIdea obj) => obj == null ? 0 : obj.IdeaId.GetHashCode();
    }
}
