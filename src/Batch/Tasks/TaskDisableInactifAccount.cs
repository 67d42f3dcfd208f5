/*
 * Disables project members of the portal project who have been inactive longer than a configured
 * number of days, optionally only within the child organisations of a given organisation. Execute
 * resolves the project and the day count, then DisableAccounts selects the matching member ids
 * with one SQL query. For each id it stamps the current time as an extended property before
 * disabling the member.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Configuration;
using Entities;
using kernel;
using kernel.Enums;

namespace Business.Batch.Tasks
{
    public class TaskDisableInactifAccount
    {
        /// <summary>
        /// Désactivation de compte inactif X Jours
        /// </summary>
        /// <param name="log"></param>
        /// <returns></returns>
        public static BatchLog Execute(BatchLog log, int OrgnisationId = 0)
        {
            log.AddSubRepositoryLog("TaskDisableInactifAccount");

            int ProjectId;
            // A missing or non-numeric PortalProjectId setting parses to 0, which the next check
            // replaces with project 1.
            int.TryParse(ConfigurationManager.AppSettings["PortalProjectId"]?.ToString(), out ProjectId);
            // le nombre de jours à considérer comme inactivité ex: depuis plus de 90 jours
            int countVar = CfgVar.COUNT_INACTIF_DAYS_TODISABLE_ACCOUNT;
            if (ProjectId == 0)
            {
                ProjectId = 1;
            }
            EntityProject project = BusinessProject.Get(ProjectId);
            EntityConsumer consumer = BusinessConsumer.Get(1);

            DisableAccounts(project, consumer, countVar, OrgnisationId);

            return log;
        }

        /// <summary>
        /// A member qualifies when not disabled (null counts as 0), created before the cutoff, and
        /// either never connected or last connected before it; with 90 days the cutoff is 90 days
        /// before now, passed through dbo.DatetimeToDate with 'd'.
        /// </summary>
        private static void DisableAccounts(EntityProject project, EntityConsumer consumer, int countDaysToDisable,int OrganisationId = 0)
        {
            StringBuilder sqlPmid = new StringBuilder("SELECT pm.pm_id");
            sqlPmid.Append(" from ProjectMember pm inner join Member m on pm.member_id=m.member_id");
            sqlPmid.Append(" left join PMemberOrganisation pmo on pm.pm_id = pmo.pm_id");
            // disabled à 0
            sqlPmid.Append($" WHERE ISNULL(pm.disabled,0)=0 and pm.project_id={project.ProjectId}");
            sqlPmid.Append($" AND pm.cdate <dbo.DatetimeToDate(DATEADD(DAY,-{countDaysToDisable},GETDATE()),'d')");
            sqlPmid.Append($" AND (lastconn is null OR m.lastconn < dbo.DatetimeToDate(DATEADD(DAY,-{countDaysToDisable},GETDATE()),'d'))");
            // With an OrganisationId above 0, only members linked through PMemberOrganisation to a
            // direct child of that organisation are kept; 0 skips this filter.
            if (OrganisationId > 0)
            {
                sqlPmid.Append($"AND pmo.org_id in ( SELECT  org_id FROM Organisation where parent_org ={OrganisationId}) ");
            }
            var pmidInactif = BusinessCommon.ExecuteDataSet(sqlPmid.ToString())?.Tables[0]
                                                .AsEnumerable().Select(x => x.Field<int>("pm_id"));
            Console.WriteLine(sqlPmid);
            foreach (var pmid in pmidInactif)
            {
                Console.WriteLine(pmid);
                // The date property is set before disabling, so each member disabled here carries
                // the time of the inactivity run.
                BusinessProjectMember.SetExtProp("SYS_DisabledNotActiveDate", DateTime.Now.ToString(), pmid);
                BusinessProjectMember.DisableOrEnable(true, pmid, ProjectKind.Individual);

            }
        }
    }
}
