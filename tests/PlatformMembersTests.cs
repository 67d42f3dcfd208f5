/*
 * Runs the project-membership business layer through xUnit facts, each building its own projects
 * and members with TestData helpers and reading results back through BusinessMember,
 * BusinessProjectMember, BusinessPermission and the ServicesPMember and ServicesDocument services.
 * Several checks act on the signed-in member from TestData.SignedIn rather than on an id passed
 * in: HasPermission, HasAccessToBackoffice, HasRightOnProjectMember and
 * BusinessCommon.CurrentPMemberIsAdmin. That is why the order of steps inside a fact matters.
 * Profiles and flags are checked as string extended properties such as PMROLE, admin and
 * SYS_DisabledByAdmin, where an unset property reads back as "".
 */
using System;
using System.Linq;
using kernel.Enums;
using Models.Areas.Presentation.EditorFor;
using Models.Areas.Shared;
using Services;
using Xunit;

namespace Business.Tests
{
    /// <summary>Project members, their roles, managers, state and documents; permissions.</summary>
    public class PlatformMembersTests
    {
        [Fact]
        public void VisitorRegistersOnAProject()
        {
            var project = TestData.Project(ProjectKind.Learn);
            string email = TestData.Unique("r") + "@example.org";
            var model = new EditorForRegister
            {
                ProjectId = project.ProjectId,
                FirstName = new VMTextBox(" jean "),
                LastName = new VMTextBox("dupont"),
                Email = new VMTextBox(email),
                Gender = new VMDropDownList("M"),
                HashedPassword = "h1",
                HashedConfirmPassword = "h1",
            };
            // Common.CurrentProjectId is set to the project being joined before Register runs. The
            // second argument of Register is left null.
            Common.CurrentProjectId = project.ProjectId;
            Assert.True(BusinessProjectMember.Register(model, null));

            var member = BusinessMember.GetByEmail(email);
            // Expects names to be normalised on registration: " jean " is trimmed and capitalised
            // to "Jean", and "dupont" is upper-cased to "DUPONT".
            Assert.Equal("Jean", member.FirstName);
            Assert.Equal("DUPONT", member.LastName);
            // The password hash is stored as given ("h1"), and the confirm field equals it.
            Assert.Equal("h1", BusinessMember.GetHashedPassword(member.MemberId));
            // Member and project-member are separate ids; the project-member id is looked up from
            // the (project, member) pair and keys every extended property.
            int pmId = BusinessProjectMember.GetProjectMemberId(project.ProjectId, member.MemberId);
            Assert.Equal("M", BusinessProjectMember.GetExtProp(pmId, "SYS_Gender"));
            // A fresh registration gets the USR profile. It also gets a six-digit validation code
            // and a GUID validation token, both stored as extended properties.
            Assert.Equal("USR", BusinessProjectMember.GetExtProp(pmId, "PMROLE"));
            Assert.Matches("^[0-9]{6}$", BusinessProjectMember.GetExtProp(pmId, "SYS_AccountValidationDigit"));
            Assert.True(Guid.TryParse(BusinessProjectMember.GetExtProp(pmId, "SYS_AccountValidationToken"), out _));
        }

        [Fact]
        public void MemberSavesItsProfile()
        {
            var member = TestData.SignedIn();
            var profil = new EditorForProfil
            {
                ProjectMemberId = member.PMemberId,
                FirstName = "Ida",
                LastName = "",
                AvatarPath = "/avatars/avatar_user.png",
                PhoneNumber = "0102030405",
                Gender = new VMDropDownList("F"),
                HashedPassword = "newhash",
                NewEmail = TestData.Unique("new") + "@example.org",
            };
            // The profile is saved for the project member given in ProjectMemberId. The second
            // argument of SaveProfil is left null.
            Assert.True(BusinessProjectMember.SaveProfil(profil, null));
            var saved = BusinessMember.Get(member.MemberId);
            // A new e-mail without the current password changes nothing.
            Assert.Equal(member.Email, saved.Email);
            Assert.Equal("Ida", saved.FirstName);
            // LastName was sent as "", yet the stored last name stays "Lovelace", the test
            // member's existing name, so an empty field does not overwrite it.
            Assert.Equal("Lovelace", saved.LastName);
            Assert.Equal("newhash", BusinessMember.GetHashedPassword(member.MemberId));
            Assert.Equal("0102030405", BusinessProjectMember.GetExtProp(member.PMemberId, "SYS_PhoneNumber"));
            // SYS_Linkedin was not set in the profile and reads back as "".
            Assert.Equal("", BusinessProjectMember.GetExtProp(member.PMemberId, "SYS_Linkedin"));
            Assert.Equal("F", BusinessProjectMember.GetExtProp(member.PMemberId, "SYS_Gender"));
            // A null profile or an unknown ProjectMemberId (-1) makes SaveProfil return false
            // instead of throwing.
            Assert.False(BusinessProjectMember.SaveProfil(null, null));
            Assert.False(BusinessProjectMember.SaveProfil(new EditorForProfil { ProjectMemberId = -1 }, null));
        }

