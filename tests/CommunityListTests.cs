/*
 * Tests the member and resource lists by saving them through the back-office editors or
 * BusinessList directly, then reading the stored rows back. Classic lists are checked for
 * trimming, external-id lookups, adding and removing members, and deletion. The trash, waiting and
 * draft lists are checked for their fixed external ids and their membership. Dynamic lists are
 * checked for who may store a query, and for how regenerating and bulk-replacing members behave,
 * including rollback and error logging.
 */
using System.Collections.Generic;
using System.Linq;
using Entities;
using Models.Areas.BackOffice.EditorFor;
using Models.Areas.Shared;
using Services;
using Xunit;

namespace Business.Tests
{
    /// <summary>Lists (groups) of members and resources: classic, dynamic, trash, draft and waiting lists.</summary>
    public class CommunityListTests
    {
        [Fact]
        public void ListSaveMembersClearDelete()
        {
            var admin = TestData.SignedIn();
            var other = TestData.Member(BusinessProject.Get(admin.ProjectId), "Alan", "Turing");
            var extId = TestData.Unique("grp");
            // The label is given with surrounding spaces, and the stored title is expected trimmed
            // to "Readers".
            var list = BusinessList.Save(new EditorForDestination { Label = new VMTextBox(" Readers "), Description = new VMTextArea("d"), ExternalId = new VMTextBox(extId) }, null);
            Assert.Equal("Readers", BusinessList.Get(list.ListId).Title);
            Assert.Equal(list.ListId, BusinessList.GetByExtId(admin.ProjectId, extId).ListId);
            // Exist(0, id) asks whether any list uses the external id; passing the list's own id
            // excludes it.
            Assert.True(BusinessList.Exist(0, extId));
            Assert.False(BusinessList.Exist(list.ListId, extId));
            // ExtIdSystemExist is false here and becomes true only after the update below sets
            // System.
            Assert.False(BusinessList.ExtIdSystemExist(extId));
            // A null editor yields null.
            Assert.Null(BusinessList.Save((EditorForDestination)null, null));

            // Updating keeps the external id when none is given.
            BusinessList.Save(new EditorForDestination { Destination = new EntityList { ListId = list.ListId }, Label = new VMTextBox("Writers"), System = new VMCheckbox(true) }, null);
            // The update gave no external id, so the saved one must still be the first.
            var saved = BusinessList.Get(list.ListId);
            Assert.Equal(new object[] { "Writers", extId, true }, new object[] { saved.Title, saved.ExtId, saved.IsSystem });
            Assert.True(BusinessList.ExtIdSystemExist(extId));
            Assert.Contains(BusinessList.GetAll(admin.ProjectId, true), l => l.ListId == list.ListId);
            Assert.Contains(BusinessList.GetAllClassic(admin.ProjectId, true), l => l.ListId == list.ListId);

            Assert.True(BusinessList.AddProjectMember(other.PMemberId, list.ListId));
            // Adding a member already in the list returns false.
            Assert.False(BusinessList.AddProjectMember(other.PMemberId, list.ListId));
            Assert.True(BusinessList.AddProjectMember(admin.PMemberId, list.ListId));
            Assert.Equal(2, (int)BusinessList.GetMemberCount(list.ListId));
            // The filter string is the other member's last name, so only he is returned out of the
            // two.
            Assert.Equal(new[] { other.PMemberId }, BusinessList.GetProjectMembers(list.ListId, "Turing").Select(m => m.PMemberId));
            Assert.Contains(BusinessList.GetProjectMemberSystemList(other.PMemberId), l => l.ListId == list.ListId);

            Assert.True(BusinessList.RemoveProjectMember(other.PMemberId, list.ListId));
            // Removing him again, or removing from list 0, returns false.
            Assert.False(BusinessList.RemoveProjectMember(other.PMemberId, list.ListId));
            Assert.False(BusinessList.RemoveProjectMember(other.PMemberId, 0));
            // Clear empties the list but keeps it for the lookups below.
            Assert.True(BusinessList.Clear(list.ListId));
            Assert.Equal(0, (int)BusinessList.GetMemberCount(list.ListId));

            // Get or create finds the list by its trimmed external id, or makes one titled after it.
            Assert.Equal(list.ListId, BusinessList.GetOrCreateList(admin.ProjectId, " " + extId + " ", true).ListId);
            // An unknown external id makes a new list titled after it.
            var made = BusinessList.GetOrCreateList(admin.ProjectId, extId + "b", false);
            Assert.Equal(extId + "b", made.Title);

            Assert.True(BusinessList.Delete(list.ListId));
            Assert.Null(BusinessList.Get(list.ListId));
        }

