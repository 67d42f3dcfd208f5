/*
 * Stores and reads manager links in PMemberManager, where manager_id and pm_id are both
 * ProjectMember pm_ids. Create and the two delete methods write links. GetManagers goes from a
 * managed member to its managers' names. GetManages goes the other way and returns full member
 * rows, and IsPMemberManager returns only true or false.
 */
using System.Collections.Generic;
using Entities;

namespace Services
{
    /// <summary>
    /// Manager links between project members (table PMemberManager: manager_id manages pm_id).
    /// </summary>
    public static class ServicesPMemberManager
    {
        /// <summary>
        /// A pair that already exists is left as it is, so the first source stays and no error is
        /// raised. A null source is stored as an empty string.
        /// </summary>
        public static void Create(int managerId, int managedId, string source = "") =>
            Db.Execute("insert into PMemberManager (manager_id, pm_id, source) values (@managerId, @managedId, @source) on conflict (manager_id, pm_id) do nothing",
                new { managerId, managedId, source = source ?? "" });

        public static void Delete(int managerId, int managedId) =>
            Db.Execute("delete from PMemberManager where manager_id = @managerId and pm_id = @managedId", new { managerId, managedId });

        /// <summary>
        /// Drops every link in which the member is the managed side; links in which it manages
        /// others stay.
        /// </summary>
        public static void RemoveManagers(int managedId) =>
            Db.Execute("delete from PMemberManager where pm_id = @managedId", new { managedId });

        /// <summary>
        /// Joins the manager's pm_id through ProjectMember to Member for name and email. full_name
        /// is trimmed, so a missing first or last name leaves no stray space.
        /// </summary>
        public static List<EntityPMemberManager> GetManagers(int projectMemberId) =>
            Db.Query<EntityPMemberManager>(
                "select mm.manager_id as project_manager_id, mm.pm_id as project_member_id, mm.source, m.fname as first_name, m.lname as last_name, m.email, " +
                "trim(coalesce(m.fname, '') || ' ' || coalesce(m.lname, '')) as full_name from PMemberManager mm " +
                "join ProjectMember pm on pm.pm_id = mm.manager_id join Member m on m.member_id = pm.member_id where mm.pm_id = @projectMemberId",
                new { projectMemberId });

        public static List<EntityPMember> GetManages(int projectMemberId) =>
            Db.Query<EntityPMember>(ServicesPMember.PMSelect + " join PMemberManager mm on mm.pm_id = pm.pm_id where mm.manager_id = @projectMemberId order by m.lname, m.fname",
                new { projectMemberId });

        /// <summary>Whether the manager manages the project member, or anybody when projectMemberId is 0.</summary>
        public static bool IsPMemberManager(int managerId, int projectMemberId) =>
            Db.Scalar<bool>("select exists (select 1 from PMemberManager where manager_id = @managerId and (@projectMemberId = 0 or pm_id = @projectMemberId))",
                new { managerId, projectMemberId });
    }
}
