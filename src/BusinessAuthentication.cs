/*
 * Runs per-project maintenance on members and extended property definitions, and tracks failed
 * logins and server errors per client IP in the cache. MaintenanceTreatment hides two fixed
 * accounts, normalises first names, creates or removes system property definitions and ends by
 * running the dynamic view stored procedure. The connection methods share cache keys built from
 * the address GetIP returns. InitFailedConnexion records a failure, CheckFailedConnexion compares
 * the count and time with the configured thresholds, and ResetFailedConnexion clears both.
 * IncrementIpNumberError500 collects addresses per minute and sets a blacklist flag that
 * IsBlockedIp reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web;
using Entities;
using kernel;
using Models.Areas.Presentation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Services;
using Socle.Contract;
using Socle.Contract.ResourceTrainingBlock;
using Socle.DistributedService;
using mltctrl;
using kernel.Enums;

namespace Business
{
	public static class BusinessAuthentication
	{
        public static void MaintenanceTreatment(int projectId,string serverPath="")
        {
            EntityProject project = BusinessProject.Get(projectId);

            // The memberships of the two fixed accounts are hidden in every project, since these
            // statements do not filter on projectId.
            Services.Common.ExecuteNonQuery("update projectmember set isHidden = 1 where pm_id in (select pm_id from Member m inner join ProjectMember pm on m.member_id = pm.member_id where email = 'root@nomail.com')");
            Services.Common.ExecuteNonQuery("update projectmember set isHidden = 1 where pm_id in (select pm_id from Member m inner join ProjectMember pm on m.member_id = pm.member_id where email = 'warmup@nomail.com')");
            Services.Common.ExecuteNonQuery("UPDATE Member SET fname = dbo.CapFName(fname)");
            BusinessExtPropDef.Save(projectId, "SYS_Duration", "string", "Duration as hour (ex : 0.5 equals 30min)", false, kernel.Enums.ExtPropDefKind.Link);
            BuildSeoExtendedProperties(projectId);
            BusinessExtPropDef.Save(projectId, "SYS_Gender", "list", "Gender", false, kernel.Enums.ExtPropDefKind.Link);
            BusinessExtPropDef.Delete(projectId, "SYS_DisplayComHomePage");
            BusinessExtPropDef.Delete(projectId, "SYS_CERTIFICATE");
            BusinessExtPropDef.Delete(projectId, "SPOC_IndySections");
            BusinessExtPropDef.Delete(projectId, "SYS_Credit");
            BusinessList.AddAllListForSuperAdmin(projectId);
            // PMO projects also get an access-mode list with two values. The values are added only
            // when no definition with that key exists yet, so reruns do not duplicate them.
            if (project.Kind == ProjectKind.Pmo ) 
            {
                if (!ServicesExtPropDef.GetByKey("SYS_Resource_Access", project.ProjectId).Any())
                {
                    var entityResourceAccess = BusinessExtPropDef.Save(project.ProjectId, "SYS_Resource_Access", "list", "Access mode", false, kernel.Enums.ExtPropDefKind.Link);
                    ServicesExtPropDef.AddValue(entityResourceAccess.ExtPropDefId, "SYS_Resource_Enrolment");
                    ServicesExtPropDef.AddValue(entityResourceAccess.ExtPropDefId, "SYS_Resource_FreeAccess");
                }

                BusinessExtPropDef.Save(project.ProjectId, "SYS_JOB", "list", "Job", false, kernel.Enums.ExtPropDefKind.Qualification);
            }
            if (!string.IsNullOrWhiteSpace(serverPath))
            {
                if (System.IO.Directory.Exists(CfgVar.FILER_PATH))
                {
                    string destinationFilePath = (CfgVar.FILER_PATH + "\\SummaryHomeworkNotes.json");
                    string sourceFilePath = serverPath.Replace("Backoffice\\JALTARELTools","") + "\\wwwroot\\SummaryHomeworkNotes.json";
                    // An existing destination file is never overwritten. Nothing happens when the
                    // source file is missing or the filer folder does not exist.
                    if (!System.IO.File.Exists(destinationFilePath) && System.IO.File.Exists(sourceFilePath))
                    {
                        System.IO.File.Copy(sourceFilePath, destinationFilePath, false);
                    }
                }
            }
            // The stored procedure runs last, after all the definition saves and deletes above.
            BusinessCommon.ExecuteScalar("exec BuildAllViewDynamicExtPropDestinationKind");
        }

        /// <summary>
        /// Saves an SEO property family and seven string definitions, then links each definition to
        /// it. The family found by key is placed in the editor model passed to Save. FamilyId is
        /// set only after the definitions are saved, so each one is written again with Update.
        /// </summary>
        private static void BuildSeoExtendedProperties(int projectId)
        {
            var jaltarelSeo = "JALTAREL_SEO";
            var propertyFamilyBack = new Models.Areas.BackOffice.EditorFor.EditorForDynamicalExternalPropertyFamily 
            {
                Description = new Models.Areas.Shared.VMTextArea("SEO"),
                Title = new Models.Areas.Shared.VMTextBox("SEO"),
                ExtPropDefFamily = BusinessExtPropDefFamily.Get(jaltarelSeo, projectId),
                ExternalId = new Models.Areas.Shared.VMTextBox(jaltarelSeo)
            };
            var family = BusinessExtPropDefFamily.Save(propertyFamilyBack, projectId: projectId);
            var keywords = BusinessExtPropDef.Save(projectId, "SYS_keywords", "string", "Keywords", false, kernel.Enums.ExtPropDefKind.Link);
            var description = BusinessExtPropDef.Save(projectId, "SYS_Description", "string", "Description", false, kernel.Enums.ExtPropDefKind.Link);
            var ogtitle = BusinessExtPropDef.Save(projectId, "SYS_og:title", "string", "Og Title", false, kernel.Enums.ExtPropDefKind.Link);
            var ogDescription = BusinessExtPropDef.Save(projectId, "SYS_og:description", "string", "Og description", false, kernel.Enums.ExtPropDefKind.Link);
            var twtitle = BusinessExtPropDef.Save(projectId, "SYS_twitter:title", "string", "Twitter title", false, kernel.Enums.ExtPropDefKind.Link);
            var twDescription = BusinessExtPropDef.Save(projectId, "SYS_twitter:description", "string", "Twitter description", false, kernel.Enums.ExtPropDefKind.Link);
            var permanentLink = BusinessExtPropDef.Save(projectId, "SYS_PermanentLink", "string", "PermanentLink", false, kernel.Enums.ExtPropDefKind.Link);

            keywords.FamilyId = family.Id;
            description.FamilyId = family.Id;
            ogtitle.FamilyId = family.Id;
            ogDescription.FamilyId = family.Id;
            twtitle.FamilyId = family.Id;
            twDescription.FamilyId = family.Id;
            permanentLink.FamilyId = family.Id;

            ServicesExtPropDef.Update(keywords);
            ServicesExtPropDef.Update(description);
            ServicesExtPropDef.Update(ogtitle);
            ServicesExtPropDef.Update(ogDescription);
            ServicesExtPropDef.Update(twtitle);
            ServicesExtPropDef.Update(twDescription);
            ServicesExtPropDef.Update(permanentLink);
        }

		public static bool CheckFailedConnexion()
		{
			// Returns true when the client should be stopped or challenged. With max 5 and captcha
			// 3, four failures return true through the captcha branch. Six failures, the last one
			// ten minutes ago, with a five-minute duration clear both counters and return false
			// without checking the captcha branch.
			if (CfgVar.MAX_NUMBER_FAILEDCONNEXION > 0 || CfgVar.CAPTCHA_NUMBER_FAILEDCONNEXION > 0)
			{
				string ip = GetIP();
				var failedConnexions = CacheManager<int>.GetOnly(String.Format("IP_NumberFailedConnexion_{0}", ip));
				var lastfailedConnexion = CacheManager<DateTime>.GetOnly(String.Format("IP_LastFailedConnexion_{0}", ip));

				if (failedConnexions != default(int) && failedConnexions > 0)
				{
					if (CfgVar.MAX_NUMBER_FAILEDCONNEXION > 0 && failedConnexions >= CfgVar.MAX_NUMBER_FAILEDCONNEXION)
					{
						if (DateTime.Now.Subtract(lastfailedConnexion).TotalMinutes <= CfgVar.DURATION_DISABLEDCONNEXION)
						{
							return true;
						}
						else
						{
							CacheManager<int>.Remove(String.Format("IP_NumberFailedConnexion_{0}", ip));
							CacheManager<int>.Remove(String.Format("IP_LastFailedConnexion_{0}", ip));
						}
					}
					else if (CfgVar.CAPTCHA_NUMBER_FAILEDCONNEXION > 0 && failedConnexions >= CfgVar.CAPTCHA_NUMBER_FAILEDCONNEXION)
					{
						return true;
					}
				}
			}

			return false;
		}

		public static string GetIP()
		{
			// The forwarded-for header is preferred over the socket address and is used as it
			// stands. With no current request the result is null, which String.Format turns into
			// an empty key suffix.
			string ip = HttpContext.Current?.Request?.ServerVariables["HTTP_X_FORWARDED_FOR"];
			if (String.IsNullOrEmpty(ip))
			{
				ip = HttpContext.Current?.Request?.ServerVariables["REMOTE_ADDR"];
			}

			return ip;
		}

		public static void InitFailedConnexion()
		{
			// With a duration of 5, this gives 301, used as the lifetime of both entries.
			int durationMinutes = CfgVar.DURATION_DISABLEDCONNEXION * 60 + 1;
			string ip = GetIP();
			var failedConnexions = CacheManager<int>.GetOnly(String.Format("IP_NumberFailedConnexion_{0}", ip));
			
			CacheManager<int>.Remove(String.Format("IP_NumberFailedConnexion_{0}", ip));
			// The count is rebuilt from the cached value: a cached 0 becomes 1, and a cached 3
			// becomes 4.
			CacheManager<int>.Add(String.Format("IP_NumberFailedConnexion_{0}", ip), GetNumberFailedConnexion(failedConnexions), durationMinutes);
			
			CacheManager<int>.Remove(String.Format("IP_LastFailedConnexion_{0}", ip));
			CacheManager<int>.Add(String.Format("IP_LastFailedConnexion_{0}", ip), GetLastFailedConnexion(), durationMinutes);
		}

		public static DateTime GetLastFailedConnexion()
		{
			return DateTime.Now;
		}

		/// <summary>
		/// Any value of zero or less, including the default, restarts the count at 1.
		/// </summary>
		public static int GetNumberFailedConnexion(int numberFailed = 0)
		{
			if (numberFailed > 0)
			{
				return numberFailed + 1;
			}
			return 1;
		}

		public static void ResetFailedConnexion()
		{
			string ip = GetIP();
			CacheManager<int>.Remove(String.Format("IP_NumberFailedConnexion_{0}", ip));
			CacheManager<int>.Remove(String.Format("IP_LastFailedConnexion_{0}", ip));
		}

		public static void IncrementIpNumberError500()
		{
			string ip = GetIP();

			// Addresses are grouped by the minute of the hour, 0 to 59. One bucket collects every
			// error logged in that minute, and the same key is reused in that minute of a later
			// hour while the entry lives.
			var blackListinOnMinuteOld = CacheManager<List<string>>.GetOnly(String.Format("IP_Error_ListOnMinutes{0}", DateTime.Now.Minute));

			if (blackListinOnMinuteOld == null)
			{
				blackListinOnMinuteOld = new List<string>();
			}

			blackListinOnMinuteOld.Add(ip);

			CacheManager<int>.Add(String.Format("IP_Error_ListOnMinutes{0}", DateTime.Now.Minute), blackListinOnMinuteOld, 120);

			// get number ip same in list cache key of error 
			int countIpBlacklist = blackListinOnMinuteOld.Where(x => x.Equals(ip)).Count();

			// An address is blacklisted once it appears in the bucket at least the max failure
			// count of times and is not in the semicolon-separated whitelist. With max 5, the
			// fifth error in one minute sets the flag.
			if (CfgVar.MAX_NUMBER_FAILEDCONNEXION > 0 && !CfgVar.WHITELISTED_IPS.Split(';').ToList<string>().Contains(ip) && blackListinOnMinuteOld != null && (countIpBlacklist >= CfgVar.MAX_NUMBER_FAILEDCONNEXION))
			{
				CacheManager<bool>.Add(String.Format("IP_BlackListed_{0}", ip), true, (CfgVar.DURATION_DISABLEDCONNEXION * 60));
			}
		}

		/// <summary>
		/// Reads the flag that IncrementIpNumberError500 sets for the current address.
		/// </summary>
		public static bool IsBlockedIp()
		{
			string ip = GetIP();

			return CacheManager<bool>.GetOnly(String.Format("IP_BlackListed_{0}", ip));
		}
	}
}