        [Fact]
        public void RolesAndProfilesAreSetAndRemoved()
        {
            var member = TestData.SignedIn();
            // Roles are flags, so Manager and Supervisor are stored together. HasRole then matches
            // Manager but not the Admin flag that was not set.
            Assert.True(BusinessProjectMember.SetRoles(member.PMemberId, ProjectMemberRole.Manager | ProjectMemberRole.Supervisor));
            Assert.True(BusinessProjectMember.HasRole(member.PMemberId, ProjectMemberRole.Manager));
            Assert.False(BusinessProjectMember.HasRole(member.PMemberId, ProjectMemberRole.Admin));
            Assert.Contains(BusinessProjectMember.GetProjectMembersByRole(member.ProjectId, ProjectMemberRole.Supervisor), x => x.PMemberId == member.PMemberId);
            // DeleteRole clears every flag, leaving the value 0, which has no named role.
            Assert.True(BusinessProjectMember.DeleteRole(member.PMemberId));
            Assert.Equal((ProjectMemberRole)0, BusinessProjectMember.GetRoles(member.PMemberId));
            // A project-member id of 0 is rejected with false.
            Assert.False(BusinessProjectMember.SetRoles(0, ProjectMemberRole.Manager));

            // Lower-case "adm" is stored in PMROLE as "ADM", but the separate admin property stays
            // "". Only the exact code "ADM" (next call) sets admin to "true" and makes
            // CurrentPMemberIsAdmin true for the signed-in member.
            BusinessProjectMember.SetProfil(member.PMemberId, "adm");
            Assert.Equal("ADM", BusinessProjectMember.GetExtProp(member.PMemberId, "PMROLE"));
            // This GetExtProp overload takes the property name first and the project-member id
            // second, the reverse of the calls above.
            Assert.Equal("", BusinessProjectMember.GetExtProp("admin", member.PMemberId));
            BusinessProjectMember.SetProfil(member.PMemberId, "ADM");
            Assert.Equal("ADM", BusinessProjectMember.GetExtProp(member.PMemberId, "PMROLE"));
            Assert.Equal("true", BusinessProjectMember.GetExtProp("admin", member.PMemberId));
            Assert.True(BusinessCommon.CurrentPMemberIsAdmin);
            // An empty profile code falls back to USR and clears the admin property again.
            BusinessProjectMember.SetProfil(member.PMemberId, "");
            Assert.Equal("USR", BusinessProjectMember.GetExtProp(member.PMemberId, "PMROLE"));
            Assert.Equal("", BusinessProjectMember.GetExtProp("admin", member.PMemberId));
            Assert.False(BusinessCommon.CurrentPMemberIsAdmin);
        }

        [Fact]
        public void ManagersAreAddedAndRemoved()
        {
            var manager = TestData.SignedIn();
            var managed = TestData.Member(BusinessProject.Get(manager.ProjectId), "Bob");
            // Linking a managed member also gives the manager the ProjectManager role.
            // Single-argument IsManager is then true for the manager and false for the member who
            // manages nobody.
            BusinessProjectMember.AddManaged(manager.PMemberId, managed.PMemberId, "test");
            Assert.True(BusinessProjectMember.HasRole(manager.PMemberId, ProjectMemberRole.ProjectManager));
            Assert.Contains(BusinessProjectMember.GetManagers(managed.PMemberId), x => x.ProjectManagerId == manager.PMemberId);
            Assert.True(BusinessProjectMember.IsManager(manager.PMemberId));
            Assert.True(BusinessProjectMember.IsManager(manager.PMemberId, managed.PMemberId));
            Assert.False(BusinessProjectMember.IsManager(managed.PMemberId));

            // HasRightOnProjectMember is judged for the signed-in member, here the manager. With
            // the Manager role it covers the managed member but not the manager itself.
            BusinessProjectMember.SetRoles(manager.PMemberId, ProjectMemberRole.Manager);
            Assert.True(BusinessRoles.HasRightOnProjectMember(managed.PMemberId));
            Assert.False(BusinessRoles.HasRightOnProjectMember(manager.PMemberId));
            BusinessProjectMember.DeleteManaged(manager.PMemberId, managed.PMemberId);
            Assert.False(BusinessProjectMember.IsManager(manager.PMemberId, managed.PMemberId));
            // Once the link is deleted, the Manager role alone grants no right over that member.
            // The Admin role (next step) grants it with no link.
            Assert.False(BusinessRoles.HasRightOnProjectMember(managed.PMemberId));
            BusinessProjectMember.SetRoles(manager.PMemberId, ProjectMemberRole.Admin);
            Assert.True(BusinessRoles.HasRightOnProjectMember(managed.PMemberId));
        }

