/*
 * Integration tests for the batch tasks, which run against a shared database and filer. Most tests
 * seed rows and files, start one task through BatchRunner.Init just as the batch program does,
 * with "/i:1" followed by "/name:value" options, then check the rows, files, mails or HTTP
 * requests the run left behind. Run finds the log that run wrote from its name pattern and from a
 * write time no earlier than one second before the start. The "_True" or "_False" end of that
 * log's name tells success from failure. ServedPortals and WebSiteStandIn give the warm-up pages
 * to request, and LuccaStandIn serves the directory the Lucca tasks read. Since the data is
 * shared, tests make names and ids unique and compare file listings from before and after a run
 * rather than counting absolute totals.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Business.Batch;
using Business.Batch.Tasks;
using Business.Batch.Tasks.ThirdParty.Lucca;
using Entities;
using kernel;
using kernel.Enums;
using Services;
using Stubs.Lucca;
using Stubs.WebSite;
using Xunit;
using BatchRunner = Business.Batch.Batch;

namespace Business.Tests
{
    /// <summary>The batch tasks, each started as the batch program starts it: Batch.Init with "/i:N" and its values.</summary>
    public class BatchTests
    {
        /// <summary>Runs one task through Batch.Init as task 1, as the batch program does, and returns the log file it wrote under the filer's log folder.</summary>
        static string Run(string name, Func<List<string>, Func<BatchLog, BatchLog>> task, params string[] values)
        {
            // The batch program runs outside any web request.
            System.Web.HttpContext.Current = null;
            // Task number 1 matches the one AddTask registers below, and the options the caller
            // passes follow it, so the task lambdas can read them back through Value.
            var command = new List<string> { "/i:1" };
            command.AddRange(values);
            // Set one second back so a log written within the same second as the start still
            // passes the LastWriteTime filter below.
            var started = DateTime.Now.AddSeconds(-1);
            // The task factory receives the same command list that Init parses, so options such as
            // /path: reach the task. Init is given a list holding only this one task.
            BatchRunner.Init<object>("Batch", command, new List<object> { BatchRunner.AddTask(name, task(command), 1) });
            // Opens a RequestContext again for the service calls the test's asserts make after the
            // batch has run.
            RequestContext.Open();
            // Searches the log folder and all its subfolders for "*_Batch_<name>_*.txt". Of the
            // files written since started, the latest wins, so an older log of the same task is
            // never taken for this run's. Tests that run one task twice sleep a second between
            // runs so the second log is the later one.
            var log = Directory.GetFiles(CfgVar.FILER_PATH + "log", "*_Batch_" + name + "_*.txt", SearchOption.AllDirectories)
                .Select(x => new FileInfo(x)).Where(x => x.LastWriteTime >= started).OrderBy(x => x.LastWriteTime).LastOrDefault();
            // Null here means the run wrote no log under that task name within the window.
            Assert.NotNull(log);
            return log.FullName;
        }

        /// <summary>
        /// Overload for tasks that take no options: the factory ignores the command and returns the
        /// given delegate.
        /// </summary>
        static string Run(string name, Func<BatchLog, BatchLog> task, params string[] values) => Run(name, command => task, values);

        static void AssertSucceeded(string logPath)
        {
            // Passing the log text as the assert message shows why a failed run failed. The
            // failure tests show that a failed run's log ends with "_False.txt" instead.
            Assert.True(logPath.EndsWith("_True.txt"), File.ReadAllText(logPath));
        }

        /// <summary>
        /// As InitRunsOnlyTheTaskOfTheFirstIValueAndLogsWhatItThrows shows, the option name matches
        /// whatever its case, the value stops at the next colon ("/PATH:/tmp/in:x" gives
        /// "/tmp/in"), and a missing option gives "".
        /// </summary>
        static string Value(List<string> command, string name) => BatchRunner.GetCommandValue(command, name);

        /// <summary>The portal the import tasks pick (the first portal with a domain), made when there is none.</summary>
        static EntityProject Portal(ProjectKind kind = ProjectKind.Portal)
        {
            // Opened before the service call below, as Run does after a batch.
            RequestContext.Open();
            // Reuses the first project of that kind with a non-blank domain, so the test checks
            // the same project as any earlier run that left one in the shared database.
            var portal = ServicesProject.GetAll().FirstOrDefault(x => !string.IsNullOrWhiteSpace(x.Domain) && x.Kind == kind);
            if (portal == null)
            {
                // None yet: a new project of that kind gets a unique domain, which makes it the
                // one this query finds next time.
                portal = WithDomain(TestData.Project(kind));
            }
            return portal;
        }

        static EntityProject WithDomain(EntityProject project, string url = null)
        {
            // A unique domain per call keeps projects apart. A null url clears the address, while
            // a site URL points the project at a WebSiteStandIn.
            project.Domain = TestData.Unique("portal") + ".test";
            project.Url = url;
            // Saved so the batch tasks, which read the database, see the new domain and url.
            ServicesProject.Update(project);
            return project;
        }

        static string Folder(string prefix)
        {
            // Unique folder under the filer root with a trailing slash, so callers can append file
            // names directly. Csv and the zip test trim the slash where a task takes the path
            // without one.
            var folder = CfgVar.FILER_PATH + TestData.Unique(prefix) + "/";
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>The pickup folder, with the "EmailsEnabled" switch on for the project (0: the batch's log mails, which have none).</summary>
        static string MailFolder(int projectId = 0)
        {
            // Inserts the switch only when the row is missing; the update below then enables it
            // whether it was missing, off or already on. Running this twice adds no duplicate row.
            Db.Execute("insert into FEATURE (projectid, code, label, enabled) select @projectId, 'EmailsEnabled', 'EmailsEnabled', true where not exists (select 1 from FEATURE where projectid = @projectId and code = 'EmailsEnabled')", new { projectId });
            Db.Execute("update FEATURE set enabled = true where projectid = @projectId and code = 'EmailsEnabled'", new { projectId });
            // Features are cached per project under this key, and removing the entry makes the
            // next read see the row just changed.
            mltctrl.CacheManager<string>.Remove("CachedFeatures_" + projectId);
            // Mails are written as files to this SMTP pickup folder. Tests list the folder before
            // a run and look only at the files added since.
            return CfgVar.Smtp.SpecifiedPickupDirectory.PickupDirectoryLocation;
        }

        /// <summary>
        /// Points every project with a domain at the site, which is given the warm-up's pages, for the time of a run (the warm-up
        /// requests each one, as on a running platform), then gives them back their addresses.
        /// </summary>
        sealed class ServedPortals : IDisposable
        {
            /// <summary>
            /// Read at construction, before the url update below, so Dispose can restore each
            /// project's own url, null included.
            /// </summary>
            readonly List<EntityProject> portals = ServicesProject.GetAll().Where(x => x.Domain != null).ToList();

            public ServedPortals(WebSiteStandIn site)
            {
                // The site answers 404 for any path it hasn't been given, so each page is
                // registered with an empty body to get a 200. The list is split on spaces, so no
                // page path may contain one.
                foreach (var page in ("Presentation/Authenticate/WarmUp dashboard article/list presentation/search profile presentation/profil BackOffice/Dashboard/_Index " +
                    "BackOffice/Reports/_CustomIndex BackOffice/NewsLetters/_Index BackOffice/badges/_Index BackOffice/ProjectMembers/_Index BackOffice/ProjectMembers/_Edit/1 " +
                    "BackOffice/ProjectMembers/_Edit/2 BackOffice/Destination/_Index BackOffice/DynamicalDestination/_Index BackOffice/Profils/_Index BackOffice/modalities/_Index " +
                    "BackOffice/keywords/_Index BackOffice/dynamicalExternalProperties/_Index backoffice/Resource/Edit BackOffice/Roles/_Index BackOffice/Articles/_Index login").Split(' '))
                    site.Files["/" + page] = new byte[0];
                // Runs once, in the constructor. A project given a domain later in the block keeps
                // its own url, as the warm-up test's "down" project does.
                Db.Execute("update Project set url = @Url where domain is not null", new { site.Url });
            }

            public void Dispose()
            {
                // Writes back each captured project's saved url one row at a time. Projects
                // created inside the using block aren't in the list and keep their url.
                portals.ForEach(x => Db.Execute("update Project set url = @Url where project_id = @ProjectId", new { x.Url, x.ProjectId }));
            }
        }

        /// <summary>
        /// Inserts a published resource and returns its id. The illustration is the thumbnail file
        /// name that the image cleaner test keeps.
        /// </summary>
        static int Idea(int projectId, string title, string illustration = null) =>
            Db.Scalar<int>("insert into Idea (project_id, title, published, illustration) values (@projectId, @title, 1, @illustration) returning idea_id", new { projectId, title, illustration });

        /// <summary>An active animation plan action on a resource, mailing the member at a date given by varRef/condRef.</summary>
        static int Action(EntityPMember member, int objectId, string objectType, string varRef, DateTime condRef, string subject)
        {
            // The plan and the action are created through the services. The update below then sets
            // the trigger fields that Create isn't given: var_ref, cond_ref as the trigger date,
            // and is_active = 1.
            var plan = ServicesEmpPlannification.Create(objectId, objectType, "plan", "", member.MemberId, member.ProjectId, false);
            var action = ServicesEmpAction.Create(plan.PlannificationId, 0, "", "action", "", subject, "<p>" + subject + "</p>", member.MemberId, member.ProjectId, null);
            Db.Execute("update EMP_Action set var_ref = @varRef, cond_ref = @condRef, is_active = 1 where action_id = @ActionId", new { varRef, condRef, action.ActionId });
            // Adds the member as an extra destination of the action, which gives its mail a
            // recipient.
            ServicesEmpAction.AddDestinationExtra(member.PMemberId, action.ActionId);
            return action.ActionId;
        }

        static string Csv(string fileName, params string[] lines)
        {
            var repository = Folder("csv");
            // Lines are joined with "\n" plus a final newline. The folder is returned without its
            // trailing slash, because it is passed as /path: and the asserts append "/" + file
            // name.
            File.WriteAllText(repository + fileName, string.Join("\n", lines) + "\n");
            return repository.TrimEnd('/');
        }

        [Fact]
        public void ElmahCleanerDeletesErrorsOlderThanFifteenDays()
        {
            var old = Guid.NewGuid();
            var recent = Guid.NewGuid();
            // At 20 days the first error is past the fifteen-day limit, and at 2 days the second
            // is within it. The asserts check only these two ids, so other rows in the shared
            // table don't affect them.
            Db.Execute("insert into ELMAH_Error (errorid, application, message, timeutc) values (@old, 'batch', 'old', now() - interval '20 days'), (@recent, 'batch', 'recent', now() - interval '2 days')", new { old, recent });

            AssertSucceeded(Run("TaskElmahCleaner", TaskElmahCleaner.Execute));

            Assert.Equal(0, Db.Scalar<int>("select count(*) from ELMAH_Error where errorid = @old", new { old }));
            Assert.Equal(1, Db.Scalar<int>("select count(*) from ELMAH_Error where errorid = @recent", new { recent }));
        }

        [Fact]
        public void ExecuteSqlFolderRunsEverySqlFile()
        {
            var project = TestData.Project();
            // The task reads the filer's sql folder, and unique file names keep this test's
            // scripts apart from others'.
            var script = CfgVar.FILER_PATH + "sql/" + TestData.Unique("script") + ".sql";
            Directory.CreateDirectory(CfgVar.FILER_PATH + "sql");
            var query = CfgVar.FILER_PATH + "sql/" + TestData.Unique("query") + ".sql";
            File.WriteAllText(script, "update Project set title = 'ran by the batch' where project_id = " + project.ProjectId);
            File.WriteAllText(query, "select 7");
            try
            {
                var log = Run("TaskExecuteSqlFolder", TaskExecuteSqlFolder.Execute);

                AssertSucceeded(log);
                // The log names each file it ran. A select file's result follows its name, so
                // "select 7" logs "7".
                Assert.Contains("Success : file \"" + Path.GetFileName(script) + "\"", File.ReadAllText(log));
                Assert.Contains("Success : file \"" + Path.GetFileName(query) + "\" select result \"7\"", File.ReadAllText(log));
                Assert.Equal("ran by the batch", BusinessProject.Get(project.ProjectId).Title);
                // The task leaves the script in the folder after running it.
                Assert.True(File.Exists(script));
            }
            finally
            {
                // Deleted in finally, so a failed test leaves no script behind for the next run of
                // the task to execute again.
                File.Delete(script);
                File.Delete(query);
            }
        }

        [Fact]
        public void FilerCleanerDeletesTempFilesAfterADayAndLogsAfterTenDays()
        {
            Directory.CreateDirectory(CfgVar.DOC_STORAGE_TEMPDIR);
            var old = CfgVar.DOC_STORAGE_TEMPDIR + TestData.Unique("old") + ".tmp";
            var fresh = CfgVar.DOC_STORAGE_TEMPDIR + TestData.Unique("fresh") + ".tmp";
            File.WriteAllText(old, "old");
            File.WriteAllText(fresh, "fresh");
            // Ages are set through last access time. At 2 days the old file is past the one-day
            // temp limit, while the fresh one keeps today's time.
            File.SetLastAccessTime(old, DateTime.Now.AddDays(-2));
            var oldLog = CfgVar.FILER_PATH + "log/" + TestData.Unique("old") + ".txt";
            var recentLog = CfgVar.FILER_PATH + "log/" + TestData.Unique("recent") + ".txt";
            Directory.CreateDirectory(CfgVar.FILER_PATH + "log");
            File.WriteAllText(oldLog, "old");
            File.WriteAllText(recentLog, "recent");
            // For the log folder, 11 days is past the ten-day limit and 5 days is within it.
            File.SetLastAccessTime(oldLog, DateTime.Now.AddDays(-11));
            File.SetLastAccessTime(recentLog, DateTime.Now.AddDays(-5));

            AssertSucceeded(Run("TaskFilerCleaner", TaskFilerCleaner.Execute));

            Assert.False(File.Exists(old));
            Assert.True(File.Exists(fresh));
            Assert.False(File.Exists(oldLog));
            Assert.True(File.Exists(recentLog));
        }

        [Fact]
        public void FilesMoveAndExtractUnzipsIntoTheDataflowAndBacksUpTheZip()
        {
            // Trimmed because the task takes the folder without a trailing slash.
            var repository = Folder("import").TrimEnd('/');
            var name = TestData.Unique("flow");
            var content = Folder("content");
            File.WriteAllText(content + "Organizations.csv", "ExternalId;Label\nORG1;Org one\n");
            // The zip holds the content folder's file at its root, so the assert below finds
            // Organizations.csv directly in a dataflow folder named after the zip.
            ZipFile.CreateFromDirectory(content, repository + "/" + name + ".zip");

            AssertSucceeded(Run("TaskFilesMoveAndExtract", command => log => TaskFiles.MoveAndExtract(log, Value(command, "path"), Value(command, "pattern")),
                "/path:" + repository, "/pattern:*.zip"));

            Assert.Contains("ORG1;Org one", File.ReadAllText(CfgVar.DATAFLOW_STORAGE_PATH + name + "/Organizations.csv"));
            Assert.False(File.Exists(repository + "/" + name + ".zip"));
            // The zip moves into a backup subfolder under a prefixed name ending in "_" + the
            // zip's name, and exactly one such file is expected.
            Assert.Single(Directory.GetFiles(repository + "/backup", "*_" + name + ".zip"));
        }

        [Fact]
        public void SiteMapGenerateWritesTheSitemapOfTheDomain()
        {
            var member = TestData.SignedIn();
            var project = WithDomain(BusinessProject.Get(member.ProjectId));
            // published = 1 so the resource is listed in the sitemap checked below.
            var ideaId = Db.Scalar<int>("insert into Idea (project_id, title, published) values (@ProjectId, 'open resource', 1) returning idea_id", new { project.ProjectId });
            var folder = MailFolder();
            // Listed before the run so the assert below searches only mails added since.
            var mails = Directory.Exists(folder) ? Directory.GetFiles(folder) : new string[0];

            AssertSucceeded(Run("TaskSiteMapGenerate", command => log => TaskSiteMapGenerate.Execute(log, Value(command, "domain")), "/domain:" + project.Domain));
            // A successful run mails its log too, unless the task disabled the mail.
            Assert.Contains(Directory.GetFiles(folder).Except(mails), x => File.ReadAllText(x).Contains("Success - Batch - TaskSiteMapGenerate"));

            var sitemap = File.ReadAllText(CfgVar.FILER_PATH + "sitemap/sitemap_" + project.Domain + ".xml");
            // The sitemap is written per domain, and each resource URL uses https, the domain and
            // the resource id.
            Assert.Contains("https://" + project.Domain + "/presentation/resource/index?id=" + ideaId, sitemap);
        }

        [Fact]
        public void SiteMapGenerateOnAnUnknownDomainFailsAndMailsTheLog()
        {
            var folder = MailFolder();
            var mails = Directory.Exists(folder) ? Directory.GetFiles(folder) : new string[0];

            // A domain that no project has, so the run fails. The lambda parameter is log2 because
            // log names the result here.
            var log = Run("TaskSiteMapGenerate", command => log2 => TaskSiteMapGenerate.Execute(log2, Value(command, "domain")), "/domain:" + TestData.Unique("nowhere") + ".test");

            Assert.EndsWith("_False.txt", log);
            Assert.Contains("No project is served on", File.ReadAllText(log));
            // A failed run mails its log as well, with an error subject.
            Assert.Contains(Directory.GetFiles(folder).Except(mails), x => File.ReadAllText(x).Contains("Error !!! - Batch - TaskSiteMapGenerate"));
        }

        [Fact]
        public void MaintenanceTreatmentCapitalisesNamesAndDefinesTheSystemProperties()
        {
            var project = WithDomain(TestData.Project());
            // The member is created with lower-case names for the capitalisation check below.
            var member = TestData.Member(project, "grace", "hopper");

            AssertSucceeded(Run("TaskMaintenanceTreatment", TaskMaintenanceTreatment.Execute));

            // The lower-case first name comes back with a capital first letter.
            Assert.Equal("Grace", Db.Scalar<string>("select fname from Member where member_id = @MemberId", new { member.MemberId }));
            // The task also gives the portal the SYS_Duration extended property definition.
            Assert.NotNull(BusinessExtPropDef.GetByKey(project.ProjectId, "SYS_Duration"));
        }

        [Fact]
        public void LuceneIndexsRebuildsTheIndexOfEveryProject()
        {
            var project = TestData.Project();
            Db.Execute("insert into Idea (project_id, title, content, published) values (@ProjectId, 'indexed resource', 'about lighthouses', 1)", new { project.ProjectId });

            AssertSucceeded(Run("TaskLuceneIndexs", TaskLuceneIndexs.Execute));

            // Each project's index is kept in a "tipi_" + id folder. A written Lucene index has
            // segments files, so finding one shows the rebuild reached this project.
            Assert.NotEmpty(Directory.GetFiles(CfgVar.LUCENE_INDEX_PATH + "tipi_" + project.ProjectId, "segments*"));
        }

        [Fact]
        public void DisableAccountCreatedFromSsoDisablesUnusedSsoAccounts()
        {
            var project = TestData.Project();
            var unused = TestData.Member(project);
            var other = TestData.Member(project);
            // Only the first member is flagged as created from SSO. Both are made 60 days old
            // below, so the second one is the control that must stay enabled.
            BusinessProjectMember.SetExtProp("SYS_ProjectMemberCreatedFromSSO", "true", unused.PMemberId);
            Db.Execute("update ProjectMember set cdate = now() - interval '60 days' where pm_id in (@a, @b)", new { a = unused.PMemberId, b = other.PMemberId });

            AssertSucceeded(Run("TaskDisableAccountCreatedFromSSO", TaskDisableAccountCreatedFromSSO.Execute));

            Assert.Equal(1, Db.Scalar<int>("select disabled from ProjectMember where pm_id = @PMemberId", new { unused.PMemberId }));
            Assert.Equal(0, Db.Scalar<int>("select disabled from ProjectMember where pm_id = @PMemberId", new { other.PMemberId }));
        }

        [Fact]
        public void DisableInactifAccountDisablesMembersInactiveForTheConfiguredDaysInTheChildOrganisations()
        {
            RequestContext.Open();
            // Works on project 1. When it doesn't exist, one project is created, and then project
            // 1 is read again.
            if (BusinessProject.Get(1) == null)
            {
                TestData.Project();
            }
            var project = BusinessProject.Get(1);
            var inChild = TestData.Member(project);
            var inParent = TestData.Member(project);
            var active = TestData.Member(project);
            // All three members are 400 days old, but active signed in 3 days ago, which keeps it
            // out of the inactive set.
            Db.Execute("update ProjectMember set cdate = now() - interval '400 days' where pm_id in (@a, @b, @c)", new { a = inChild.PMemberId, b = inParent.PMemberId, c = active.PMemberId });
            Db.Execute("update Member set lastconn = now() - interval '3 days' where member_id = @MemberId", new { active.MemberId });
            var parent = Db.Scalar<int>("insert into Organisation (project_id, label) values (1, 'parent') returning org_id");
            // child sits under parent. inChild and active belong to the child, and inParent
            // belongs to the parent itself.
            var child = Db.Scalar<int>("insert into Organisation (project_id, label, parent_org) values (1, 'child', @parent) returning org_id", new { parent });
            Db.Execute("insert into PMemberOrganisation (pm_id, org_id) values (@inChild, @child), (@inParent, @parent), (@active, @child)",
                new { inChild = inChild.PMemberId, inParent = inParent.PMemberId, active = active.PMemberId, child, parent });
            int Disabled(EntityPMember member) => Db.Scalar<int>("select disabled from ProjectMember where pm_id = @PMemberId", new { member.PMemberId });
            // The org is 0 when /org: is missing or isn't a number, as in the second run below.
            Func<List<string>, Func<BatchLog, BatchLog>> task = command => log => TaskDisableInactifAccount.Execute(log, int.TryParse(Value(command, "org"), out int org) ? org : 0);

            // Given the parent as /org:, only inChild is disabled. inParent stays enabled because
            // it belongs to the parent itself, not to one of its children.
            AssertSucceeded(Run("TaskDisableInactifAccount", task, "/org:" + parent));

            Assert.Equal(new[] { 1, 0, 0 }, new[] { Disabled(inChild), Disabled(inParent), Disabled(active) });
            // Disabling also records a SYS_DisabledNotActiveDate property on the member.
            Assert.False(string.IsNullOrEmpty(BusinessProjectMember.GetExtProp(inChild.PMemberId, "SYS_DisabledNotActiveDate")));

            // A one-second gap makes the second run's log the later one by write time.
            System.Threading.Thread.Sleep(1000);
            // Without /org:, this run also disables inParent, while active stays enabled because
            // of its recent sign-in.
            AssertSucceeded(Run("TaskDisableInactifAccount", task));

            Assert.Equal(new[] { 1, 1, 0 }, new[] { Disabled(inChild), Disabled(inParent), Disabled(active) });
        }

        [Fact]
        public void ImageCleanerArchivesThumbnailsNoLongerReferenced()
        {
            var project = WithDomain(TestData.Project());
            // A portal without a thumbnail folder is skipped.
            WithDomain(TestData.Project());
            // keep is referenced by the resource. "PR_" + keep shares that name behind a prefix,
            // and orphan is referenced by nothing.
            var keep = TestData.Unique("keep") + ".jpg";
            var orphan = TestData.Unique("orphan") + ".jpg";
            Idea(project.ProjectId, "illustrated", keep);
            var thumbnails = CfgVar.THUMBNAIL_STORAGE_PATH + "tipi_" + project.ProjectId + "/";
            Directory.CreateDirectory(thumbnails);
            foreach (var name in new[] { keep, "PR_" + keep, orphan })
            {
                File.WriteAllText(thumbnails + name, name);
            }
            // Zips already in the backup folder, so the archive from this run is found as the
            // difference.
            var archives = Directory.Exists(CfgVar.BACKUP_STORAGE_PATH) ? Directory.GetFiles(CfgVar.BACKUP_STORAGE_PATH, "*.zip") : new string[0];

            AssertSucceeded(Run("TaskImageCleaner", TaskImageCleaner.Execute));

            Assert.True(File.Exists(thumbnails + keep));
            Assert.True(File.Exists(thumbnails + "PR_" + keep));
            Assert.False(File.Exists(thumbnails + orphan));
            // Exactly one new zip is expected from this run.
            var archive = Assert.Single(Directory.GetFiles(CfgVar.BACKUP_STORAGE_PATH, "*.zip").Except(archives));
            var extracted = Folder("archive");
            ZipFile.ExtractToDirectory(archive, extracted);
            // Orphans are stored in the zip under a folder named like the project's thumbnail
            // folder.
            Assert.True(File.Exists(extracted + "tipi_" + project.ProjectId + "/" + orphan));
            // The task leaves no working folder behind in the backup folder.
            Assert.Empty(Directory.GetDirectories(CfgVar.BACKUP_STORAGE_PATH));
        }

        [Fact]
        public void WarmUpSignsInThenRequestsThePagesOfEachPortal()
        {
            using (var site = new WebSiteStandIn())
            {
                // Gives this project both a domain and the site's url. ServedPortals below then
                // points every project with a domain at the site.
                WithDomain(TestData.Project(), site.Url);

                using (new ServedPortals(site))
                {
                    AssertSucceeded(Run("TaskWarmUp", TaskWarmUp.Execute));
                }

                // The sign-in is a POST with a key in the query string, and the text after '='
                // must parse as a Guid.
                var key = site.Requests.First(x => x.StartsWith("POST /Presentation/Authenticate/WarmUp?key=")).Split('=')[1];
                Assert.True(Guid.TryParse(key, out _));
                Assert.Contains("GET /dashboard", site.Requests);
                Assert.Contains("GET /BackOffice/Articles/_Index", site.Requests);
                // The login page is the last request of the run.
                Assert.Equal("GET /login", site.Requests.Last());
                Assert.NotNull(ServicesMember.GetByEmail("warmup@nomail.com"));

                // A portal whose sign-in answers an error is logged and its key dropped.
                using (new ServedPortals(site))
                {
                    // Created inside the block, so the constructor's url update missed it and it
                    // keeps site.Url + "/down". No files are registered under that prefix, so its
                    // sign-in gets a 404.
                    var down = WithDomain(TestData.Project(), site.Url + "/down");
                    Run("TaskWarmUp", TaskWarmUp.Execute);
                    // Only the outcome for this project is checked, not the run's log: after the
                    // error, the project holds no valid key.
                    Assert.Equal(0, Db.Scalar<int>("select count(*) from APIAuth where project_id = @ProjectId and valid = 1", new { down.ProjectId }));
                }
            }
        }

        [Fact]
        public void Task5minWarmsUpThenPreparesAndSendsThePlannedAndEvaluationMails()
        {
            using (var site = new WebSiteStandIn())
            {
                // Makes sure a portal with a domain exists before the member's project is made.
                Portal();
                var member = TestData.Member(WithDomain(TestData.Project(), site.Url));
                var subject = TestData.Unique("planned ");
                var ideaId = Idea(member.ProjectId, "planned resource");
                // The action's trigger date is an hour in the past, so it is due when the task
                // runs.
                Action(member, ideaId, "idea", "digitalspecific", DateTime.Now.AddHours(-1), subject);
                Db.Execute("insert into IdeaAsgn (idea_id, pm_id, status, status_date) values (@ideaId, @PMemberId, 'C', now())", new { ideaId, member.PMemberId });
                // An evaluation attached to the resource the member is assigned to. The assert
                // below expects one evaluation mail row for that pair.
                var evaluationId = Db.Scalar<int>("insert into EvaluationInResource (evaluation_id, idea_id) values (0, @ideaId) returning id", new { ideaId });
                var portal = BusinessProject.GetAll().FirstOrDefault(x => x.Kind == ProjectKind.Portal);
                // The evaluation mail template is created on the portal only when it is missing,
                // so repeated runs reuse it.
                if (BusinessEmail.Get(portal.ProjectId, "MEMBER_EVALUATION_EMAIL", CfgVar.DEFAULT_CULTURE) == null)
                {
                    BusinessEmail.Create(portal.ProjectId, "evaluation", "Evaluation [%1]", "Evaluate [%2]", "MEMBER_EVALUATION_EMAIL", "");
                }
                // Turns on the EmailsEnabled switch for the portal's project.
                MailFolder(portal.ProjectId);
                // Removing the last-launch file keeps an earlier launch time from holding the
                // preparation back; the next test shows that effect.
                File.Delete(CfgVar.LastLaunchPlannification);

                using (new ServedPortals(site))
                {
                    AssertSucceeded(Run("Task5min", Task5min.Execute));
                }

                Assert.Contains("GET /dashboard", site.Requests);
                // The run writes today's date in "yyyy-MM-dd" form at the start of the file.
                Assert.StartsWith(DateTime.Now.ToString("yyyy-MM-dd"), File.ReadAllText(CfgVar.LastLaunchPlannification));
                Assert.Equal(1, Db.Scalar<int>("select count(*) from EMP_LogMail where subject like @s and send_date is not null", new { s = "%" + subject + "%" }));
                // MailFolder() is called here to get the pickup path, which also turns the switch
                // on for project id 0.
                Assert.Contains(Directory.GetFiles(MailFolder()), x => File.ReadAllText(x).Contains(subject));
                Assert.Equal(1, Db.Scalar<int>("select count(*) from EvaluationEmails where evaluation_in_resource_id = @evaluationId and project_member_id = @PMemberId", new { evaluationId, member.PMemberId }));
            }
        }

        [Fact]
        public void PreparePlannificationEmailQueuesAnimationPlanAndNewsletterMailsUnlessRunLessThanFifteenMinutesAgo()
        {
            var member = TestData.SignedIn();
            var planned = TestData.Unique("planned ");
            var tomorrow = TestData.Unique("tomorrow ");
            var newsletter = TestData.Unique("newsletter ");
            var ideaId = Idea(member.ProjectId, "planned resource");
            // The first action fell due an hour ago and the second falls due tomorrow. The third
            // is a newsletter action with an empty var_ref, tied to a NewsLetter row below.
            Action(member, ideaId, "idea", "digitalspecific", DateTime.Now.AddHours(-1), planned);
            Action(member, ideaId, "idea", "digitalspecific", DateTime.Now.AddDays(1), tomorrow);
            var newsletterAction = Action(member, 0, "newsletter", "", DateTime.Now, newsletter);
            Db.Execute("insert into NewsLetter (action_id, project_id, is_active) values (@newsletterAction, @ProjectId, true)", new { newsletterAction, member.ProjectId });

            // force is true unless the option is exactly /force:false. The second run passes no
            // option, so it forces.
            Func<List<string>, Func<BatchLog, BatchLog>> task = command => log => TaskPreparePlannificationEmail.Execute(log, Value(command, "force") != "false");
            // Comma-joined recipients of queued mails whose subject contains the text, or "" when
            // there are none.
            string Queued(string subject) => string.Join(",", Db.Query<string>("select usermail from EMP_LogMail where subject like @s", new { s = "%" + subject + "%" }));
            Directory.CreateDirectory(Path.GetDirectoryName(CfgVar.LastLaunchPlannification));
            // The last launch is set 10 minutes ago in "yyyy-MM-dd HH:mm" form, so the unforced
            // run below queues nothing.
            File.WriteAllText(CfgVar.LastLaunchPlannification, DateTime.Now.AddMinutes(-10).ToString("yyyy-MM-dd HH:mm"));

            AssertSucceeded(Run("TaskPreparePlannificationEmail", task, "/force:false"));

            Assert.Equal("", Queued(planned));
            // A one-second gap keeps the second run's log apart from the first by write time.
            System.Threading.Thread.Sleep(1000);

            AssertSucceeded(Run("TaskPreparePlannificationEmail", task));

            Assert.Equal(member.Email, Queued(planned));
            Assert.Equal(member.Email, Queued(newsletter));
            // The action due tomorrow isn't due yet, so it queues nothing.
            Assert.Equal("", Queued(tomorrow));
        }

        [Fact]
        public void DynamicalDestinationRegeneratesTheMembersOfDynamicalLists()
        {
            Portal();
            // A Share project with a domain that holds the dynamic list.
            var portal = WithDomain(TestData.Project(ProjectKind.Share));
            var member = TestData.Member(portal);
            var other = TestData.Member(portal);
            // is_dynamic = 1 marks the list as dynamic, and its sql_request returns the pm_ids
            // that the task writes into PMList.
            var listId = Db.Scalar<int>("insert into List (project_id, title, is_dynamic, sql_request) values (@ProjectId, 'everyone', 1, @sql) returning list_id",
                new { portal.ProjectId, sql = "select pm_id from ProjectMember where project_id = " + portal.ProjectId });

            AssertSucceeded(Run("TaskDynamicalDestination", TaskDynamicalDestination.Execute));
            Assert.Equal(new[] { member.PMemberId, other.PMemberId }, Db.Query<int>("select pm_id from PMList where list_id = @listId order by pm_id", new { listId }));

            // Once the query no longer matches a member, the next run removes it.
            Db.Execute("update List set sql_request = @sql where list_id = @listId", new { listId, sql = "select pm_id from ProjectMember where pm_id = " + other.PMemberId });
            // The query now matches only other, so member must be removed from the list.
            AssertSucceeded(Run("TaskDynamicalDestination", TaskDynamicalDestination.Execute));
            Assert.Equal(new[] { other.PMemberId }, Db.Query<int>("select pm_id from PMList where list_id = @listId", new { listId }));
        }

        [Fact]
        public void ImportOrganizationsCreatesTheTreeAndDisablesTheOthers()
        {
            var portal = Portal();
            var parent = TestData.Unique("ORG");
            var child = TestData.Unique("ORG");
            var grandchild = TestData.Unique("ORG");
            // An organisation whose ext id isn't in the file, so the import disables it.
            var stale = Db.Scalar<int>("insert into Organisation (project_id, label, ext_id) values (@ProjectId, 'stale', @ext) returning org_id", new { portal.ProjectId, ext = TestData.Unique("OLD") });
            // The grandchild comes before its parent in the file.
            var repository = Csv("Organizations.csv", "ExternalId;ParentExternalId;Culture;Label;Description;Address", grandchild + ";" + child + ";;Grandchild;;",
                parent + ";;;Parent;Parent unit;1 main street", child + ";" + parent + ";;Child;Child unit;", ";;;;;");

            // The file's last line has only empty fields, and the run still has to succeed.
            AssertSucceeded(Run("TaskImportOrganizations", command => log => TaskImportOrganizations.Execute(log, Value(command, "path")), "/path:" + repository));

            // Organisations are looked up by ext id, project and an empty culture.
            var parentOrg = BusinessOrganization.GetByExtId(parent, portal.ProjectId, "");
            var childOrg = BusinessOrganization.GetByExtId(child, portal.ProjectId, "");
            Assert.Equal("Parent", parentOrg.Label);
            Assert.Equal(parentOrg.OrganizationId, childOrg.ParentOrganisationId);
            Assert.Equal(childOrg.OrganizationId, BusinessOrganization.GetByExtId(grandchild, portal.ProjectId, "").ParentOrganisationId);
            Assert.Equal(1, Db.Scalar<int>("select disabled from Organisation where org_id = @stale", new { stale }));
            // The imported file is removed from the folder.
            Assert.False(File.Exists(repository + "/Organizations.csv"));
        }

        [Fact]
        public void ImportCollaboratorExtendedPropertiesStoresThemAndDisablesLeavers()
        {
            var portal = Portal();
            var stays = TestData.Member(portal);
            var leaves = TestData.Member(portal);
            string stayId = TestData.Unique("C"), leaveId = TestData.Unique("C"), key = TestData.Unique("SYS_COLLAB_Job");
            // The CSV names members by their external id for CfgVar.ConsumerId.
            ServicesConsumer.SetExtId(CfgVar.ConsumerId, stays.MemberId, stayId);
            ServicesConsumer.SetExtId(CfgVar.ConsumerId, leaves.MemberId, leaveId);
            var repository = Csv("CollaboratorExtendedProperties.csv", "CollaboratorExternalId;Key;Value",
                stayId + ";" + key + ";Engineer", leaveId + ";" + key + ";Pilot", leaveId + ";SYS_COLLAB_TerminationDate;2020-01-31");

            AssertSucceeded(Run("TaskImportCollaboratorExtendedProperties", command => log => TaskImportCollaboratorExtendedProperties.Execute(log, Value(command, "path")), "/path:" + repository));

            Assert.Equal("Engineer", BusinessProjectMember.GetExtProp(stays.PMemberId, key));
            Assert.Equal("Pilot", BusinessProjectMember.GetExtProp(leaves.PMemberId, key));
            Assert.Equal(0, Db.Scalar<int>("select disabled from ProjectMember where pm_id = @PMemberId", new { stays.PMemberId }));
            // The SYS_COLLAB_TerminationDate row for the leaver is what disables it, while the
            // member without one stays enabled.
            Assert.Equal(1, Db.Scalar<int>("select disabled from ProjectMember where pm_id = @PMemberId", new { leaves.PMemberId }));
            // A new key also gets an extended property definition on the portal.
            Assert.NotNull(BusinessExtPropDef.GetByExtId(portal.ProjectId, key));
            Assert.False(File.Exists(repository + "/CollaboratorExtendedProperties.csv"));
        }

        [Fact]
        public void ImportResourcesCreatesTheHubResourceAndSendsItToThePortalDestinations()
        {
            var hub = Portal(ProjectKind.Hub);
            var portal = Portal(ProjectKind.Portal);
            TestData.Member(hub);
            // Member 1 is added to the hub and the portal when it isn't in them yet.
            foreach (var project in new[] { hub, portal }.Where(x => BusinessProjectMember.Get(x.ProjectId, 1) == null))
            {
                ServicesProject.AddMember(1, project.ProjectId);
            }
            string ext = TestData.Unique("RES"), modality = TestData.Unique("MOD"), theme = TestData.Unique("THEME"), destination = TestData.Unique("DEST");
            // The modality tag is type 2 on the hub, and the theme tag is type 1 on both projects.
            // Both are matched by ext id.
            Db.Execute("insert into Tag (project_id, label, type, ext_id) values (@hubId, 'E-learning', 2, @modality), (@hubId, 'Safety', 1, @theme), (@portalId, 'Safety', 1, @theme)",
                new { hubId = hub.ProjectId, portalId = portal.ProjectId, modality, theme });
            // The destination list on the portal that the resource is expected to reach, matched
            // by ext id.
            var listId = Db.Scalar<int>("insert into List (project_id, title, ext_id) values (@ProjectId, 'Drivers', @destination) returning list_id", new { portal.ProjectId, destination });
            Directory.CreateDirectory(CfgVar.DOC_STORAGE_TEMPDIR);
            using (var site = new WebSiteStandIn())
            {
                using (var image = new System.Drawing.Bitmap(4, 4))
                using (var png = new MemoryStream())
                {
                    image.Save(png, System.Drawing.Imaging.ImageFormat.Png);
                    // A 4x4 PNG served by the site, which the import is expected to download as
                    // the illustration.
                    site.Files["/images/road.png"] = png.ToArray();
                }
                var repository = Csv("Resources.csv",
                    "ExternalId;ModalityExternalId;Culture;Label;Description;ShortDescription;IllustrationUrl;ThemesExternalIds;DestinationsExternalIds;Keywords;Duration;ExternalLink",
                    ext + ";" + modality + ";fr-FR;Road safety;Drive safely;Short;" + site.Url + "/images/road.png;" + theme + ";" + destination + ";;2;https://example.org/road",
                    ";" + modality + ";fr-FR;No id;;;;;;;;");

                // The file's second data line has no ExternalId, and the run still has to succeed.
                AssertSucceeded(Run("TaskImportResources", command => log => TaskImportResources<object>.Execute<TaskImportResources<object>.BatchResourceMapper>(log, Value(command, "path")), "/path:" + repository));

                Assert.Contains("GET /images/road.png", site.Requests);
            }

            // The resource is created on the hub under its ext id.
            var resource = BusinessResource.GetByExtId(hub.ProjectId, ext);
            Assert.Equal("Road safety", resource.Title);
            Assert.False(string.IsNullOrEmpty(Db.Scalar<string>("select illustration from Idea where idea_id = @IdeaId", new { resource.IdeaId })));
            // The Duration column is stored as the SYS_Duration property.
            Assert.Equal("2", Db.Scalar<string>("select ep_value from IdeaExtProp where idea_id = @IdeaId and ep_key = 'SYS_Duration'", new { resource.IdeaId }));
            // The portal holds a resource with that title in the destination list, as the join on
            // the portal's project id shows.
            Assert.Equal("Road safety", Db.Scalar<string>("select i.title from IdeaList l join Idea i on i.idea_id = l.idea_id where l.list_id = @listId and i.project_id = @ProjectId", new { listId, portal.ProjectId }));
        }

        /// <summary>
        /// Names, login and mail are derived from the id, so each user is unique. The contract
        /// start date is a year back.
        /// </summary>
        static LuccaStandIn.User LuccaUser(int id, int? departmentId = null, int? managerId = null) => new LuccaStandIn.User
        {
            Id = id, FirstName = "First" + id, LastName = "Last" + id, Login = "lucca" + id, Mail = "lucca" + id + "@example.org",
            DtContractStart = DateTime.Now.AddYears(-1), DepartmentId = departmentId, ManagerId = managerId
        };

        /// <summary>
        /// The member whose SYS_LuccaUser_Id property is the id, or 0 when there is none.
        /// </summary>
        static int LuccaPm(EntityProject portal, int id) => BusinessProjectMember.GetProjectMemberIdByExtProp(portal.ProjectId, "SYS_LuccaUser_Id", id.ToString()).FirstOrDefault();

        [Fact]
        public void LuccaOrganizationBuildsTheDepartmentTree()
        {
            var portal = Portal();
            // Random ids keep this run's ext ids apart from earlier runs in the shared database.
            var id = new Random().Next(1000000, 9000000);
            // LuccaStandIn listens at CfgVar.LuccaUrl, the address the Lucca tasks call.
            using (var lucca = new LuccaStandIn(CfgVar.LuccaUrl))
            {
                // Sales is added before its parent, and both use the bare id as the hierarchy.
                lucca.Departments.Add(new LuccaStandIn.Department { Id = id + 1, Name = "Sales", Hierarchy = (id + 1).ToString(), ParentId = id, Level = 2 });
                lucca.Departments.Add(new LuccaStandIn.Department { Id = id, Name = "Head office", Hierarchy = id.ToString(), Level = 1 });
                // Lucca's hierarchy is the path of ids from the top department.
                lucca.Departments.Add(new LuccaStandIn.Department { Id = id + 2, Name = "Support", Hierarchy = "/" + id + "/" + (id + 2) + "/", ParentId = id, Level = 2 });
                // Desk sits under Support, two levels below the head office.
                lucca.Departments.Add(new LuccaStandIn.Department { Id = id + 3, Name = "Desk", Hierarchy = "/" + id + "/" + (id + 2) + "/" + (id + 3) + "/", ParentId = id + 2, Level = 3 });

                AssertSucceeded(Run("TaskLuccaOrganization", TaskLuccaOrganization.Execute));
            }

            // Organisations are keyed by "LUCCA_" + department id.
            var head = BusinessOrganization.GetByExtId("LUCCA_" + id, portal.ProjectId, "");
            var sales = BusinessOrganization.GetByExtId("LUCCA_" + (id + 1), portal.ProjectId, "");
            Assert.Equal("Head office", head.Label);
            Assert.Equal(head.OrganizationId, sales.ParentOrganisationId);
            var support = BusinessOrganization.GetByExtId("LUCCA_" + (id + 2), portal.ProjectId, "");
            Assert.Equal(support.OrganizationId, BusinessOrganization.GetByExtId("LUCCA_" + (id + 3), portal.ProjectId, "").ParentOrganisationId);
            // The hierarchy value is kept as an organisation property, here the head office's bare
            // id.
            Assert.Equal(id.ToString(), BusinessOrganization.GetExtProp("SYS_LuccaOrganization_Hierarchy", head.OrganizationId));
        }

        [Fact]
        public void LuccaUsersCreatesMembersInTheirDepartmentUnderTheirManager()
        {
            var portal = Portal();
            var id = new Random().Next(1000000, 9000000);
            // The department's organisation exists before the run, so the user is expected to be
            // placed in it.
            var orgId = Db.Scalar<int>("insert into Organisation (project_id, label, ext_id) values (@ProjectId, 'Sales', @ext) returning org_id", new { portal.ProjectId, ext = "LUCCA_" + id });
            using (var lucca = new LuccaStandIn(CfgVar.LuccaUrl))
            {
                lucca.Departments.Add(new LuccaStandIn.Department { Id = id, Name = "Sales", Hierarchy = id.ToString(), Level = 1 });
                // User id + 1 is in department id and is managed by user id + 2.
                lucca.Users.Add(LuccaUser(id + 1, id, id + 2));
                lucca.Users.Add(LuccaUser(id + 2));
                var leaver = LuccaUser(id + 3);
                // The contract ended yesterday, so this user's member is disabled.
                leaver.DtContractEnd = DateTime.Now.AddDays(-1);
                lucca.Users.Add(leaver);

                AssertSucceeded(Run("TaskLuccaUsers", TaskLuccaUsers.Execute));
            }

            var employee = BusinessProjectMember.Get(LuccaPm(portal, id + 1));
            var manager = LuccaPm(portal, id + 2);
            // The member's email is built from the login, not taken from the Mail field.
            Assert.Equal("lucca" + (id + 1) + "@nomail.com", employee.Email);
            Assert.Equal(1, Db.Scalar<int>("select count(*) from PMemberOrganisation where pm_id = @PMemberId and org_id = @orgId", new { employee.PMemberId, orgId }));
            // The manager link points at user id + 2's project member.
            Assert.Contains(BusinessProjectMember.GetManagers(employee.PMemberId), x => x.ProjectManagerId == manager);
            Assert.Equal(1, Db.Scalar<int>("select disabled from ProjectMember where pm_id = @pmId", new { pmId = LuccaPm(portal, id + 3) }));
        }

        [Fact]
        public void LuccaManagerMakesTheManagersProjectAdmins()
        {
            var portal = Portal();
            var id = new Random().Next(1000000, 9000000);
            using (var lucca = new LuccaStandIn(CfgVar.LuccaUrl))
            {
                // Only users holding this role are made project admins.
                lucca.Roles.Add(id, "Manager");
                var manager = LuccaUser(id + 1);
                manager.RoleId = id;
                lucca.Users.Add(manager);
                lucca.Users.Add(LuccaUser(id + 2));

                AssertSucceeded(Run("TaskLuccaManager", TaskLuccaManager.Execute));
            }

            Assert.True(BusinessProjectMember.GetRoles(LuccaPm(portal, id + 1)).HasFlag(ProjectMemberRole.ProjectAdmin));
            // A user without the role gets no member in the portal, so LuccaPm gives 0.
            Assert.Equal(0, LuccaPm(portal, id + 2));
        }

        [Fact]
        public void InitRunsOnlyTheTaskOfTheFirstIValueAndLogsWhatItThrows()
        {
            var ran = new List<string>();
            Func<BatchLog, BatchLog> Task(string name) => log => { ran.Add(name); return log; };
            // Two tasks, numbered 1 and 2, each of which records its name when it runs.
            var tasks = new List<object> { BatchRunner.AddTask("First", Task("First"), 1), BatchRunner.AddTask("Second", Task("Second"), 2) };
            var output = new StringWriter();
            var console = Console.Out;
            // Console output is captured to check Init's messages, and the original writer is
            // restored in finally.
            Console.SetOut(output);
            try
            {
                // The first /i: value decides which task runs, so "/i:2" runs Second and "/i:1" is
                // ignored.
                BatchRunner.Init<object>("Batch", new List<string> { "/help", "/i:2", "/i:1" }, tasks);
                // No task is numbered 3, so Init reports it and runs nothing.
                BatchRunner.Init<object>("Batch", new List<string> { "/i:3" }, tasks);
                // "x" isn't a number, and Init reports it as task 0.
                BatchRunner.Init<object>("Batch", new List<string> { "/i:x" }, tasks);
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.Equal(new[] { "Second" }, ran);
            Assert.Contains("task 2 named Second /i:2", output.ToString());
            Assert.Contains("cannot find this task 3", output.ToString());
            Assert.Contains("cannot find this task 0", output.ToString());
            // A task that throws ends the run with a "_False" log holding the exception's message.
            var failed = Run("Failing", (Func<BatchLog, BatchLog>)(log => throw new InvalidOperationException("task failed")));
            Assert.EndsWith("_False.txt", failed);
            Assert.Contains("BATCH NOT COMPLETED", File.ReadAllText(failed));
            Assert.Contains("task failed", File.ReadAllText(failed));
            Assert.Equal("/tmp/in", BatchRunner.GetCommandValue(new List<string> { "/I:1", "/PATH:/tmp/in:x" }, "path"));
            Assert.Equal("", BatchRunner.GetCommandValue(new List<string> { "/i:1" }, "path"));
        }

        [Fact]
        public void LuccaUpdateProjectMemberRefreshesTheSignedInMemberFromTheDirectory()
        {
            var portal = Portal();
            var id = new Random().Next(1000000, 9000000);
            using (var lucca = new LuccaStandIn(CfgVar.LuccaUrl))
            {
                var user = LuccaUser(id);
                lucca.Users.Add(user);
                // The first import creates the user's member in the portal.
                AssertSucceeded(Run("TaskLuccaUsers", TaskLuccaUsers.Execute));
                // A member without a SYS_LuccaUser_Id property, who must get through the refresh
                // without failing.
                var unknown = TestData.Member(portal);
                user.LastName = "Renamed";
                // After the import, the directory changes the last name and ends the contract
                // yesterday.
                user.DtContractEnd = DateTime.Now.AddDays(-1);

                // As the sign-in does it, for the member who has just opened his session.
                foreach (var member in new[] { BusinessProjectMember.Get(LuccaPm(portal, id)), unknown })
                {
                    RequestContext.Open();
                    // Each member's session is opened in a fresh RequestContext, and the call must
                    // answer "true".
                    Assert.Equal("true", BusinessProject.InitializeSessions(member));
                    // Refreshes the session's current member against the directory.
                    BusinessLucca.UpdateProjectMember(BusinessCommon.CurrentPMember.PMemberId, BusinessCommon.CurrentProject);
                }
            }

            var refreshed = BusinessProjectMember.Get(LuccaPm(portal, id));
            // The new last name is stored upper-cased.
            Assert.Equal("RENAMED", refreshed.Member.LastName);
            Assert.Equal(1, Db.Scalar<int>("select disabled from ProjectMember where pm_id = @PMemberId", new { refreshed.PMemberId }));
            // The refresh updates the existing member instead of adding a second one with the same
            // id.
            Assert.Single(BusinessProjectMember.GetProjectMemberIdByExtProp(portal.ProjectId, "SYS_LuccaUser_Id", id.ToString()));
        }
    }
}
