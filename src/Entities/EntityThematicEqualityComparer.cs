/*
 * Lets Distinct and hash sets treat two thematic records as equal when they share ThematicId,
 * whatever their other fields.
 */
using System.Collections.Generic;

namespace Entities
{
    /// <summary>Compares EntityThematic by ThematicId.</summary>
    public class EntityThematicEqualityComparer : IEqualityComparer<EntityThematic>
    {
        public bool Equals(EntityThematic x, EntityThematic y)
        {
            // The same reference is equal, including when both are null.
            if (ReferenceEquals(x, y))
            {
                return true;
            }
            if (x == null || y == null)
            {
                return false;
            }
            return x.ThematicId == y.ThematicId;
        }

        public int GetHashCode(EntityThematic obj) => obj == null ? 0 : obj.ThematicId.GetHashCode();
    }
}
