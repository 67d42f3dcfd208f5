/*
 * Imports collaborator extended property values into the first portal project that has a domain.
 * The values come from each CollaboratorExtendedProperties.csv in the repository. Rows with a key
 * are grouped by collaborator external id, and each group runs on its own task; the file is
 * deleted after all tasks finish. For each row, the value is saved on the member, and a past
 * termination date disables the member. A property definition is created when a key is first seen
 * and the project lacks one. The shared key bag and its lock limit definition creation to one per
 * key per file.
 */
using Entities;
using kernel.Enums;
using Models.Areas.BackOffice.EditorFor;
using Models.Areas.Shared;
using mltctrl;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;

namespace Business.Batch.Tasks
{
    public static class TaskImportCollaboratorExtendedProperties
    {

        /// <summary>
        /// One CSV row, read through BusinessFiles.ReadCsv.
        /// </summary>
        public class BatchCollaboratorExtendedPropertiyMapper
        {
            public string CollaboratorExternalId { get; set; }
            public string Key { get; set; }
            public string Value { get; set; }
        }

        /// <summary>
        /// Keys whose definition has already been checked or created for the current file. It is
        /// replaced for each file and shared by all of that file's tasks.
        /// </summary>
        private static ConcurrentBag<string> dynamicalExtendedPropertiesGenrated { get; set; }

        /// <summary>
        /// Guards the check, the definition lookup and the save, so that concurrent tasks cannot
        /// create the same definition twice.
        /// </summary>
        private static readonly object dynamicalExtendedPropertiesLock = new object();

        public static BatchLog Execute(BatchLog log, string repository)
        {

            log.AddSubRepositoryLog("collaboratorExtendedProperties");

            // Only the first matching portal is used. Other portals receive nothing from this
            // import.
            var project = Services.ServicesProject.GetAll().Where(x => !string.IsNullOrWhiteSpace(x.Domain) && x.Kind == ProjectKind.Portal).FirstOrDefault();
            if (project == null) {
                log.Append("portal project not found", LogLevel.Error);
                return log;
            }

            foreach (var filepath in Batch.GetDirectoryFiles( repository, "CollaboratorExtendedProperties.csv"))
            {
                // Must be reset before the file's tasks start, because every task reads and adds
                // to it.
                dynamicalExtendedPropertiesGenrated = new ConcurrentBag<string>();

                var results = BusinessFiles.ReadCsv<BatchCollaboratorExtendedPropertiyMapper>(filepath);

                var tasks = new List<Task>();

                // line is incremented per group, so it numbers groups starting at 2, not CSV rows.
                // _line captures a separate copy for each task's closure.
                int line = 1;

                foreach (var result in results.Where(x => !string.IsNullOrWhiteSpace(x.Key)).GroupBy(x => x.CollaboratorExternalId))
                {
                    line++;
                    int _line = line;
                    tasks.Add(Task.Run(() => ProcessResults(result, project, log, _line)));
                }

                // ProcessResults catches its own exceptions, so WaitAll normally returns. If a
                // task still throws, WaitAll raises an AggregateException, the file is kept and
                // Execute exits.
                Task.WaitAll(tasks.ToArray());

                File.Delete(filepath);
            }
            

            return log;
        }

        private static void ProcessResults(IGrouping<string, BatchCollaboratorExtendedPropertiyMapper> result, EntityProject project, BatchLog log, int line)
        {
            try
            {

                // The member is looked up by external id within the chosen project. If none is
                // found, the whole group is logged and skipped.
                var member = BusinessProjectMember.GetByExtId(result.Key, project.ProjectId);
                if (member == null)
                {
                    log.Append("collaborator not found " + result.Key, line, LogLevel.Critical, false);
                    return;
                }

                foreach (var r in result)
                {
                    BusinessExtPropDef.SetExtProp(ExtPropDefKind.CollaboratorProperty, r.Key, r.Value, member.PMemberId);

                    log.Append("extended property saved " + r.Key + " for collaborator " + result.Key, line, LogLevel.Debug, false);

                    if (r.Key == "SYS_COLLAB_TerminationDate" && !string.IsNullOrWhiteSpace(r.Value))
                    {
                        DateTime tempdate;
                        // If parsing fails, tempdate keeps DateTime.MinValue, which is earlier
                        // than now. So an unparseable date also leads to the DisableOrEnable call.
                        DateTime.TryParse(r.Value, out tempdate);
                        if (tempdate < DateTime.Now)
                        {
                            BusinessProjectMember.DisableOrEnable(true, member.PMemberId);
                        }
                    }

                    // The check, lookup and save run under a lock so only one task creates
                    // each definition.
                    lock (dynamicalExtendedPropertiesLock)
                    if (!dynamicalExtendedPropertiesGenrated.Contains(r.Key) )
                    {
                        
                        // A definition is saved only when the project has none with this key as
                        // external id.
                        if (BusinessExtPropDef.GetByExtId(project.ProjectId, r.Key) == null)
                        {
                            BusinessExtPropDef.Save(new EditorForDynamicalExternalProperty()
                            {
                                Key = new VMTextBox(r.Key),
                                Destination = new VMListBox(new List<string>() { ((int)ExtPropDefKind.CollaboratorProperty).ToString() }),
                                Title = new VMTextBox(r.Key),
                                Type = new VMDropDownList("string"),
                                Editable = new VMCheckbox(false),
                                DisplayOutsideForm = new VMCheckbox(false),
                                ExternalId = new VMTextBox(r.Key)
                            }, (System.Web.HttpRequestBase)null, project.ProjectId);

                            log.Append("dynamical extended property saved " + r.Key, line, LogLevel.Debug, false);
                        }


                        // The key is recorded even when a definition already existed, so later
                        // rows skip the lookup.
                        dynamicalExtendedPropertiesGenrated.Add(r.Key);
                    }


                }
            }
            catch (Exception e)
            {
                // An error ends the rest of this collaborator's rows; other groups continue on
                // their own tasks.
                log.Catch(e, "Error for collaborator extended properties " + result.Key);
            }
        }


    }

}
