/*
 * Wraps one row of the Member table. The id constructor loads names, culture and country, and
 * Update writes them back. Project-member lookups and password reads and writes go by project id
 * or email and run against the database directly.
 */
using Entities;
using Services;

namespace kernel
{
    /// <summary>
    /// A member account (row of Member) loaded and saved as an active record.
    /// </summary>
    public class Member
    {
        public int MemberId { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Culture { get; set; }
        public string Country { get; set; }

        public Member()
        {
        }

        public Member(int memberId)
        {
            // The columns are aliased to the property names. If there is no row, every property
            // keeps its default and MemberId stays 0.
            var row = Db.First<Member>("select member_id, email, fname as first_name, lname as last_name, culture, country from Member where member_id = @memberId", new { memberId });
            if (row != null)
            {
                MemberId = row.MemberId;
                Email = row.Email;
                FirstName = row.FirstName;
                LastName = row.LastName;
                Culture = row.Culture;
                Country = row.Country;
            }
        }

        /// <summary>Saves names, culture and country; values left null keep the stored ones.</summary>
        public void Update()
        {
            // Coalesce keeps the stored value only for null; an empty string does overwrite it.
            Db.Execute("update Member set fname = coalesce(@FirstName, fname), lname = coalesce(@LastName, lname), culture = coalesce(@Culture, culture), "
                + "country = coalesce(@Country, country) where member_id = @MemberId", new { FirstName, LastName, Culture, Country, MemberId });
        }

        public EntityPMember GetProjectMember(int projectId)
        {
            return ServicesMember.GetProjectMember(projectId, MemberId);
        }

        public int GetProjectMemberId(int projectId)
        {
            // 0 when the member does not belong to that project.
            return Db.Scalar<int?>("select pm_id from ProjectMember where project_id = @projectId and member_id = @MemberId", new { projectId, MemberId }) ?? 0;
        }

        /// <summary>The stored (hashed) password of the member of that email.</summary>
        public string GetPassword(string email)
        {
            // Email matching ignores case. If several members share an email, the lowest member_id
            // wins, and null is returned when none matches.
            return Db.First<string>("select password from Member where lower(email) = lower(@email) order by member_id limit 1", new { email });
        }

        public static void UpdatePassword(string password, string email)
        {
            // Updates every member whose email matches without regard to case, not just this
            // instance's member.
            Db.Execute("update Member set password = @password where lower(email) = lower(@email)", new { password, email });
        }
    }
}
