/*
 * Warms up each project site that has a domain by signing in as a dedicated warm-up member and
 * then requesting a fixed list of pages. For each project it makes sure that member has the ADM
 * profile, gets an OAuth key for it and POSTs the key to the WarmUp sign-in endpoint. The cookies
 * returned are kept in a CookieContainer shared with every later GET for that project, so those
 * pages load as the signed-in member. The key is invalidated after sign-in, whether sign-in
 * succeeds or fails. Each response is logged with its elapsed time, and a non-OK status or an
 * exception marks the log as an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using mltctrl;
using kernel;
using Business;
using System.Net;
using System.Diagnostics;
using Entities;
using Socle;
using System.Security.Cryptography;
using System.Data;
using kernel.Enums;
using System.Collections;
using System.Data.SqlClient;

namespace Business.Batch.Tasks
{
    public static class TaskWarmUp
    {
        /// <summary>
        /// Execution de la tache de préchauffage des pages
        /// </summary>
        /// <param name="log"></param>
        /// <returns></returns>
        public static BatchLog Execute(BatchLog log)
        {
            log.DisableMail();
            log.AddSubRepositoryLog("warmup");

            // Only projects with a non-null Domain are warmed. The query runs once into a
            // DataTable, and the deferred Select only projects its in-memory rows, so Any and
            // foreach read the same rows.
            IEnumerable<int> projectIds = Services.Common.ExecuteDataSet("select project_id from Project where Domain is not null").Tables[0].AsEnumerable().Select(x => x.Field<int>("project_id"));


            if (!projectIds.Any())
            {
                log.Append("no projects found", kernel.Enums.LogLevel.Debug);
                return log;
            }

            List<Task> tasks = new List<Task>();

            foreach (int projectId in projectIds)
            {
                EntityProject project = BusinessProject.Get(projectId);

                // Each project gets its own container, so sign-in cookies are never shared between
                // projects.
                CookieContainer cookies = new CookieContainer();

                // A null key becomes an empty string, so the URL concatenation and the TryParse
                // calls below still run.
                string key = Services.ServicesAPIAuth.GetOAuthKey(GetWarmupUser(project).MemberId, project.ProjectId, CfgVar.ConsumerId) ?? string.Empty;

                // auth
                Stopwatch stopwatch1 = new Stopwatch();
                stopwatch1.Start();

                HttpWebRequest request1 = WebRequest.Create(project.Url + "/Presentation/Authenticate/WarmUp?key=" + key) as HttpWebRequest;
                request1.Method = "POST";
                request1.CookieContainer = cookies;
           
                request1.ContentLength = 0;
                log.Append("authenticate url : " + project.Url + "/Presentation/Authenticate/WarmUp", kernel.Enums.LogLevel.Verbose);
                // Failures of the sign-in request are logged, and the run goes on with the next project.
                try
                {
                // GetResponse throws a WebException for error statuses, so those reach the catch
                // below rather than SendLog.
                using (HttpWebResponse response = request1.GetResponse() as HttpWebResponse)
                {
                    stopwatch1.Stop();
                    SendLog(response, log, stopwatch1.Elapsed);

                    Guid.TryParse(key, out Guid keyToMute);
                    // The key is invalidated as soon as sign-in has answered and before the page
                    // requests, which rely on the cookies instead.
                    Services.ServicesAPIAuth.InvalidAuthKey(keyToMute);

                    foreach (string url in GetUrlToRequest(project))
                    {
                        log.Append("called url : " + url, kernel.Enums.LogLevel.Verbose);
                        // Page requests run one after another with the same cookies. Each catches
                        // and logs its own failure, so one failing page does not stop the rest.
                        Request(project.Url, url, log,cookies);
                    }
                }
                }
                catch (Exception ex)
                {
                    log.Catch(ex, project.Url + "/Presentation/Authenticate/WarmUp");
                    // An exception during sign-in skips all page requests for that project, and
                    // the loop continues with the next project.
                    log.SetAsError();
                    Guid.TryParse(key, out Guid failedKey);
                    Services.ServicesAPIAuth.InvalidAuthKey(failedKey);
                }


            }

            Task.WaitAll(tasks.ToArray());

            return log;
        }

        /// <summary>
        /// GETs domain + "/" + url with the project's cookies, timing from before the request is
        /// created until the response arrives. Exceptions are logged with the full URL and mark the
        /// log as an error instead of propagating.
        /// </summary>
        public static void Request(string domain, string url, BatchLog log, CookieContainer cookies)
        {
            try
            {
                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Start();

                HttpWebRequest request1 = WebRequest.Create(domain + "/" + url) as HttpWebRequest;
                request1.Method = "GET";
                request1.CookieContainer = cookies;
                request1.ContentLength = 0;
                using (HttpWebResponse response = request1.GetResponse() as HttpWebResponse)
                {
                    stopwatch.Stop();

                    SendLog(response, log, stopwatch.Elapsed);
                }
            }
            catch (Exception ex)
            {
                log.Catch(ex, domain + "/" + url);
                log.SetAsError();
            }
        }

        /// <summary>
        /// The common pages are requested for every project. StudioReferencial projects add studio
        /// and authoring pages, and every other kind adds the articles back-office page. The login
        /// page is appended after the kind-specific pages, so it is requested last.
        /// </summary>
        private static List<string> GetUrlToRequest(EntityProject project)
        {
            List<string> urls = new List<string>()
            {
                "dashboard",
                "article/list",
                "presentation/search",
                "profile",
                "presentation/profil",
                "BackOffice/Dashboard/_Index",
                "BackOffice/Reports/_CustomIndex",
                "BackOffice/NewsLetters/_Index",
                "BackOffice/badges/_Index",
                "BackOffice/ProjectMembers/_Index",
                "BackOffice/ProjectMembers/_Edit/1",
                "BackOffice/ProjectMembers/_Edit/2",
                "BackOffice/Destination/_Index",
                "BackOffice/DynamicalDestination/_Index",
                "BackOffice/Profils/_Index",
                "BackOffice/modalities/_Index",
                "BackOffice/keywords/_Index",
                "BackOffice/dynamicalExternalProperties/_Index",
                "backoffice/Resource/Edit",
                "BackOffice/Roles/_Index"
            };



            if (project.Kind == ProjectKind.StudioReferencial)
            {
                urls.Add("studio/home/index");
                urls.Add("studio/resources");
                urls.Add("studio/module");
                urls.Add("presentation/author/resources");
                urls.Add("medias/Scorm.aspx");
            }
            else
            {
                urls.Add("BackOffice/Articles/_Index");
            }

            urls.Add("login");

            return urls;
        }

        private static void SendLog(HttpWebResponse response, BatchLog log, TimeSpan? timer)
        {
            if (response.StatusCode == HttpStatusCode.OK)
            {
                // ResponseUri is the final address after any automatic redirects, so it can differ
                // from the requested URL.
                log.Append(response.StatusCode + " - " + response.ResponseUri + (timer.HasValue ? " - time to respond : " + timer.Value : ""), kernel.Enums.LogLevel.Information);
            }
            else
            {
                // Any status other than 200 that did not throw, such as another 2xx, is logged as
                // an error and marks the batch log as failed.
                log.Append(response.StatusCode + " - " + response.ResponseUri + (timer.HasValue ? " - time to respond : " + timer.Value : ""), kernel.Enums.LogLevel.Error);
                log.SetAsError();
            }
        }



        /// <summary>
        /// Reads the container's private m_domainTable field by reflection to list its domains,
        /// then prints each domain's cookies to the console. It depends on that private field
        /// existing in the running framework.
        /// </summary>
        private static void BrowseCookieContainer(CookieContainer cookieContainer)
        {
            Hashtable table = (Hashtable)cookieContainer.GetType().InvokeMember("m_domainTable", System.Reflection.BindingFlags.NonPublic |
                                                                                    System.Reflection.BindingFlags.GetField |
                                                                                    System.Reflection.BindingFlags.Instance,
                                                                                    null,
                                                                                    cookieContainer,
                                                                                    new object[] { });

            foreach (object pathList in table.Keys)
            {
                Uri uri = new Uri(String.Format("http://{0}/", pathList));

                foreach (Cookie c in cookieContainer.GetCookies(uri))
                {
                    Console.WriteLine("Name = {0} ; Value = {1} ; Domain = {2}", c.Name, c.Value, c.Domain);
                }
            }

        }

        /// <summary>
        /// Prepares the warm-up member before returning it: CreateUser is called with the en-US
        /// culture, the member is looked up by email, given the ADM profile and the charte extended
        /// property set to true. These steps are repeated for every project on every warm-up.
        /// </summary>
        private static EntityPMember GetWarmupUser(EntityProject project)
        {
            string email = "warmup@nomail.com";
            BusinessUser.CreateUser(email,
                    "warmup",
                    "jaltarel",
                    project.ProjectId,
                    "en-US",
                    string.Empty,
                    true);

            // The member is found through the member id for the email, so this lookup depends on
            // CreateUser having left a member with that email.
            EntityPMember PMember = BusinessProjectMember.Get(project.ProjectId, Services.ServicesMember.GetByEmail(email).MemberId);

            BusinessProjectMember.SetProfil(PMember.PMemberId, "ADM", project.ProjectId);

            BusinessProjectMember.SetExtProp("charte", "true", PMember.PMemberId);

            return PMember;
        }
    }
}
