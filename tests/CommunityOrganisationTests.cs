/*
 * Exercises the organisation service through its back-office editor: saving and re-parenting
 * units, reading them back as trees, paths, translations and autocomplete results, revoking, and
 * deleting. A second test covers membership, per-unit roles, the units a member sees under a
 * back-office visibility role kept in the HTTP session, and transfers between units, with each
 * step relying on the memberships set by the previous ones. A third checks that a batch update
 * turns a unit's administrator, stored as an external property, into the manager of that unit's
 * members.
 */
using System.Linq;
using Entities;
using kernel.Enums;
using Models.Areas.BackOffice.EditorFor;
using Models.Areas.Shared;
using Services;
using Xunit;

namespace Business.Tests
{
    /// <summary>Organisations: the back-office editor, tree, members, roles, managers and transfers.</summary>
    public class CommunityOrganisationTests
    {
        /// <summary>
        /// Creates a unit when id is 0 and otherwise updates that id; the title is padded with
        /// spaces to show it is trimmed, a parent of 0 leaves the unit at the top, and the primary
        /// colour is kept as an extended property of the unit.
        /// </summary>
        private static EntityOrganization Save(string title, int parentId = 0, int id = 0, string extId = null) =>
            BusinessOrganization.Save(new EditorForOrganization
            {
                Organization = id == 0 ? null : new EntityOrganization { OrganizationId = id },
                Title = new VMTextBox(" " + title + " "), Content = new VMCkeditor("About " + title),
                Parents = new VMDropDownList { Value = parentId.ToString() }, ExternalId = new VMTextBox(extId),
                PrimaryColor = new VMColorPicker { Value = "#102030" }
            }, null);

        [Fact]
        public void OrganisationSaveTreeRevokeDelete()
        {
            var admin = TestData.SignedIn();
            var extId = TestData.Unique("org");
            // The saved unit gets a destination list, hence the ListId check, and its content is
            // stored as the description read back through the organisation service.
            var root = Save("Division", extId: extId);
            Assert.Equal("Division", root.Label);
            Assert.Equal("About Division", new Socle.DistributedService.OrganisationService().GetShortOrganisationById(root.OrganizationId).Description);
            Assert.Equal("#102030", BusinessOrganization.GetExtProp("SYS_OrganizationPrimaryColor", root.OrganizationId));
            Assert.NotNull(root.ListId);
            // The external id is looked up with a leading space and within the admin's project,
            // and still matches the saved unit.
            Assert.Equal(root.OrganizationId, BusinessOrganization.GetByExtId(" " + extId, admin.ProjectId).OrganizationId);
            // Exist counts only units other than the given id: 0 finds the saved unit, its own id
            // does not.
            Assert.True(BusinessOrganization.Exist(0, extId));
            Assert.False(BusinessOrganization.Exist(root.OrganizationId, extId));

            var team = Save("Team", root.OrganizationId);
            // A unit can't be its own parent: it becomes a root.
            Save("Team", team.OrganizationId, team.OrganizationId);
            Assert.Equal(0, BusinessOrganization.Get(team.OrganizationId).ParentOrganisationId);
            // Saving again with a real parent re-attaches the unit under root.
            Save("Team", root.OrganizationId, team.OrganizationId);
            Assert.Equal(root.OrganizationId, BusinessOrganization.Get(team.OrganizationId).ParentOrganisationId);

            // GetChildren returns direct children only, here the single team unit.
            Assert.Equal(new[] { team.OrganizationId }, BusinessOrganization.GetChildren(root.OrganizationId).Select(o => o.OrganizationId));
            var tree = BusinessOrganization.GetOrganisationTree(admin.ProjectId, root.OrganizationId, "fr-FR").Select(o => o.OrganizationId).ToList();
            Assert.Contains(team.OrganizationId, tree);
            // The parents of the team unit are its ancestors, here root alone.
            Assert.Equal(new[] { root.OrganizationId }, BusinessOrganization.GetParentsIds(BusinessOrganization.Get(team.OrganizationId)));

            // Label translations for the current culture are what GetOrganizationPath joins, root
            // first, with " / " between levels.
            BusinessOrganization.AddTranslation(BusinessCommon.CurrentCulture, "Division FR", root.OrganizationId);
            BusinessOrganization.AddTranslation(BusinessCommon.CurrentCulture, "Equipe FR", team.OrganizationId);
            // Descriptions are translated per culture, here en-US, apart from the labels.
            BusinessOrganization.AddDescriptionTranslation("en-US", "About EN", root.OrganizationId);
            Assert.Equal("About EN", BusinessOrganization.GetTranslatedDescription("en-US", root.OrganizationId));
            Assert.Equal("Division FR / Equipe FR", BusinessOrganization.GetOrganizationPath(BusinessOrganization.Get(team.OrganizationId)));

            // GetAllEnabled exposes ids as an object, so each is cast to int before comparison.
            var enabled = BusinessOrganization.GetAllEnabled().Select(o => (int)o.Id).ToList();
            Assert.Contains(team.OrganizationId, enabled);
            Assert.Contains(BusinessOrganization.GetCurrentOrganizationsForProjectMember(BusinessOrganization.GetAllEnabled()), o => o.OrganizationId == root.OrganizationId);
            // The search text is trimmed and matched without regard to case, as " divi " finds
            // Division.
            Assert.Contains("Division", BusinessOrganization.GetForAutoComplete(" divi ", BusinessOrganization.GetOrganisations(admin.ProjectId).ToList()));
            // Revoke hides the unit from the enabled set and UnRevoke brings it back.
            BusinessOrganization.Revoke(team.OrganizationId);
            Assert.DoesNotContain(team.OrganizationId, BusinessOrganization.GetAllEnabled().Select(o => (int)o.Id));
            BusinessOrganization.UnRevoke(team.OrganizationId);
            Assert.Contains(team.OrganizationId, BusinessOrganization.GetAllEnabled().Select(o => (int)o.Id));

            // A unit with a member can't be deleted; an empty one goes with its destination list.
            BusinessOrganization.AddProjectMember(admin.PMemberId, team.OrganizationId);
            // Delete refuses while a member is attached and returns false; once the member is
            // removed, it succeeds.
            Assert.False(BusinessOrganization.DeleteOrganization(team.OrganizationId));
            BusinessOrganization.RemoveProjectMember(team.OrganizationId, admin.PMemberId);
            Assert.True(BusinessOrganization.DeleteOrganization(team.OrganizationId));
            Assert.Null(BusinessOrganization.Get(team.OrganizationId));
            // The unit's destination list is deleted with it, and a second delete of the same id
            // returns false.
            Assert.Null(BusinessList.Get(team.ListId.Value));
            Assert.False(BusinessOrganization.DeleteOrganization(team.OrganizationId));
        }

