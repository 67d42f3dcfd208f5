/*
 * Saves a module through BusinessModule.Save and checks what it builds. The module is a resource
 * with ordered sections, and each section links resources in the posted order. A section
 * illustration turns into a banner thumbnail. The first save creates two sections, a second save
 * with one section drops the other, and a third save with a non-numeric linked id must throw. A
 * real PNG is written into the filer beforehand so the illustration step has a file to work from.
 */
using System.Collections.Generic;
using System.Linq;
using Entities;
using kernel;
using Models.Areas.Studio.EditorFor;
using Models.Areas.Shared;
using Xunit;

namespace Business.Tests
{
    public class ResourcesModuleTests
    {
        [Fact]
        public void ModuleSavedWithSectionsAndResources()
        {
            var member = TestData.SignedIn(kernel.Enums.ProjectKind.Share);
            var a = ResourcesData.Resource(member, "A");
            var b = ResourcesData.Resource(member, "B");
            // A section's illustration, a picture of the filer, becomes its banner among the project's thumbnails.
            string picture = "media/" + TestData.Unique("up") + "_banniere.png";
            // The media subfolder is created first because Bitmap.Save into a missing folder
            // throws.
            System.IO.Directory.CreateDirectory(CfgVar.FILER_PATH + "media");
            // A 4x4 bitmap is enough, since only a readable PNG file is needed at that path.
            using (var image = new System.Drawing.Bitmap(4, 4))
                image.Save(CfgVar.FILER_PATH + picture, System.Drawing.Imaging.ImageFormat.Png);
            int moduleId = BusinessModule.Save(new EditorForModule
            {
                Resource = new EntityIdea(), Title = new VMTextBox("Onboarding"), Content = new VMCkeditor("<p>bienvenue</p>"),
                Sections = new List<EditorForModuleSection>
                {
                    new EditorForModuleSection { Section = new EntityIdea(), Position = 1, Title = new VMTextBox("Jour 1"), Madantory = new VMCheckbox(true),
                        TextColor = new VMColorPicker { Value = "dark" }, LinkedResourcesJoin = b.IdeaId + "," + a.IdeaId },
                    new EditorForModuleSection { Section = new EntityIdea(), Position = 2, Title = new VMTextBox("Jour 2"), Madantory = new VMCheckbox(false),
                        Illustration = new VMStudioConnectorGeneric { Path = picture } }
                }
            });

            Assert.Equal("Onboarding", BusinessResource.Get(moduleId, false).Title);
            Assert.True(BusinessModule.IsModule(moduleId));
            Assert.False(BusinessModule.IsModule(a.IdeaId));
            Assert.Equal("true", BusinessResource.GetExtProp("SYS_IsModule", moduleId));
            var sections = BusinessModule.GetSections(moduleId);
            Assert.Equal(2, sections.Count);
            // The expected thumbnail reuses the _banniere.png ending of the uploaded name,
            // prefixed MODULE_SECTION_, in the project's tipi_<projectId> folder.
            Assert.True(System.IO.File.Exists(CfgVar.THUMBNAIL_STORAGE_PATH + "tipi_" + member.ProjectId + "/MODULE_SECTION_banniere.png"));
            // Only Jour 1 was posted with Madantory checked, so exactly one mandatory section
            // comes back.
            int first = BusinessModule.GetMandatorySections(moduleId).Single();
            Assert.Equal("Jour 1", BusinessResource.Get(first, false).Title);
            // Jour 1 was posted with TextColor "dark" and maps to ModuleDarkColor. Jour 2 posted
            // no colour and is expected to get ModuleLightColor.
            Assert.Equal("ModuleDarkColor", BusinessModule.GetTextColorClass(first));
            Assert.Equal("ModuleLightColor", BusinessModule.GetTextColorClass(sections.Single(s => s != first)));
            var links = BusinessModule.GetLinkedIdeaByMainIdeaId(moduleId);
            // Jour 1 posted its links as "b,a", and ordering the links by Position gives b then a,
            // so the join order becomes the link order.
            Assert.Equal(new[] { b.IdeaId, a.IdeaId }, BusinessModule.GetResourcesBySection(links.OrderBy(l => l.Position).ToList(), first).Select(r => r.IdeaId));
            // Jour 2 posted no LinkedResourcesJoin, so it has no resources.
            Assert.Empty(BusinessModule.GetResourcesBySection(links, sections.Single(s => s != first)));
            // The author keeps the module in his drafts.
            Assert.Contains(BusinessResource.GetDraft(member.PMemberId), r => r.IdeaId == moduleId);

            // Saved again with one section only: the other loses its links.
            BusinessModule.Save(new EditorForModule
            {
                Resource = BusinessResource.Get(moduleId, false), Title = new VMTextBox("Onboarding"),
                Sections = new List<EditorForModuleSection> { new EditorForModuleSection { Section = BusinessResource.Get(first, false), Position = 1, Title = new VMTextBox("Jour 1"), LinkedResourcesJoin = a.IdeaId.ToString() } }
            });
            // The second save resubmits the first section's stored entity alone, and only that
            // section id remains.
            Assert.Equal(new[] { first }, BusinessModule.GetSections(moduleId));

            // A section that fails (a linked id that is no number) fails the save instead of reporting success.
            Assert.Throws<System.FormatException>(() => BusinessModule.Save(new EditorForModule
            {
                Resource = BusinessResource.Get(moduleId, false), Title = new VMTextBox("Onboarding"),
                Sections = new List<EditorForModuleSection> { new EditorForModuleSection { Section = BusinessResource.Get(first, false), Position = 1, Title = new VMTextBox("Jour 1"), LinkedResourcesJoin = "x" } }
            }));
        }
    }
}
