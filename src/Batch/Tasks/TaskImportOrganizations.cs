/*
 * Imports organization rows from each "Organizations.csv" file in the repository into the portal
 * project, then disables the portal organizations that the file no longer lists. Execute reads a
 * file's rows into a pending list and hands it to ProcessResults several times. Each pass saves
 * every pending row through SaveOrganization and removes a row once its parent is resolved or it
 * has none. A child listed before its parent is therefore saved again on a later pass, this time
 * linked to the parent. Rows that are invalid or fail to save are dropped and logged.
 */
using Entities;
using kernel.Enums;
using Models.Areas.BackOffice.EditorFor;
using Models.Areas.Shared;
using mltctrl;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Security;

namespace Business.Batch.Tasks
{
    public static class TaskImportOrganizations
    {
        /// <summary>
        /// One CSV row as strings; ParentExternalId points at another row's ExternalId, and a
        /// non-blank Culture changes how Label and Description are stored (see SaveOrganization).
        /// </summary>
        public class BatchOrganizationMapper
        {
            #region Attributs
            public string ExternalId { get; set; }
            public string ParentExternalId { get; set; }
            public string Culture { get; set; }
            public string Label { get; set; }
            public string Description { get; set; }

            public string Address { get; set; }

            #endregion
        }
        /// <summary>
        /// Returns the same log it was given, filled with one entry per row plus a summary for each
        /// file.
        /// </summary>
        public static BatchLog Execute(BatchLog log, string repository)
        {
            log.AddSubRepositoryLog("organizations");

            // Takes the first project with a non-blank domain and PORTAL kind; without one nothing
            // is imported.
            var portalProject = Services.ServicesProject.GetAll().Where(x => !string.IsNullOrWhiteSpace(x.Domain) && x.Kind == ProjectKind.PORTAL).FirstOrDefault();
            if (portalProject == null)
            {
                log.Append("portal project not found", LogLevel.ERROR);
                return log;
            }

            var files = Batch.GetDirectoryFiles(repository, "Organizations.csv");

            foreach (var f in files)
            {
                try
                {
                    // results stays complete for the disable query below, while temp is the
                    // pending list that ProcessResults shrinks.
                    var results = BusinessFiles.ReadCsv<BatchOrganizationMapper>(f, false, ";", true, null);
                    List<BatchOrganizationMapper> temp = results.ToList();
                    var retry = true;
                    int counter = 1;
                    // At most nine passes: counter goes 1→2 before the first pass and 9→10 before
                    // the ninth, and then 10 < 10 fails; the loop also stops early when a pass
                    // resolves no row.
                    while (temp.Any() && retry && counter< 10)
                    {
                        retry = false;
                        counter++;
                        retry = ProcessResults(results, portalProject.ProjectId, temp, log);
                    }
                    // Rows still pending here are ones whose parent was never found, or that threw
                    // on every pass.
                    if (temp.Any())
                    {
                        log.Append("many organization has not been treated " + string.Join(", ", temp.Select(x => x.ExternalId)), LogLevel.WARNING);
                    }
                    else
                    {
                        log.Append("all organizations treated with success", LogLevel.SUCCESS);
                    }
                    // Disables every project organization whose ext_id is not among the file's
                    // non-empty external ids and does not start with the excluded prefix; each id
                    // is passed through txt2sql before being joined into the IN list.
                    Services.Common.ExecuteScalar(String.Format("update Organisation set disabled = 1 where ext_id not like 'JALTAREL_%' and ext_id not in({0}) and project_id = {1}",
                        String.Join(",", results.Where(x=>!String.IsNullOrEmpty(x.ExternalId)).Select(x => mltctrl.Utils.txt2sql(x.ExternalId))), portalProject.ProjectId));
                    // The file is deleted only after the import and the update succeed; an
                    // exception jumps to the catch and leaves the file in place.
                    File.Delete(f);
                }
                catch (Exception e)
                {
                    log.Catch(e, "On reading file(s)");
                }
            };
            return log;
        }

