/*
 * Lets sets and Distinct treat session items as equal by SessionId alone, so two rows of session
 * 42 with different resources count once.
 */
using System.Collections.Generic;

namespace Models.Areas.BackOffice
{
    /// <summary>Two items are the same when they show the same session.</summary>
    public class VMSessionItemComparer : IEqualityComparer<VMSessionItem>
    {
        public bool Equals(VMSessionItem x, VMSessionItem y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }
            if (x == null || y == null)
            {
                return false;
            }
            return x.SessionId == y.SessionId;
        }

        public int GetHashCode(VMSessionItem obj)
        {
            // Null hashes to 0, which matches Equals treating two nulls as equal.
            return obj == null ? 0 : obj.SessionId.GetHashCode();
        }
    }
}
