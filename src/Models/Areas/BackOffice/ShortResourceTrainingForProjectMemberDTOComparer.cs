/*
 * Compares rows by ProjectMemberId only, so LINQ Distinct keeps the first row for each member and
 * a hash set holds one row per member.
 */
using System.Collections.Generic;
using Socle.Contract.ResourceTrainingBlock;

namespace Models.Areas.BackOffice
{
    /// <summary>Two rows are the same when they are about the same project member.</summary>
    public class ShortResourceTrainingForProjectMemberDTOComparer : IEqualityComparer<ShortResourceTrainingForProjectMemberDTO>
    {
        public bool Equals(ShortResourceTrainingForProjectMemberDTO x, ShortResourceTrainingForProjectMemberDTO y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }
            // If exactly one side is null the rows are unequal; the case where both are null was
            // already handled by the reference check.
            if (x == null || y == null)
            {
                return false;
            }
            return x.ProjectMemberId == y.ProjectMemberId;
        }

        /// <summary>
        /// Hashes the same key that Equals compares, as hash-based collections require.
        /// </summary>
        public int GetHashCode(ShortResourceTrainingForProjectMemberDTO obj)
        {
            return obj == null ? 0 : obj.ProjectMemberId.GetHashCode();
        }
    }
}