        /// <summary>
        /// Iterates a copy of temp, so removing items from temp inside the loop is allowed. Returns
        /// true only if at least one row was saved with its parent resolved, which is what keeps
        /// Execute retrying.
        /// </summary>
        private static bool ProcessResults(IEnumerable<BatchOrganizationMapper> results, int projectId, List<BatchOrganizationMapper> temp, BatchLog log)
        {
            var hasChanged = false;
            results = temp.ToList();
            foreach (var result in results)
            {
                try
                {
                    if (!string.IsNullOrWhiteSpace(result.Label))
                    {
                        var entity = SaveOrganization(result, projectId, log);
                        if (entity != null)
                        {
                            log.Append("Organization " + result.ExternalId + " saved", LogLevel.SUCCESS);
                            // Example: child C precedes parent P. On pass 1, C is saved with
                            // parent "0" and stays pending, and then P is saved. On pass 2, P is
                            // found, C is re-saved linked to P and removed.
                            if (string.IsNullOrWhiteSpace(result.ParentExternalId?.Trim()) || BusinessOrganization.GetByExtId(result.ParentExternalId.Trim(), projectId, "") != null)
                            {
                                temp.Remove(result);
                                hasChanged = true;
                            }
                        }
                        else
                        {
                            // A failed save is dropped and not retried, and it does not count as
                            // progress.
                            log.Append("Data consistency " + result.ExternalId, LogLevel.WARNING);
                            temp.Remove(result);
                        }
                    }
                    else
                    {
                        log.Append("Data consistency " + result.ExternalId, LogLevel.WARNING);
                        temp.Remove(result);
                    }
                }
                catch (Exception e)
                {
                    // A row that throws stays in temp, so the next pass tries it again.
                    log.Catch(e, "While creating organization " + result?.ExternalId);
                }
            }
            return hasChanged;
        }

        /// <summary>
        /// A parent is looked up only for a new organization or one whose ParentOrganisationId is
        /// 0. An existing parent link is kept even if the CSV names a different parent.
        /// </summary>
        private static EntityOrganization SaveOrganization(BatchOrganizationMapper mapper, int projectId, BatchLog log)
        {

            EntityOrganization parent = null;
            var entity = BusinessOrganization.GetByExtId(mapper.ExternalId?.Trim(), projectId, "");
            if (entity == null || entity.ParentOrganisationId == 0)
            {
                if (!string.IsNullOrWhiteSpace(mapper.ParentExternalId?.Trim()))
                {
                    parent = BusinessOrganization.GetByExtId(mapper.ParentExternalId?.Trim(), projectId, "");
                    if (parent == null)
                    {
                        log.Append("Parent not found " + mapper.ParentExternalId, LogLevel.WARNING);
                    }
                }
            }

            var e = new EditorForOrganization()
            {
                Organization = BusinessOrganization.GetByExtId(mapper.ExternalId?.Trim(), projectId, ""),
                Address = new VMTextBox(mapper.Address?.Trim()),
                Title = new VMTextBox(string.IsNullOrWhiteSpace(mapper.Culture) ? mapper.Label?.Trim() : mapper.ExternalId?.Trim()),
                Description = string.IsNullOrWhiteSpace(mapper.Culture) ? mapper.Description?.Trim():null,
                ExternalId = new VMTextBox(mapper.ExternalId?.Trim()),
                Parents = new VMDropDownList(parent != null ? parent.OrganizationId.ToString() : (entity!=null ? entity.ParentOrganisationId.ToString():"0"))
            };
            entity = BusinessOrganization.Save(e, null, projectId, 1);
            if (entity != null && !string.IsNullOrWhiteSpace(mapper.Culture))
            {
                // Label is non-blank here because ProcessResults saves only rows with a label.
                BusinessOrganization.AddTranslation(mapper.Culture?.Trim(), mapper.Label.Trim(), entity.OrganizationId);
                BusinessOrganization.AddDescriptionTranslation(mapper.Culture?.Trim(), mapper.Description.Trim(), entity.OrganizationId);
            }
            return entity;
        }
    }
}