        [Fact]
        public void TrashDraftAndWaitingLists()
        {
            var admin = TestData.SignedIn();
            var other = TestData.Member(BusinessProject.Get(admin.ProjectId));
            var idea = ServicesIdea.Create(admin.ProjectId, other.PMemberId, "In the bin");

            // Without a trash list nothing is removed; the trash list is made once, under its fixed external id.
            Assert.False(BusinessList.RemoveIdeaFromTrashList(idea.IdeaId, admin.ProjectId));
            // The first call creates the trash list.
            var trash = BusinessList.GetTrashList(admin.ProjectId);
            Assert.Equal("ETIPI_TRASH", trash.ExtId);
            // A second call returns the same list rather than making another.
            Assert.Equal(trash.ListId, BusinessList.GetTrashList(admin.ProjectId).ListId);
            BusinessList.AddResource(trash.ListId, idea.IdeaId);
            Assert.Contains(ServicesIdea.GetDestination(idea.IdeaId), l => l.ListId == trash.ListId);
            // Removal succeeds once the resource is in the trash list.
            Assert.True(BusinessList.RemoveIdeaFromTrashList(idea.IdeaId, admin.ProjectId));
            Assert.DoesNotContain(ServicesIdea.GetDestination(idea.IdeaId), l => l.ListId == trash.ListId);

            // No waiting list exists yet, so removal fails.
            Assert.False(BusinessList.RemoveIdeaFromWaitingList(idea.IdeaId, admin.ProjectId));
            // The waiting list is created under the external id that the removal looks for.
            var waiting = BusinessList.GetOrCreateList(admin.ProjectId, "ETIPI_WaitingRoomResource", true);
            BusinessList.AddResource(waiting.ListId, idea.IdeaId);
            Assert.True(BusinessList.RemoveIdeaFromWaitingList(idea.IdeaId, admin.ProjectId));
            // After both removals, the resource belongs to no list.
            Assert.Empty(ServicesIdea.GetDestination(idea.IdeaId));

            // The draft list is per resource; its author and its members have access, others not.
            var draft = BusinessList.GetDraftList(idea.IdeaId);
            // The draft list's external id is "RESOURCE-DRAFT-" plus the resource id, giving
            // "RESOURCE-DRAFT-42" for id 42.
            Assert.Equal("RESOURCE-DRAFT-" + idea.IdeaId, draft.ExtId);
            // The overload that takes a project and a member id finds the same list.
            Assert.Equal(draft.ListId, BusinessList.GetDraftList(idea.IdeaId, admin.ProjectId, admin.PMemberId).ListId);
            // The resource's author is the other member. The check is false while the list is
            // empty and true once the signed-in admin is added.
            Assert.False(BusinessList.IsInDraftList(idea.IdeaId));
            BusinessList.AddProjectMember(admin.PMemberId, draft.ListId);
            Assert.True(BusinessList.IsInDraftList(idea.IdeaId));
        }

