/*
 * Reads and updates member accounts, their project memberships and their additional emails in the
 * Member, ProjectMember and MemberAdditionalEmail tables. Two shared column lists shape the rows:
 * Columns for a bare member, and PMemberColumns for a membership joined to its member.
 * PMemberColumns turns integer flags into booleans and builds display names. Email lookups and
 * removals trim the input and compare in lowercase, so addresses match regardless of case.
 */
using System;
using System.Collections.Generic;
using Entities;

namespace Services
{
    /// <summary>
    /// Members (accounts) and their project memberships: Member, ProjectMember, MemberAdditionalEmail.
    /// </summary>
    public static class ServicesMember
    {
        internal const string Columns = "m.member_id, m.email, m.email as email_calcultated, m.fname as first_name, m.lname as last_name, m.culture, m.country, m.gender, m.is_external, m.api_consumer_ext_id";

        /// <summary>
        /// Names are trimmed after joining, so a member with only a last name gets "Smith" rather
        /// than " Smith". Culture falls back from the membership to the member when the
        /// membership's own is null.
        /// </summary>
        internal const string PMemberColumns = "pm.pm_id as p_member_id, pm.member_id, pm.project_id, m.email, m.fname as first_name, m.lname as last_name, " +
            "trim(coalesce(m.fname, '') || ' ' || coalesce(m.lname, '')) as full_name, trim(coalesce(m.lname, '') || ' ' || coalesce(m.fname, '')) as reverted_full_name, " +
            "coalesce(pm.culture, m.culture) as culture, (pm.disabled <> 0) as is_disabled, (pm.ishidden <> 0) as is_hidden, (pm.isowner <> 0) as is_owner";

        public static EntityMember Get(int memberId, bool cached = false) =>
            Db.First<EntityMember>("select " + Columns + " from Member m where m.member_id = @memberId", new { memberId });

        /// <summary>
        /// Several accounts can match once case is ignored; the lowest member id wins.
        /// </summary>
        public static EntityMember GetByEmail(string email) =>
            Db.First<EntityMember>("select " + Columns + " from Member m where lower(m.email) = lower(@email) order by m.member_id", new { email = email?.Trim() });

        public static IEnumerable<EntityMember> GetByAdditionalEmail(string email) =>
            Db.Query<EntityMember>("select " + Columns + " from Member m join MemberAdditionalEmail a on a.member_id = m.member_id where lower(a.email) = lower(@email)",
                new { email = email?.Trim() });

        /// <summary>The member when the password hash is his, null otherwise.</summary>
        public static EntityMember GetMember(int memberId, string passwordHash) =>
            Db.First<EntityMember>("select " + Columns + " from Member m where m.member_id = @memberId and m.password = @passwordHash", new { memberId, passwordHash });

        /// <summary>
        /// Every membership of the project is joined, disabled or hidden ones included.
        /// </summary>
        public static List<EntityMember> GetMembers(int projectId) =>
            Db.Query<EntityMember>("select " + Columns + " from Member m join ProjectMember pm on pm.member_id = m.member_id where pm.project_id = @projectId order by m.lname, m.fname",
                new { projectId });

        public static EntityPMember GetProjectMember(int projectId, int memberId)
        {
            var projectMember = Db.First<EntityPMember>("select " + PMemberColumns + " from ProjectMember pm join Member m on m.member_id = pm.member_id " +
                "where pm.project_id = @projectId and pm.member_id = @memberId", new { projectId, memberId });
            // The full account is attached by a second query only when a membership was found.
            if (projectMember != null)
                projectMember.Member = Get(memberId);
            return projectMember;
        }

        /// <summary>The project member id of the member in the project, 0 when he has none (or only a disabled one).</summary>
        public static int GetProjectMemberId(int projectId, int memberId, bool includeDisabled = false) =>
            Db.Scalar<int?>("select pm_id from ProjectMember where project_id = @projectId and member_id = @memberId and (@includeDisabled or disabled = 0) order by pm_id limit 1",
                new { projectId, memberId, includeDisabled }) ?? 0;

        /// <summary>
        /// Only email, names and culture change; password and flags stay as they are.
        /// </summary>
        public static void Update(EntityMember member) =>
            Db.Execute("update Member set email = @Email, fname = @FirstName, lname = @LastName, culture = @Culture where member_id = @MemberId", member);

        /// <summary>
        /// The caller supplies the hash; GetMember compares against the same column.
        /// </summary>
        public static void UpdatePassword(string passwordHash, int memberId) =>
            Db.Execute("update Member set password = @passwordHash where member_id = @memberId", new { passwordHash, memberId });

        /// <summary>Sets the member's email and erases his password.</summary>
        public static void ErasePassword(string email, int memberId) =>
            Db.Execute("update Member set email = @email, password = null where member_id = @memberId", new { email, memberId });

        public static void UpdatePasswordAndEmail(string passwordHash, string email, int memberId) =>
            Db.Execute("update Member set email = @email, password = @passwordHash where member_id = @memberId", new { passwordHash, email, memberId });

        /// <summary>
        /// The time comes from the database clock, not the application's.
        /// </summary>
        public static void UpdateLastConnection(int memberId) =>
            Db.Execute("update Member set lastconn = now() where member_id = @memberId", new { memberId });

        public static List<string> GetAdditionalEmails(int memberId) =>
            Db.Query<string>("select email from MemberAdditionalEmail where member_id = @memberId order by email", new { memberId });

        /// <summary>
        /// The address is trimmed before it is stored, and an insert that hits a conflict is
        /// skipped without error.
        /// </summary>
        public static void AddAdditionalEmail(string email, int memberId) =>
            Db.Execute("insert into MemberAdditionalEmail (member_id, email) values (@memberId, @email) on conflict do nothing", new { memberId, email = email?.Trim() });

        public static void RemoveAdditionalEmail(string email, int memberId) =>
            Db.Execute("delete from MemberAdditionalEmail where member_id = @memberId and lower(email) = lower(@email)", new { memberId, email = email?.Trim() });

        /// <summary>Replaces the member's additional email by the given one (none when empty).</summary>
        public static void UpdateAdditionalEmail(int memberId, string email)
        {
            // All of the member's additional addresses are removed first, so at most one remains
            // afterwards; blank or whitespace input leaves none.
            Db.Execute("delete from MemberAdditionalEmail where member_id = @memberId", new { memberId });
            if (!string.IsNullOrWhiteSpace(email))
                AddAdditionalEmail(email, memberId);
        }
    }
}
