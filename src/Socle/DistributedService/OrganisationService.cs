/*
 * Manages organisations, their member links and their destination resources, one SQL statement per
 * method through Db. Organisations form a tree through parent_org, and "below" searches expand a
 * node with the database function dbo.GetOrgChildren. Disabled is stored as an integer: reads turn
 * it into a bool with "disabled <> 0", and writes store 1 or 0. Member links live in
 * PMemberOrganisation keyed by project member id. AddMember and RemoveMember take a member id,
 * while UpdateRole takes a project member id. An organisation's resources are reached through its
 * destination list, the listid column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using kernel.Enums;
using Services;
using Socle.Contract.OrganisationBlock;

namespace Socle.DistributedService
{
    /// <summary>
    /// Organisations (table Organisation), their members (PMemberOrganisation) and the resources
    /// assigned to their destination list (DestinationResource).
    /// </summary>
    public class OrganisationService : IDisposable
    {
        /// <summary>
        /// The aliases map the table's columns onto ShortOrganisationDTO names (for example
        /// parent_org becomes ancestor_id), and the comparison turns the integer disabled column
        /// into a bool.
        /// </summary>
        const string ShortColumns = "org_id as id, project_id, label, description, parent_org as ancestor_id, address, ext_id as external_id, disabled <> 0 as disabled, illustration";

        public OrganisationDTO GetOrganisationById(int id)
        {
            // Returns the narrower OrganisationDTO shape, exposing listid as DestinationId but not
            // the description or parent fields.
            return Db.First<OrganisationDTO>("select org_id as id, project_id, label, listid as destination_id from Organisation where org_id = @id", new { id });
        }

        public ShortOrganisationDTO GetShortOrganisationById(int id)
        {
            return Db.First<ShortOrganisationDTO>("select " + ShortColumns + " from Organisation where org_id = @id", new { id });
        }

        public List<ShortOrganisationDTO> SearchOrganisation(OrganisationSearchDTO search)
        {
            // The tree form keeps organisations returned by GetOrgChildren for the given id. When
            // OrganisationId is null, the enclosing "is null or" makes this clause always true, so
            // it has no effect.
            string organisationFilter = search.AllOrganisationBelow
                ? "org_id in (select c.org_id from dbo.GetOrgChildren(@OrganisationId) c)"
                : "org_id = @OrganisationId";
            return Db.Query<ShortOrganisationDTO>(
                "select " + ShortColumns + " from Organisation where (@ProjectId::int is null or project_id = @ProjectId)"
                + " and (@Disabled::boolean is null or (disabled <> 0) = @Disabled)"
                + " and (@OrganisationId::int is null or " + organisationFilter + ") order by label, org_id",
                new { search.ProjectId, search.Disabled, search.OrganisationId });
        }

        public List<OrganisationProjectMemberDTO> SearchProjectMemberOrganisation(OrganisationProjectMemberSearchDTO search)
        {
            // OrganizationId and OrganizationIds are merged, and duplicates are dropped before
            // binding. For example, 5 with [5, 7] binds as [5, 7].
            var organisationIds = new List<int>();
            if (search.OrganizationId.HasValue)
                organisationIds.Add(search.OrganizationId.Value);
            if (search.OrganizationIds != null)
                organisationIds.AddRange(search.OrganizationIds);
            // The filter is on whenever OrganizationIds is non-null, even if it is empty. An empty
            // list with no OrganizationId binds an empty array, which matches nothing, so no rows
            // are returned.
            bool filterOrganisations = search.OrganizationId.HasValue || search.OrganizationIds != null;
            // With AllMemberBelow, each id is unnested and expanded through GetOrgChildren, and
            // links to any returned organisation are kept.
            string organisationFilter = search.AllMemberBelow
                ? "pmo.org_id in (select c.org_id from unnest(@OrganisationIds) r(id), dbo.GetOrgChildren(r.id) c)"
                : "pmo.org_id = any(@OrganisationIds)";
            return Db.Query<OrganisationProjectMemberDTO>(
                "select pmo.org_id as organisation_id, pmo.pm_id as project_member_id, pmo.role from PMemberOrganisation pmo"
                + " where (@ProjectMemberId::int is null or pmo.pm_id = @ProjectMemberId)"
                + (filterOrganisations ? " and " + organisationFilter : "") + " order by pmo.org_id, pmo.pm_id",
                new { search.ProjectMemberId, OrganisationIds = organisationIds.Distinct().ToArray() });
        }

        public OrganisationDTO CreateOrganisationByProjectMemberId(ShortOrganisationDTO organisation, int projectMemberId)
        {
            // The new row records projectMemberId as author_id, and Disabled is written as 1 or 0.
            int id = Db.Scalar<int>(
                "insert into Organisation (project_id, parent_org, label, description, address, ext_id, disabled, illustration, author_id)"
                + " values (@ProjectId, @AncestorId, @Label, @Description, @Address, @ExternalId, @Disabled, @Illustration, @projectMemberId) returning org_id",
                new
                {
                    organisation.ProjectId,
                    organisation.AncestorId,
                    organisation.Label,
                    organisation.Description,
                    organisation.Address,
                    organisation.ExternalId,
                    Disabled = organisation.Disabled ? 1 : 0,
                    organisation.Illustration,
                    projectMemberId
                });
            // Re-reads the row, so the caller gets the OrganisationDTO shape with the database's
            // listid rather than the input object.
            return GetOrganisationById(id);
        }

        public void UpdateOrganisation(ShortOrganisationDTO organisation)
        {
            // Overwrites every editable column, including parent_org, from the DTO. A null Id
            // matches no row.
            Db.Execute(
                "update Organisation set project_id = @ProjectId, parent_org = @AncestorId, label = @Label, description = @Description, address = @Address,"
                + " ext_id = @ExternalId, disabled = @Disabled, illustration = @Illustration where org_id = @Id",
                new
                {
                    organisation.Id,
                    organisation.ProjectId,
                    organisation.AncestorId,
                    organisation.Label,
                    organisation.Description,
                    organisation.Address,
                    organisation.ExternalId,
                    Disabled = organisation.Disabled ? 1 : 0,
                    organisation.Illustration
                });
        }

        /// <summary>
        /// Deletes the organisation with its member links and external properties; its children become roots.
        /// </summary>
        public void DeleteOrganisation(int id)
        {
            // Runs as one batch. Member links and extended properties go first, then children are
            // detached by setting parent_org to null, and the organisation row is deleted last, so
            // no remaining row refers to the removed id.
            Db.Execute(
                "delete from PMemberOrganisation where org_id = @id; delete from OrganisationExtProp where org_id = @id;"
                + " update Organisation set parent_org = null where parent_org = @id; delete from Organisation where org_id = @id",
                new { id });
        }

        /// <summary>
        /// Links the member's project member of the organisation's project to the organisation, as a plain member.
        /// </summary>
        public void AddMember(int organisationId, int memberId)
        {
            // Inserts only if the organisation exists and the member has a ProjectMember row in
            // that organisation's project; otherwise the select yields nothing. A repeat call does
            // nothing and keeps any role already set.
            Db.Execute(
                "insert into PMemberOrganisation (pm_id, org_id, role, cdate) select pm.pm_id, o.org_id, @role, now()"
                + " from Organisation o join ProjectMember pm on pm.project_id = o.project_id and pm.member_id = @memberId"
                + " where o.org_id = @organisationId on conflict (pm_id, org_id) do nothing",
                new { organisationId, memberId, role = (int)OrganizationMemberRole.Member });
        }

        public void RemoveMember(int organisationId, int memberId)
        {
            // Removes the link for every project member of this member id, limited to this
            // organisation.
            Db.Execute(
                "delete from PMemberOrganisation where org_id = @organisationId and pm_id in (select pm_id from ProjectMember where member_id = @memberId)",
                new { organisationId, memberId });
        }

        public void UpdateRole(int organisationId, int projectMemberId, int role)
        {
            // Unlike AddMember and RemoveMember, this is keyed by project member id rather than
            // member id.
            Db.Execute("update PMemberOrganisation set role = @role where org_id = @organisationId and pm_id = @projectMemberId", new { organisationId, projectMemberId, role });
        }

        /// <summary>
        /// Removes a resource from the organisation's destination list.
        /// </summary>
        public void RemoveResource(int organisationId, int resourceId)
        {
            // The list is looked up from Organisation.listid. If that is null, "list_id = null" is
            // never true and nothing is deleted.
            Db.Execute(
                "delete from DestinationResource where idea_id = @resourceId and list_id = (select listid from Organisation where org_id = @organisationId)",
                new { organisationId, resourceId });
        }

        public void Dispose()
        {
        }
    }
}