        [Fact]
        public void OrganisationMembersRolesTransfer()
        {
            var admin = TestData.SignedIn();
            var worker = BusinessProjectMember.Get(TestData.Member(BusinessProject.Get(admin.ProjectId), "Rosa", "Parks").PMemberId);
            var root = Save("Head office");
            var north = Save("North", root.OrganizationId);
            var south = Save("South", root.OrganizationId);

            // The first add returns true; adding the same member again returns false, so
            // duplicates are refused.
            Assert.True(BusinessOrganization.AddProjectMember(worker.PMemberId, north.OrganizationId));
            Assert.False(BusinessOrganization.AddProjectMember(worker.PMemberId, north.OrganizationId));
            // Membership also puts the member on the unit's destination list.
            Assert.Contains(worker.PMemberId, BusinessList.GetProjectMembers(north.ListId.Value).Select(m => m.PMemberId));
            // The root of a member in north is the top of its chain, head office.
            Assert.Equal(root.OrganizationId, BusinessOrganization.GetRootOrganizationForProjectMember(worker.PMemberId).OrganizationId);
            // GetOrganizations lists only the units the member joined, not their ancestors.
            Assert.Equal(new[] { north.OrganizationId }, BusinessProjectMemberOrganisation.GetOrganizations(worker.PMemberId, "fr-FR").Select(o => o.OrganizationId));

            // Roles are set only for members of the unit; a manager is found by role and gives his e-mail.
            Assert.False(BusinessOrganization.SetRole(north.OrganizationId, admin.PMemberId, OrganizationMemberRole.Manager));
            // AddOrganization attaches the admin to north with a role, which makes him a member
            // there, so SetRole succeeds afterwards.
            BusinessProjectMemberOrganisation.AddOrganization(north.OrganizationId, OrganizationMemberRole.Manager, admin.PMemberId);
            Assert.Equal(new[] { admin.PMemberId }, BusinessProjectMemberOrganisation.GetMemberFromRole(north.OrganizationId, admin.ProjectId, OrganizationMemberRole.Manager).Select(m => m.PMemberId));
            // The worker's unit has the admin as manager, so the e-mail in charge is the admin's.
            Assert.Equal(admin.Email, BusinessEmail.GetEmailInChargeOfOrganization(BusinessProjectMember.Get(worker.PMemberId)));
            Assert.True(BusinessOrganization.SetRole(north.OrganizationId, admin.PMemberId, OrganizationMemberRole.ResponsableIF));
            // The ResponsableIF unit role also grants the ChargeMissionGlobal project role flag.
            Assert.True(BusinessProjectMember.GetRoles(admin.PMemberId).HasFlag(ProjectMemberRole.ChargeMissionGlobal));
            // As ResponsableIF of north, the admin is in charge of its members, the worker among
            // them.
            Assert.Contains(worker.PMemberId, BusinessOrganization.GetCollaboratorForOrganizationInChargeOf(admin.PMemberId));
            Assert.Contains(north.OrganizationId, BusinessOrganization.GetAllOrganizationsForProjectMembersWithChildrens(admin.PMemberId, OrganizationMemberRole.ResponsableIF));

            // With the back-office role "in charge of", only the units of that role are current, their children on request.
            System.Web.HttpContext.Current.Session["CurrentBackOfficeVisibilityRole"] = ProjectMemberRole.OrganizationInChargeOf.ToString();
            Assert.Equal(new[] { north.OrganizationId }, BusinessOrganization.GetCurrentOrganizationsForProjectMember(BusinessOrganization.GetAllEnabled(), true).Select(o => o.OrganizationId));
            // Passing null instead of a list still yields a single unit, with a parent id of 0.
            Assert.Equal(0, BusinessOrganization.GetCurrentOrganizationsForProjectMember(null).Single().ParentOrganisationId);
            BusinessProjectMemberOrganisation.AddOrganization(south.OrganizationId, OrganizationMemberRole.Superviseur, admin.PMemberId);
            // Under the Supervisor role only units held as Superviseur count, so south alone is
            // returned; the role is removed again afterwards so later checks see north only.
            System.Web.HttpContext.Current.Session["CurrentBackOfficeVisibilityRole"] = ProjectMemberRole.Supervisor.ToString();
            Assert.Equal(new[] { south.OrganizationId }, BusinessOrganization.GetCurrentOrganizationsForProjectMember(null).Select(o => o.OrganizationId));
            BusinessProjectMemberOrganisation.RemoveOrganization(south.OrganizationId, admin.PMemberId);

            // The front shows a member's unit as its ancestor two levels up, or the highest one there is.
            Assert.Equal(new[] { root.OrganizationId }, BusinessOrganization.GetByProjectMember(worker.PMemberId, "fr-FR").Select(o => o.OrganizationId));

            // A member in one unit is transferred; one in two units is not.
            Assert.True(BusinessOrganization.Transfert(south.OrganizationId, worker.PMemberId));
            Assert.Equal(new[] { south.OrganizationId }, BusinessProjectMemberOrganisation.GetOrganizations(worker.PMemberId, "fr-FR").Select(o => o.OrganizationId));
            Assert.Equal(north.OrganizationId.ToString(), BusinessProjectMember.GetExtProp(worker.PMemberId, "SYS_LAST_TRANSFERED_ORGANISATION"));
            Assert.Equal(north.OrganizationId.ToString(), BusinessProjectMember.GetExtProp(worker.PMemberId, "SYS_LAST_ORGANISATION"));
            BusinessProjectMemberOrganisation.AddOrganization(north.OrganizationId, OrganizationMemberRole.Member, worker.PMemberId);
            // With north added back the worker belongs to two units and the transfer is refused.
            Assert.False(BusinessOrganization.Transfert(root.OrganizationId, worker.PMemberId));
            BusinessProjectMemberOrganisation.RemoveOrganization(north.OrganizationId, worker.PMemberId);
            // After north is removed only south remains, so the refused transfer changed nothing.
            Assert.Single(BusinessProjectMemberOrganisation.GetOrganizations(worker.PMemberId, "fr-FR"));
        }

