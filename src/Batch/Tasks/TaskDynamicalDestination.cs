/*
 * Regenerates the members of each non-system dynamical list in every portal project, plus the hub
 * project. A failure on one list is caught and logged, so the remaining lists still run. A failure
 * while loading projects or lists ends the step, but it is still logged. A count per project is
 * logged only when the project has at least one such list.
 */
using System;
using System.Linq;
using Entities;
using Models;
using kernel;
using kernel.Enums;
using Business;

namespace Business.Batch.Tasks
{
    public static class TaskDynamicalDestination
    {
        public static BatchLog Execute(BatchLog log)
        {
            log.AddSubRepositoryLog("dynamical destination");
            try
            {
                var projects = BusinessProject.GetPortals().ToList();
                projects.Add(BusinessProject.GetHub());

                foreach (var project in projects)
                {
                    // Where is deferred, so this filter is evaluated again by Any, by the foreach
                    // and by Count.
                    var dynamicalDestinations = BusinessList.GetAllDynamical(project.ProjectId).Where(x => !x.IsSystem);

                    if (dynamicalDestinations.Any())
                    {
                        foreach (var dynamicalDestination in dynamicalDestinations) {
                            try
                            {
                                if (BusinessList.GenerateDynamicalProjectMembers(dynamicalDestination.ListId))
                                {
                                    log.Append("destination regenerated : " + dynamicalDestination.Title, LogLevel.Debug);
                                }
                            }
                            catch (Exception e)
                            {
                                log.Catch(e);
                            }
                        }
                        // The count covers every non-system list in the project. That includes
                        // lists whose regeneration returned false or threw.
                        log.Append(string.Format("{0} destination regenerated for project id {1}: ", dynamicalDestinations.Count(), project.ProjectId ), LogLevel.Information);
                    }

                }
            }
            catch (Exception e)
            {
                log.Catch(e);
            }
           
            return log;
        }

    }

}
