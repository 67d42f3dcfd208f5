/*
 * Runs the authentication maintenance treatment for each portal, logging the elapsed time per
 * portal. An empty portal list is logged as critical and ends the step. A failure on one portal is
 * logged and the loop moves on to the next.
 */
using System;
using System.Data;
using System.Linq;
using kernel.Enums;
using Services;

namespace Business.Batch.Tasks
{
    public static class TaskMaintenanceTreatment
    {

        public static BatchLog Execute(BatchLog log)
        {
            // Portals are projects whose Domain is not null. The query sits outside any try, so a
            // database error propagates out of Execute.
            var portalIds = Common.ExecuteDataSet("select project_id from Project where Domain is not null").Tables[0].AsEnumerable().Select(x => x.Field<int>("project_id"));

            if (!portalIds.Any()) {
                log.Append("no projects found for maintenance treatment", LogLevel.Critical);

                return log;
            }

            foreach (var portalId in portalIds)
            {
                try
                {
                    var stopWatch = new System.Diagnostics.Stopwatch();
                    stopWatch.Start();

                    BusinessAuthentication.MaintenanceTreatment(portalId, "");

                    stopWatch.Stop();

                    log.Append("Maintenance treatment for project id : " + portalId + " " + stopWatch.Elapsed, LogLevel.Information);
                }
                catch (Exception e)
                {
                    log.Catch(e);
                }
            }
            
            return log;
        }


    }
}
