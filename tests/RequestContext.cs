using System;
using System.IO;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;

namespace Business.Tests
{
    /// <summary>Sets up an ASP.NET request context with a session, as the web front end runs the business layer.</summary>
    public static class RequestContext
    {
        public static void Open()
        {
            // What ASP.NET hosting sets: without it, Mono's configuration system fails once HttpContext.Current is set.
            // As a hosted application, the settings the code reads through ConfigurationManager come from the Web.config
            // beside the tests (a copy of App.config); the worker request answers what the request is asked (IsLocal...).
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            AppDomain.CurrentDomain.SetData(".:!MonoAspNetHostedApp!:.", "yes");
            HttpContext.Current = new HttpContext(new SimpleWorkerRequest("", "", new StringWriter()));
            SessionStateUtility.AddHttpSessionStateToContext(HttpContext.Current, new HttpSessionStateContainer("id",
                new SessionStateItemCollection(), new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies,
                SessionStateMode.InProc, false));
        }
    }
}