        [Fact]
        public void MemberIsDisabledAndEnabled()
        {
            var admin = TestData.SignedIn();
            var member = TestData.Member(BusinessProject.Get(admin.ProjectId), "Carl");
            // An admin-disabled member is hidden from the default lookups: GetProjectMemberId
            // returns 0 and Get returns null. It is still found when disabled members are included
            // (third argument true, or GetWithDisabled).
            BusinessProjectMember.DisableByAdmin(member.PMemberId);
            Assert.Equal(0, BusinessProjectMember.GetProjectMemberId(member.ProjectId, member.MemberId));
            Assert.Equal(member.PMemberId, BusinessProjectMember.GetProjectMemberId(member.ProjectId, member.MemberId, true));
            Assert.Equal("true", BusinessProjectMember.GetExtProp(member.PMemberId, "SYS_DisabledByAdmin"));
            Assert.Null(BusinessProjectMember.Get(member.ProjectId, member.MemberId));
            Assert.NotNull(BusinessProjectMember.GetWithDisabled(member.ProjectId, member.MemberId));

            // DisableOrEnable(false, ...) re-enables the member and resets SYS_DisabledByAdmin to
            // "".
            BusinessProjectMember.DisableOrEnable(false, member.PMemberId);
            Assert.Equal(member.PMemberId, BusinessProjectMember.GetProjectMemberId(member.ProjectId, member.MemberId));
            Assert.Equal("", BusinessProjectMember.GetExtProp(member.PMemberId, "SYS_DisabledByAdmin"));

            // DisableByOther takes the name of the flag property to set, so each disabling source
            // has its own flag. Any such flag hides the member from the default lookup.
            BusinessProjectMember.DisableByOther(member.PMemberId, "SYS_DisabledByLdap");
            Assert.Equal("true", BusinessProjectMember.GetExtProp(member.PMemberId, "SYS_DisabledByLdap"));
            Assert.Equal(0, BusinessProjectMember.GetProjectMemberId(member.ProjectId, member.MemberId));

            // ProjectUpdateMemberState with true enables and with false disables; both calls
            // report success.
            Assert.True(BusinessProject.ProjectUpdateMemberState(member.PMemberId, member.ProjectId, true));
            Assert.Equal(member.PMemberId, BusinessProjectMember.GetProjectMemberId(member.ProjectId, member.MemberId));
            Assert.True(BusinessProject.ProjectUpdateMemberState(member.PMemberId, member.ProjectId, false));
            Assert.Equal(0, BusinessProjectMember.GetProjectMemberId(member.ProjectId, member.MemberId));
        }

