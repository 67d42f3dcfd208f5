using System;
using mltctrl;
using kernel;
using Business;
using Entities;
using Socle;
using System.Security.Cryptography;
using kernel.Enums;
using System.Data.SqlClient;

namespace Business.Batch.Tasks
{
    public static class TaskSiteMapGenerate
    {
        /// <summary>
        /// Execution de la tache de génération du plan du site
        /// </summary>
        /// <param name="log"></param>
        /// <param name="domainName"></param>
        /// <returns></returns>
        public static BatchLog Execute(BatchLog log, string domainName)
        {
            log.AddSubRepositoryLog("TaskSiteMapGenerate");
            try
            {
                SiteMapGenerator sitemap = new SiteMapGenerator(domainName);

                sitemap.GenerateSiteMap();
            }
            catch (Exception ex)
            {
                // The exception is logged with an empty context message.
                log.Catch(ex, "");
            }
            return log;
        }
    }
}
