using System.Collections.Generic;

namespace Entities
{
    /// <summary>Compares EntityPMember by PMemberId.</summary>
    public class EntityPMemberComparer : IEqualityComparer<EntityPMember>
    {
        /// <summary>
        /// Lets collections dedupe or look up project members by PMemberId alone, ignoring MemberId
        /// and every other field; two nulls are equal, and a null is never equal to a non-null.
        /// </summary>
        public bool Equals(EntityPMember x, EntityPMember y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }
            if (x == null || y == null)
            {
                return false;
            }
            return x.PMemberId == y.PMemberId;
        }

        /// <summary>
        /// Hashing null to 0 keeps GetHashCode consistent with Equals.
        /// </summary>
        public int GetHashCode(EntityPMember obj) => obj == null ? 0 : obj.PMemberId.GetHashCode();
    }
}