        [Fact]
        public void ExtendedPropertiesFindMembers()
        {
            var member = TestData.SignedIn();
            string value = TestData.Unique("v");
            // SetExtProp takes (name, value, project-member id), a different order from
            // GetExtProp(id, name).
            BusinessProjectMember.SetExtProp("SYS_Badge", value, member.PMemberId);
            Assert.Equal(value, BusinessProjectMember.GetExtProp(member.PMemberId, "SYS_Badge"));
            // With a project-member id, CheckExistExtProp leaves that member out, so it is false
            // when that member alone holds the value. Because the value comes from
            // TestData.Unique, the id lookup is expected to return exactly this one member.
            Assert.True(BusinessProjectMember.CheckExistExtProp("SYS_Badge", value));
            Assert.False(BusinessProjectMember.CheckExistExtProp("SYS_Badge", value, member.PMemberId));
            Assert.Equal(new[] { member.PMemberId }, BusinessProjectMember.GetProjectMemberIdByExtProp(member.ProjectId, "SYS_Badge", value));
            // GetMemberIdByExtProp returns the member id, not the project-member id, and 0 once
            // the property has been dropped.
            Assert.Equal(member.MemberId, BusinessProjectMember.GetMemberIdByExtProp("SYS_Badge", value, member.ProjectId));
            BusinessProjectMember.DropExtProp("SYS_Badge", member.PMemberId);
            Assert.False(BusinessProjectMember.CheckExistExtProp("SYS_Badge", value));
            Assert.Equal(0, BusinessProjectMember.GetMemberIdByExtProp("SYS_Badge", value, member.ProjectId));

            string extId = TestData.Unique("e");
            // The external id is stored against the member for the configured consumer. GetByExtId
            // resolves it back to this member's project-member record in the given project, and
            // returns null for an unknown id.
            BusinessConsumer.SetExternalId(kernel.CfgVar.ConsumerId, member.MemberId, extId);
            Assert.Equal(member.PMemberId, BusinessProjectMember.GetByExtId(extId, member.ProjectId).PMemberId);
            Assert.Null(BusinessProjectMember.GetByExtId("unknown", member.ProjectId));
        }

        [Fact]
        public void MemberGetsAnAccountOnTheHub()
        {
            // A Share-kind project is created before the member signs in. HasHubAccount takes the
            // member id, while CreateHubAccount takes the project-member id.
            TestData.Project(ProjectKind.Share);
            var member = TestData.SignedIn();
            Assert.False(BusinessProjectMember.HasHubAccount(member.MemberId));
            Assert.True(BusinessProjectMember.CreateHubAccount(member.PMemberId));
            Assert.True(BusinessProjectMember.HasHubAccount(member.MemberId));
            // A second creation for the same member, or an unknown id (-1), returns false.
            Assert.False(BusinessProjectMember.CreateHubAccount(member.PMemberId));
            Assert.False(BusinessProjectMember.CreateHubAccount(-1));
        }

        [Fact]
        public void DocumentsAreAddedToAMember()
        {
            var member = TestData.SignedIn();
            // A disallowed extension yields null instead of a document. The accepted "cv.PDF"
            // shows the extension check ignores case.
            Assert.Null(BusinessProjectMember.AddDocument("virus.exe", member.PMemberId));
            var doc = BusinessProjectMember.AddDocument("cv.PDF", member.PMemberId);
            Assert.True(doc.DocumentId > 0);
            Assert.Equal(member.PMemberId, Services.ServicesDocument.GetProjectMemberDocumentByDocumentId(doc.DocumentId).ProjectMemberId);
            // DeleteDocument removes the document itself, so ServicesDocument.Get returns null
            // afterwards.
            Assert.True(BusinessProjectMember.DeleteDocument(member.PMemberId, doc.DocumentId));
            Assert.Null(Services.ServicesDocument.Get(doc.DocumentId));
        }

