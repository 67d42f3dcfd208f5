/*
 * Treats two registrations as equal when they share a ProjectMemberId, so Distinct or a set keeps
 * one registration per member and drops every other field from the comparison.
 */
using System.Collections.Generic;

namespace Entities
{
    /// <summary>Compares EntityEventRegistration by ProjectMemberId.</summary>
    public class EntityEventRegistrationDistinctMember : IEqualityComparer<EntityEventRegistration>
    {
        public bool Equals(EntityEventRegistration x, EntityEventRegistration y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }
            if (x == null || y == null)
            {
                return false;
            }
            return x.ProjectMemberId == y.ProjectMemberId;
        }

        /// <summary>
        /// Null hashes to 0, which stays consistent with Equals, where two nulls are equal through
        /// ReferenceEquals.
        /// </summary>
        public int GetHashCode(EntityEventRegistration obj) => obj == null ? 0 : obj.ProjectMemberId.GetHashCode();
    }
}