        [Fact]
        public void DynamicListSaveNeedsTheRightAndASafeQuery()
        {
            var admin = TestData.SignedIn();
            // The query selects every member of the admin's project.
            var editor = new EditorForDynamicDestination { Label = new VMTextBox("Everyone"), Query = new VMTextArea("select pm_id from ProjectMember where project_id = " + admin.ProjectId) };
            var list = BusinessList.Save(editor, null);
            Assert.True(list.IsDynamic);
            // Without the super-admin property, the list is saved as dynamic but its query is not
            // stored.
            Assert.True(string.IsNullOrEmpty(BusinessList.Get(list.ListId).SqlRequest));
            Assert.Contains(BusinessList.GetAllDynamical(admin.ProjectId), l => l.ListId == list.ListId);
            Assert.DoesNotContain(BusinessList.GetAllClassic(admin.ProjectId, false), l => l.ListId == list.ListId);

            // A super admin may store a query, but only a plain select.
            ServicesPMember.SetExtProp("SuperAdmin", "true", admin.PMemberId);
            // Even for a super admin, a delete statement is not stored.
            var update = new EditorForDynamicDestination { Destination = new EntityList { ListId = list.ListId }, Label = new VMTextBox("Everyone"), Query = new VMTextArea("delete from ProjectMember") };
            BusinessList.Save(update, null);
            Assert.True(string.IsNullOrEmpty(BusinessList.Get(list.ListId).SqlRequest));
            update.Destination = new EntityList { ListId = list.ListId };
            update.Query = editor.Query;
            // The plain select from the first editor is saved this time.
            BusinessList.Save(update, null);
            // It is stored upper-cased.
            Assert.Equal(editor.Query.Value.ToUpper(), BusinessList.Get(list.ListId).SqlRequest);

            // Nothing to regenerate for an unknown list or an empty member set.
            Assert.False(BusinessList.GenerateDynamicalProjectMembers(0));
            // An empty member set gives false.
            Assert.False(BusinessList.BulkProjectMemberList(list.ListId, new List<int>()));
        }

        [Fact]
        public void DynamicListRegeneratesItsMembers()
        {
            var admin = TestData.SignedIn();
            var other = TestData.Member(BusinessProject.Get(admin.ProjectId));
            // Created directly, with its query then set on the entity and saved.
            var list = BusinessList.Create(new EntityList { ProjectId = admin.ProjectId, AuthorId = admin.PMemberId, Title = "dyn", IsDynamic = true });
            list.SqlRequest = "SELECT PM_ID FROM PROJECTMEMBER WHERE PROJECT_ID = " + admin.ProjectId;
            BusinessList.Save(list);
            // The admin is added by hand before regenerating.
            BusinessList.AddProjectMember(admin.PMemberId, list.ListId);

            // Regenerating runs the stored query; afterwards the list is expected to hold exactly
            // the project's two members, compared sorted by id.
            Assert.True(BusinessList.GenerateDynamicalProjectMembers(list.ListId));
            Assert.Equal(new[] { admin.PMemberId, other.PMemberId }, BusinessList.GetProjectMembers(list.ListId).Select(m => m.PMemberId).OrderBy(x => x));
            // A bulk save replaces the members with exactly the given ids.
            Assert.True(BusinessList.BulkProjectMemberList(list.ListId, new List<int> { other.PMemberId }));
            Assert.Equal(new[] { other.PMemberId }, BusinessList.GetProjectMembers(list.ListId).Select(m => m.PMemberId));

            // A statement that fails (no member 0) rolls the whole update back: false, the members stay.
            Assert.False(BusinessList.BulkProjectMemberList(list.ListId, new List<int> { admin.PMemberId, 0 }));
            Assert.Equal(new[] { other.PMemberId }, BusinessList.GetProjectMembers(list.ListId).Select(m => m.PMemberId));
            // A stored query that fails raises its database error as SQL Server does, which BusinessElmah logs.
            list.SqlRequest = "SELECT PM_ID FROM PROJECTMEMBER WHERE NO_SUCH_COLUMN = " + list.ListId;
            BusinessList.Save(list);
            // ThrowsAny catches the thrown exception, which is then passed to BusinessElmah.Log.
            BusinessElmah.Log(Assert.ThrowsAny<System.Exception>(() => BusinessList.GenerateDynamicalProjectMembers(list.ListId)));
            // Exactly one logged error whose message mentions the missing column is expected.
            Assert.Equal(1, Db.Scalar<int>("select count(*) from ELMAH_Error where message like '%no_such_column%'"));
        }
    }
}