        [Fact]
        public void PermissionsFollowTheProfile()
        {
            // This member belongs to a different Learn project and is used later to show that
            // permissions cannot be changed across projects.
            var elsewhere = TestData.Member(TestData.Project(ProjectKind.Learn));
            var member = TestData.SignedIn(ProjectKind.Learn);
            var other = TestData.Member(BusinessProject.Get(member.ProjectId), "Dan");
            // A member may edit its own profile but not another member's.
            Assert.True(BusinessPermission.CanEditProfil(member.PMemberId));
            Assert.False(BusinessPermission.CanEditProfil(other.PMemberId));

            // Permissions for the CMN profile are reset before the profile is assigned.
            // HasPermission then answers for the signed-in member from that profile: ART/NEW is
            // granted, THM/NEW is not.
            BusinessPermission.ResetPermissions(ProjectMemberStatuses.Cmn);
            BusinessProjectMember.SetProfil(member.PMemberId, "CMN");
            Assert.True(BusinessPermission.HasPermission("ART", "NEW"));
            Assert.False(BusinessPermission.HasPermission("THM", "NEW"));
            Assert.True(BusinessPermission.HasAccessToBackoffice());
            Assert.NotEmpty(BusinessPermission.GetAllPermissionsByProjectMemberId(member.PMemberId, "CMN", member.ProjectId));

            Assert.True(BusinessPermission.UpdateProjectMemberPermission(member.PMemberId, "ART", "MNG", false));
            Assert.False(BusinessPermission.HasPermission("ART", "MNG"));
            Assert.False(BusinessPermission.HasPermission("ART", "EDT"));
            // Asking again for a right already removed keeps it removed.
            Assert.True(BusinessPermission.UpdateProjectMemberPermission(member.PMemberId, "ART", "MNG", false));
            Assert.False(BusinessPermission.HasPermission("ART", "MNG"));
            Assert.True(BusinessPermission.UpdateProjectMemberPermission(member.PMemberId, "ART", "EDT", true));
            Assert.True(BusinessPermission.HasPermission("ART", "MNG"));
            // Single permission changes leave PMROLE at CMN.
            Assert.Equal("CMN", BusinessProjectMember.GetExtProp(member.PMemberId, "PMROLE"));

            // Updating a member of another project returns false.
            Assert.False(BusinessPermission.UpdateProjectMemberPermission(elsewhere.PMemberId, "ART", "EDT", true));

            // Every ART-family right (8 codes × 4 actions) is deleted straight through
            // ServicesPMember. The next update through BusinessPermission then drops the profile
            // to USR, and ART/NEW is no longer granted.
            foreach (var code in new[] { "ART", "NWL", "EMP", "BAD", "EXP", "CMU", "BOK", "CMC" })
                foreach (var action in new[] { "MNG", "NEW", "EDT", "DEL" })
                    ServicesPMember.DeletePermission(code, action, member.PMemberId, false, member.ProjectId);
            Assert.True(BusinessPermission.UpdateProjectMemberPermission(member.PMemberId, "SIP", "EDT", true));
            Assert.Equal("USR", BusinessProjectMember.GetExtProp(member.PMemberId, "PMROLE"));
            Assert.False(BusinessPermission.HasPermission("ART", "NEW"));

            // ResetPermissionUsers gives ADM to a member whose admin property is "true" and leaves
            // the other member at USR.
            BusinessProjectMember.SetExtProp("admin", "true", other.PMemberId);
            Assert.True(BusinessPermission.ResetPermissionUsers());
            Assert.Equal("ADM", BusinessProjectMember.GetExtProp(other.PMemberId, "PMROLE"));
            Assert.Equal("USR", BusinessProjectMember.GetExtProp(member.PMemberId, "PMROLE"));

            // After a new RequestContext is opened, HasPermission no longer returns true for
            // ART/NEW.
            RequestContext.Open();
            Assert.False(BusinessPermission.HasPermission("ART", "NEW"));
        }

        [Fact]
        public void HubPermissionsLowerTheCreatorProfile()
        {
            var member = TestData.SignedIn(ProjectKind.Share);
            var creator = TestData.Member(BusinessProject.Get(member.ProjectId), "Hal");
            // An ECR creator is checked alongside an ADS member on a Share project.
            BusinessPermission.ResetPermissions(ProjectMemberStatuses.Ecr);
            BusinessProjectMember.SetProfil(creator.PMemberId, ProjectMemberStatuses.Ecr);
            BusinessProjectMember.SetProfil(member.PMemberId, ProjectMemberStatuses.Ads);

            var groups = BusinessPermission.GetAllPermissionsByProjectMemberId(creator.PMemberId, ProjectMemberStatuses.Ecr, member.ProjectId).ToList();
            // For ECR the four permission groups come back in this order. Learn and Members are
            // read-only; Creation and Share can be changed.
            Assert.Equal(new[] { "tPermissionsGroup_Learn", "tPermissionsGroup_Members", "tPermissionsGroup_Creation", "tPermissionsGroup_Share" }, groups.Select(x => x.Title));
            Assert.Equal(new[] { true, true, false, false }, groups.Select(x => x.ReadOnly));

            // Removing the 20 rights for these five codes, and then ERS/MNG, lowers the creator's
            // profile to LMM. GetPermission returning 0 for ERS/EDT shows EDT went with MNG.
            foreach (var code in new[] { "SCP", "SGP", "DRS", "ACS", "AST" })
                foreach (var action in new[] { "MNG", "NEW", "EDT", "DEL" })
                    ServicesPMember.DeletePermission(code, action, creator.PMemberId, false, member.ProjectId);
            Assert.True(BusinessPermission.UpdateProjectMemberPermission(creator.PMemberId, "ERS", "MNG", false));
            Assert.Equal(ProjectMemberStatuses.Lmm, BusinessProjectMember.GetExtProp(creator.PMemberId, "PMROLE"));
            Assert.Equal(0, ServicesPMember.GetPermission("ERS", "EDT", creator.PMemberId, false, member.ProjectId));
        }
    }
}