        [Fact]
        public void OrganisationAdministratorBecomesManagerOfItsMembers()
        {
            var admin = TestData.SignedIn();
            var worker = TestData.Member(BusinessProject.Get(admin.ProjectId));
            var unit = Save("Plant");
            var empty = Save("Empty");
            // The batch assignment returns true on success; the admin is put in a unit that never
            // gets an administrator.
            Assert.True(BusinessProjectMemberOrganisation.AssignProjectMemberForBatch(worker, unit.OrganizationId));
            BusinessProjectMemberOrganisation.AssignProjectMemberForBatch(admin, empty.OrganizationId);
            // The unit's administrator is the admin's member id stored as text under
            // ADMIN_ORGANISATION.
            BusinessOrganization.SetExternalProperty(unit.OrganizationId, "ADMIN_ORGANISATION", admin.PMemberId.ToString());

            // UpdateMemberManagers rebuilds the manager links for the project, which the row
            // counts below read straight from PMemberManager.
            BusinessProjectMemberOrganisation.UpdateMemberManagers("test", admin.ProjectId);
            // The worker, a member of the administered unit, gets exactly one manager row.
            Assert.Equal(1, Db.Scalar<int>("select count(*) from PMemberManager where pm_id = @PMemberId", new { worker.PMemberId }));
            // A unit without an administrator gives its members no manager.
            Assert.Equal(0, Db.Scalar<int>("select count(*) from PMemberManager where pm_id = @PMemberId", new { admin.PMemberId }));
        }
    }
}
