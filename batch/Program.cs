using System;
using System.Collections.Generic;
using System.Linq;
using Business.Batch;
using Business.Batch.Tasks;
using Business.Batch.Tasks.ThirdParty.Lucca;

namespace BatchProgram
{
    /// <summary>
    /// The batch console program: "/help" lists the tasks, "/i:N" runs task N; tasks that take more than the log
    /// read their values from the command line ("/path:", "/pattern:", "/org:", "/domain:", "/force:").
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            List<string> command = args.ToList();
            // The batch runs outside any web request (HttpContext.Current stays null), as the business layer expects of it:
            // no signed-in member, mails sent at once, settings read from Batch.exe.config through ConfigurationManager
            // (Mono switches ConfigurationManager to the web configuration once an ASP.NET host path is set).

            string Value(string name) => Batch.GetCommandValue(command, name);
            var tasks = new List<object>
            {
                Batch.AddTask("Task5min", Task5min.Execute, 1),
                Batch.AddTask("TaskDisableAccountCreatedFromSSO", TaskDisableAccountCreatedFromSSO.Execute, 2),
                Batch.AddTask("TaskDisableInactifAccount", log => TaskDisableInactifAccount.Execute(log, int.TryParse(Value("org"), out int org) ? org : 0), 3),
                Batch.AddTask("TaskDynamicalDestination", TaskDynamicalDestination.Execute, 4),
                Batch.AddTask("TaskElmahCleaner", TaskElmahCleaner.Execute, 5),
                Batch.AddTask("TaskExecuteSqlFolder", TaskExecuteSqlFolder.Execute, 6),
                Batch.AddTask("TaskFilerCleaner", TaskFilerCleaner.Execute, 7),
                Batch.AddTask("TaskFilesMoveAndExtract", log => TaskFiles.MoveAndExtract(log, Value("path"), Value("pattern")), 8),
                Batch.AddTask("TaskImageCleaner", TaskImageCleaner.Execute, 9),
                Batch.AddTask("TaskImportCollaboratorExtendedProperties", log => TaskImportCollaboratorExtendedProperties.Execute(log, Value("path")), 10),
                Batch.AddTask("TaskImportOrganizations", log => TaskImportOrganizations.Execute(log, Value("path")), 11),
                Batch.AddTask("TaskImportResources", log => TaskImportResources<object>.Execute<TaskImportResources<object>.BatchResourceMapper>(log, Value("path")), 12),
                Batch.AddTask("TaskLuceneIndexs", TaskLuceneIndexs.Execute, 13),
                Batch.AddTask("TaskMaintenanceTreatment", TaskMaintenanceTreatment.Execute, 14),
                Batch.AddTask("TaskPreparePlannificationEmail", log => TaskPreparePlannificationEmail.Execute(log, Value("force") != "false"), 15),
                Batch.AddTask("TaskSiteMapGenerate", log => TaskSiteMapGenerate.Execute(log, Value("domain")), 16),
                Batch.AddTask("TaskWarmUp", TaskWarmUp.Execute, 17),
                Batch.AddTask("TaskLuccaManager", TaskLuccaManager.Execute, 18),
                Batch.AddTask("TaskLuccaOrganization", TaskLuccaOrganization.Execute, 19),
                Batch.AddTask("TaskLuccaUsers", TaskLuccaUsers.Execute, 20),
            };
            Batch.Init<object>("Batch", command, tasks);
            return 0;
        }
    }
}
