using System;
using System.IO;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;
using Business;
using kernel.Enums;

namespace Example
{
    /// <summary>
    /// A business call as the web front end makes it: inside a request whose session holds the signed-in member and
    /// project, the page asks the business layer for what it shows.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            HttpContext.Current = new HttpContext(new SimpleWorkerRequest("", "", new StringWriter()));
            SessionStateUtility.AddHttpSessionStateToContext(HttpContext.Current, new HttpSessionStateContainer("example",
                new SessionStateItemCollection(), new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies,
                SessionStateMode.InProc, false));
            // The session also holds the API consumer the request came through.
            Services.Common.Consumer = BusinessConsumer.LoadFromAppName(kernel.CfgVar.API_APPNAME);

            var project = BusinessProject.Create(0, "Example portal", ProjectKind.Training, 0);
            var member = BusinessMember.Create("ada." + Guid.NewGuid().ToString("N") + "@example.org", "Ada", "Lovelace", "", "fr-FR", project);
            Console.WriteLine("session opened: " + BusinessProject.InitializeSessions(member));
            Console.WriteLine("signed in as " + BusinessCommon.CurrentPMember.FullName + " on \"" + BusinessCommon.CurrentProject.Title + "\"");
            Console.WriteLine("members of the project: " + BusinessProject.GetAllProjectMembers(project.ProjectId).Count);
        }
    }
}
