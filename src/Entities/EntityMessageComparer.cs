/*
 * Lets collections dedupe or look up messages, including events, by MessageId alone, ignoring
 * every other field; two nulls are equal, and a null is never equal to a non-null.
 */
using System.Collections.Generic;

namespace Entities
{
    /// <summary>Compares EntityMessage by MessageId.</summary>
    public class EntityMessageComparer : IEqualityComparer<EntityMessage>
    {
        public bool Equals(EntityMessage x, EntityMessage y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }
            if (x == null || y == null)
            {
                return false;
            }
            return x.MessageId == y.MessageId;
        }

        /// <summary>
        /// Hashing null to 0 keeps GetHashCode consistent with Equals.
        /// </summary>
        public int GetHashCode(EntityMessage obj) => obj == null ? 0 : obj.MessageId.GetHashCode();
    }
}
