/*
 * Manages organisation units: their rows and label translations, extended properties, illustration
 * file name, the project members linked through PMemberOrganisation, and one member list per unit
 * (a List whose ext id is "ORG_" plus the unit id). Readers use Select, which adds
 * translated_label from ObjectLng for the @lng parameter and falls back to the plain label.
 * SaveOrganizationDestination finds or creates a unit's list and stores its id in listid,
 * GenerateProjectMembersDestination refills that list from the members of dbo.GetOrgChildren, and
 * Ancestors climbs parent_org so a move or a membership change reaches every unit above.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Entities;
using kernel.Enums;

namespace Services
{
    /// <summary>
    /// Organisation units: Organisation, OrganisationExtProp, their members (PMemberOrganisation) and member lists.
    /// </summary>
    public static class ServicesOrganisation
    {
        /// <summary>
        /// A null parent_org becomes 0 and the numeric disabled column becomes a boolean, so
        /// callers test ParentOrganisationId == 0 for a top-level unit.
        /// </summary>
        internal const string Columns = "o.org_id as organization_id, o.project_id, coalesce(o.parent_org, 0) as parent_organisation_id, o.label, o.ext_id, " +
            "(o.disabled <> 0) as is_disabled, o.listid as list_id, o.cdate as creation_date";

        const string Select = "select " + Columns + ", coalesce((select value from ObjectLng t where t.kind = 'Organisation' and t.object_id = o.org_id " +
            "and t.field = 'label' and t.lng = @lng), o.label) as translated_label from Organisation o ";

        /// <summary>
        /// lng is supplied only because Select needs the parameter.
        /// </summary>
        public static EntityOrganization Get(int organizationId) =>
            Db.First<EntityOrganization>(Select + "where o.org_id = @organizationId", new { organizationId, lng = "" });

        public static EntityOrganization GetByExtId(string extId, int projectId, string lng) =>
            Db.First<EntityOrganization>(Select + "where o.ext_id = @extId and o.project_id = @projectId", new { extId, projectId, lng });

        /// <summary>
        /// Only direct children are returned, sorted by sort_order, then label.
        /// </summary>
        public static List<EntityOrganization> GetChildren(int organizationId, string lng) =>
            Db.Query<EntityOrganization>(Select + "where o.parent_org = @organizationId order by o.sort_order, o.label", new { organizationId, lng });

        /// <summary>All organisation units; isLowest keeps only the units without children, returnEmptyOrg keeps those without members.</summary>
        public static List<EntityOrganization> GetAllOrganisations(bool isLowest, bool returnEmptyOrg) =>
            Db.Query<EntityOrganization>(Select + "where (not @isLowest or not exists (select 1 from Organisation c where c.parent_org = o.org_id)) " +
                "and (@returnEmptyOrg or exists (select 1 from PMemberOrganisation p where p.org_id = o.org_id)) order by o.project_id, o.sort_order, o.label",
                new { isLowest, returnEmptyOrg, lng = "" });

        /// <summary>
        /// The store yields ids and each is read with its own Get query; ids whose unit does not
        /// read back are dropped.
        /// </summary>
        public static List<EntityOrganization> GetOrganizationsByExtProp(string key, string value, bool useLike = false) =>
            ExtPropStore.FindIds(ExtPropStore.Organisation, key, value, useLike).Select(Get).Where(x => x != null).ToList();

        public static EntityOrganization Create(int projectId, string label, int projectMemberId, int sortCat, int parentId)
        {
            // A parentId of 0 is stored as null, making a top-level unit; the created unit is read
            // back through Get.
            var id = Db.Scalar<int>("insert into Organisation (project_id, label, sort_order, parent_org) values (@projectId, @label, @sortCat, nullif(@parentId, 0)) returning org_id",
                new { projectId, label, sortCat, parentId });
            return Get(id);
        }

        /// <summary>
        /// ParentOrganisationId 0 is stored as null, as in Create; project_id and sort_order are
        /// not written, and member lists are not refilled here
        /// (GenerateProjectMembersDestinationParentChange does that after a move).
        /// </summary>
        public static void Update(EntityOrganization organization) =>
            Db.Execute("update Organisation set label = @Label, ext_id = @ExtId, parent_org = nullif(@ParentOrganisationId, 0), " +
                "disabled = case when @IsDisabled then 1 else 0 end, listid = @ListId where org_id = @OrganizationId", organization);

        /// <summary>
        /// Revoking only sets the disabled flag; memberships and the unit's member list remain.
        /// </summary>
        public static void Revoke(int organizationId) => Db.Execute("update Organisation set disabled = 1 where org_id = @organizationId", new { organizationId });

        public static void UnRevoke(int organizationId) => Db.Execute("update Organisation set disabled = 0 where org_id = @organizationId", new { organizationId });

        /// <summary>
        /// A missing property is passed through as the store returns it, without the "" fallback
        /// used for messages and project members.
        /// </summary>
        public static string GetExtProp(string key, int organizationId) => ExtPropStore.Get(ExtPropStore.Organisation, key, organizationId);

        public static List<KeyValuePair<string, string>> GetExtProps(int organizationId) => ExtPropStore.GetAll(ExtPropStore.Organisation, organizationId);

        public static void SetExtProp(int organizationId, string key, string value) => ExtPropStore.Set(ExtPropStore.Organisation, key, value, organizationId);

        public static void DropExtProp(string key, int organizationId) => ExtPropStore.Drop(ExtPropStore.Organisation, key, organizationId);

        /// <summary>
        /// Uses the same kind and field names ('Organisation', 'label') that Select looks up in
        /// ObjectLng for translated_label.
        /// </summary>
        public static int AddTranslation(string lng, string value, int organizationId) => LngStore.Set("Organisation", "label", lng, value, organizationId);

        public static int AddDescrTranslation(string lng, string value, int organizationId) => LngStore.Set("Organisation", "descr", lng, value, organizationId);

        public static string GetTranslatedLabel(int organizationId, string lng) => LngStore.Get("Organisation", "label", lng, organizationId);

        public static string GetTranslatedDescr(string lng, int organizationId) => LngStore.Get("Organisation", "descr", lng, organizationId);

        /// <summary>Keeps the image file name of the unit and returns it.</summary>
        public static string SaveIllustration(string path, int organizationId, int projectId)
        {
            // Only the file name is kept, e.g. "C:\img\org\logo.png" gives "logo.png"; the name is
            // returned even when no row matched the unit and project pair and nothing was updated.
            var name = Path.GetFileName(path);
            Db.Execute("update Organisation set illustration = @name where org_id = @organizationId and project_id = @projectId", new { name, organizationId, projectId });
            return name;
        }

        /// <summary>The image path of the unit under the prefix, null when it has none.</summary>
        public static string GetIllustration(string prefix, int projectId, EntityOrganization organization)
        {
            // The illustration is read fresh from the row by the entity's id; a null organization
            // skips the query.
            var name = organization == null ? null :
                Db.First<string>("select illustration from Organisation where org_id = @id", new { id = organization.OrganizationId });
            // prefix is joined as is, so it must end with its own separator, e.g. "/media/org/" +
            // "logo.png"; an empty or null name gives null.
            return string.IsNullOrEmpty(name) ? null : prefix + name;
        }

        /// <summary>Project members of the unit (depth 1) or of the unit and its descendants, with the role when given.</summary>
        public static List<EntityPMember> GetMemberFromRole(int organizationId, int depth, int projectId, OrganizationMemberRole? role, bool? returnDisabled) =>
            Db.Query<EntityPMember>("select distinct " + ServicesMember.PMemberColumns + ", m.lname, m.fname from PMemberOrganisation x " +
                "join ProjectMember pm on pm.pm_id = x.pm_id join Member m on m.member_id = pm.member_id where pm.project_id = @projectId " +
                "and (x.org_id = @organizationId or (@depth > 1 and x.org_id in (select org_id from dbo.GetOrgChildren(@organizationId)))) " +
                "and (@role::int is null or x.role = @role) and (coalesce(@returnDisabled, false) or pm.disabled = 0) order by m.lname, m.fname",
                new { organizationId, depth, projectId, role = (int?)role, returnDisabled });

        const string InChargeOf = "select distinct pm.pm_id from PMemberOrganisation r cross join lateral dbo.GetOrgChildren(r.org_id) c " +
            "join PMemberOrganisation x on x.org_id = c.org_id join ProjectMember pm on pm.pm_id = x.pm_id " +
            "where r.pm_id = @projectMemberId and r.role = @role and x.pm_id <> @projectMemberId";

        /// <summary>
        /// enabledOnly appends a filter on pm.disabled; the enum is passed as its integer value.
        /// </summary>
        static IEnumerable<int> Collaborators(int projectMemberId, OrganizationMemberRole role, bool enabledOnly) =>
            Db.Query<int>(InChargeOf + (enabledOnly ? " and pm.disabled = 0" : ""), new { projectMemberId, role = (int)role });

        /// <summary>
        /// InChargeOf is nested as an in (...) subquery, so sorting by name happens in the outer
        /// select and full member rows are returned.
        /// </summary>
        static IEnumerable<EntityPMember> CollaboratorsWithInformation(int projectMemberId, OrganizationMemberRole role) =>
            Db.Query<EntityPMember>("select " + ServicesMember.PMemberColumns + " from ProjectMember pm join Member m on m.member_id = pm.member_id " +
                "where pm.pm_id in (" + InChargeOf + ") order by m.lname, m.fname", new { projectMemberId, role = (int)role });

        /// <summary>
        /// The five public methods below differ only in role (ResponsableIF or Superviseur), in the
        /// disabled filter and in returning ids or full members.
        /// </summary>
        public static IEnumerable<int> GetCollaboratorForOrganizationInChargeOf(int projectMemberId) =>
            Collaborators(projectMemberId, OrganizationMemberRole.ResponsableIF, false);

        public static IEnumerable<int> GetEnabledCollaboratorForOrganizationInChargeOf(int projectMemberId) =>
            Collaborators(projectMemberId, OrganizationMemberRole.ResponsableIF, true);

        public static IEnumerable<EntityPMember> GetCollaboratorWithInformationForOrganizationInChargeOf(int projectMemberId) =>
            CollaboratorsWithInformation(projectMemberId, OrganizationMemberRole.ResponsableIF);

        public static IEnumerable<int> GetCollaboratorForSupervisor(int projectMemberId) =>
            Collaborators(projectMemberId, OrganizationMemberRole.Superviseur, false);

        public static IEnumerable<EntityPMember> GetCollaboratorWithInformationForSupervisor(int projectMemberId) =>
            CollaboratorsWithInformation(projectMemberId, OrganizationMemberRole.Superviseur);

        /// <summary>Creates the member list of the unit (ext id ORG_id) and links it to the unit.</summary>
        public static EntityList SaveOrganizationDestination(int projectId, int projectMemberId, int organizationId)
        {
            var organization = Get(organizationId);
            // Without the unit there is no label for a new list, so null is returned.
            if (organization == null)
                return null;
            // A list already carrying the ext id is reused, e.g. unit 42 looks for "ORG_42"; only
            // otherwise is one created, titled with the unit label, so repeated calls keep a
            // single list.
            var list = ServicesList.GetByExtId(projectId, "ORG_" + organizationId)
                ?? ServicesList.Create(projectId, projectMemberId, organization.Label, string.Empty, true, "ORG_" + organizationId, false);
            // listid is written even when it already held this list's id.
            Db.Execute("update Organisation set listid = @listId where org_id = @organizationId", new { listId = list.ListId, organizationId });
            return list;
        }

        /// <summary>Refills the member list of the unit with the members of the unit and of its descendants.</summary>
        public static bool GenerateProjectMembersDestination(int organizationId, int authorId)
        {
            var organization = Get(organizationId);
            // false when the unit no longer exists.
            if (organization == null)
                return false;
            var listId = (int?)organization.ListId;
            // A ListId of null or 0 means the unit has no list yet, so one is created on demand,
            // with authorId passed as the creating project member.
            if ((listId ?? 0) == 0)
                listId = SaveOrganizationDestination(organization.ProjectId, authorId, organizationId)?.ListId;
            // false when no list could be obtained.
            if (listId == null)
                return false;
            // The first statement removes list members not found in the unit or any unit from
            // dbo.GetOrgChildren, the second adds the missing ones while conflicts keep existing
            // rows. Example: list {1, 2, 3} with unit members {2, 3, 4} becomes {2, 3, 4}; members
            // put on the list by other means are removed too.
            Db.Execute("delete from PMList where list_id = @listId and pm_id not in (select x.pm_id from PMemberOrganisation x join dbo.GetOrgChildren(@organizationId) c on c.org_id = x.org_id); " +
                "insert into PMList (list_id, pm_id) select distinct @listId, x.pm_id from PMemberOrganisation x join dbo.GetOrgChildren(@organizationId) c on c.org_id = x.org_id " +
                "on conflict do nothing", new { listId, organizationId });
            return true;
        }

        /// <summary>After a move of the unit, refills the lists of its old and new ancestors.</summary>
        public static void GenerateProjectMembersDestinationParentChange(int organizationId, int oldOrganizationId, int authorId)
        {
            // Ancestors includes the unit itself, and Union drops ids shared by both chains so
            // each unit is refilled once, e.g. {7, 3, 1} and {12, 9, 1} refill 7, 3, 1, 12 and 9.
            foreach (var id in Ancestors(oldOrganizationId).Union(Ancestors(organizationId)))
                GenerateProjectMembersDestination(id, authorId);
        }

        /// <summary>Adds the member to (or removes him from) the lists of the unit and of its ancestors.</summary>
        public static void SaveProjectMemberToChildOrganizationDestination(int projectMemberId, int organizationId, bool add, int authorId)
        {
            // The walk covers the unit itself and every unit above it, creating a missing list on
            // the way as GenerateProjectMembersDestination does.
            foreach (var id in Ancestors(organizationId))
            {
                var organization = Get(id);
                var listId = (int?)organization.ListId;
                if ((listId ?? 0) == 0)
                    listId = SaveOrganizationDestination(organization.ProjectId, authorId, id)?.ListId;
                if (listId == null)
                    continue;
                // Membership changes go through ServicesList, one list at a time.
                if (add)
                    ServicesList.AddPMember(projectMemberId, listId.Value);
                else
                    ServicesList.RemovePMember(projectMemberId, listId.Value);
            }
        }

        /// <summary>
        /// The recursive query starts from the unit and joins parent_org step by step; union (not
        /// union all) drops repeated rows, so a loop in parent_org ends. Example: 12 with parent 9,
        /// 9 with parent 1, 1 with none gives 12, 9, 1; an unknown id gives an empty list.
        /// </summary>
        static List<int> Ancestors(int organizationId) =>
            Db.Query<int>("with recursive a as (select org_id, parent_org from Organisation where org_id = @organizationId " +
                "union select o.org_id, o.parent_org from Organisation o join a on o.org_id = a.parent_org) select org_id from a", new { organizationId });
    }
}
