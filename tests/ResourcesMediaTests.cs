/*
 * Exercises iframe package import in a training catalog project, and the steps must run in order.
 * Zip writes throwaway archives to the temp folder. The test first imports a package, then
 * re-imports into it by id, then renames it and creates another one. Last, it deletes the package
 * after linking its capsule through the PackageIframeId property.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using Entities;
using kernel.Enums;
using Models.Areas.BackOffice.EditorFor;
using Models.Areas.Shared;
using Xunit;

namespace Business.Tests
{
    public class ResourcesMediaTests
    {
        static string Zip(params string[] names)
        {
            // Each archive gets a unique name so archives built earlier do not collide; nothing
            // here removes them afterwards.
            string path = Path.Combine(Path.GetTempPath(), TestData.Unique("pkg") + ".zip");
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                foreach (var name in names)
                {
                    using (var writer = new StreamWriter(zip.CreateEntry(name).Open()))
                    {
                        // Each entry's content names the entry, which lets the later read of
                        // index.html tell which archive wrote it.
                        writer.Write("<html>" + name + "</html>");
                    }
                }
            }
            return path;
        }

        [Fact]
        public void IframePackageImportedWithItsMediaAndResource()
        {
            var member = TestData.SignedIn(ProjectKind.TrainingCatalog);
            // No index file at the root of the archive: refused.
            Assert.NotEqual(string.Empty, BusinessIframePackage.Import(Zip("site/index.html"), null, true, "refused"));

            // As the asserts read it, Import returns an empty string on success and a message
            // otherwise. A null id here, unlike package.Id below, makes a new package.
            Assert.Equal(string.Empty, BusinessIframePackage.Import(Zip("index.html", "css/site.css"), null, true, "Visite"));
            var package = BusinessIframePackage.GetAll().Single(p => p.Name == "Visite" && p.AuthorId == member.PMemberId);
            // The package folder is the configured root plus the package directory, with
            // backslashes turned to slashes so the File.Exists paths below use one separator.
            string folder = (kernel.CfgVar.IFRAME_PACKAGE_PATH_WEB_CONF + package.PathDirectory + "/").Replace('\\', '/');
            Assert.True(File.Exists(folder + "index.html"));
            Assert.True(File.Exists(folder + "css/site.css"));
            var media = BusinessMedia.GetAll(null, MediaKind.UploadedMediaIframe).Single(m => m.RelationalId == package.Id);
            Assert.Equal("Visite", BusinessMedia.Get(media.Id.Value).Name);
            // The package comes with a published resource (a capsule) showing its media.
            var capsule = BusinessResource.GetAll(member.ProjectId).Single();
            Assert.Equal("Visite", capsule.Title);
            Assert.Equal(media.Id, capsule.MediaId);
            Assert.Equal("true", BusinessResource.GetExtProp("SYS_IsCapsule", capsule.IdeaId));

            // A new import of the same package replaces its files in the same folder.
            Assert.Equal(string.Empty, BusinessIframePackage.Import(Zip("index.html"), package.Id, true, "Visite"));
            // css/site.css is gone because the second archive holds only index.html, so a
            // re-import replaces the folder's contents rather than merging them.
            Assert.False(File.Exists(folder + "css/site.css"));
            // A new import that the antivirus refuses leaves the package's files as they were.
            string infected = Path.Combine(Path.GetTempPath(), TestData.Unique("pkg") + ".zip");
            using (var zip = ZipFile.Open(infected, ZipArchiveMode.Create))
            using (var writer = new StreamWriter(zip.CreateEntry("index.html").Open()))
                writer.Write("X5O!P%@AP[4\\PZX54(P^)7CC)7}$EICAR-STANDARD-ANTIVIRUS-TEST-FILE!$H+H*");
            Assert.NotEqual(string.Empty, BusinessIframePackage.Import(infected, package.Id, true, "Visite"));
            // This is still the text Zip wrote for the second import, so the refused archive's
            // index.html did not overwrite it.
            Assert.Equal("<html>index.html</html>", File.ReadAllText(folder + "index.html"));

            // The label is posted with outer spaces, and the stored name is expected trimmed.
            var renamed = BusinessIframePackage.Save(new EditorForIframePackage { IframePackage = package, Label = new VMTextBox(" Visite 2 "), Code = new VMTextBox("V2") });
            Assert.Equal(("Visite 2", "V2"), (BusinessIframePackage.Get(package.Id.Value).Name, BusinessIframePackage.Get(package.Id.Value).Code));
            var created = BusinessIframePackage.Save(new EditorForIframePackage { Label = new VMTextBox("Neuf"), Code = new VMTextBox("N1") });
            Assert.Equal("N1", BusinessIframePackage.Get(created.Id.Value).Code);
            // Deleted in a training catalog, the package takes its capsule (linked as the studio links it) to the trash.
            BusinessResource.SetOrDropExtProp("PackageIframeId", package.Id.ToString(), capsule.IdeaId);
            Assert.True(BusinessIframePackage.Delete(renamed.Id.Value));
            // The deleted package can still be read and is flagged Deleted.
            Assert.True(BusinessIframePackage.Get(package.Id.Value).Deleted);
            Assert.True(BusinessResource.IsInTrashList(capsule.IdeaId, member.ProjectId));
        }
    }
}
