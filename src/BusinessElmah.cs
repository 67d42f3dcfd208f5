/*
 * Logs an exception to ELMAH during a web request, skipping it when its HResult is listed or its
 * message contains one of a set of substrings. For remote callers not on the whitelist it also
 * increments a per-IP error counter. Once BusinessAuthentication reports that IP as blocked, it
 * blacklists the IP and emails a notice. Separately, it emails an error report when ELMAH mail is
 * enabled. Two static queues of send timestamps act as sliding one-minute windows that cap both
 * kinds of email, and a failure inside the logging itself is raised to ELMAH instead of escaping.
 */
using Elmah;
using kernel;
using mltctrl;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;

namespace Business
{
    public static class BusinessElmah
    {
        /// <summary>
        /// Timestamps of error-report emails sent within the last minute, shared by every request
        /// in the process.
        /// </summary>
        private static readonly Queue<DateTime> queue = new Queue<DateTime>();
        /// <summary>
        /// Same sliding window, used for blocked-IP notices.
        /// </summary>
        private static readonly Queue<DateTime> queueIpBlocked = new Queue<DateTime>();

        /// <summary>
        /// Exceptions whose HResult appears here are dropped before any logging or email.
        /// </summary>
        public static readonly List<Int32> IgnoredHRResult = new List<Int32>
        {
            -2147467259,
            -2146233079
        };

        public static readonly List<String> MessageToAvoid = new List<String>
        {
            ".ico",
            ".png",
            "'image'",
            "'images'",
            "« images »",
            "« content »",
            ".map",
            "'content'",
            ".txt",
            ".woff2",
            "thumbnail",
            "«\u00A0thumbnails\u00A0»",
            "«\u00A0avatars\u00A0»"
        };

        public static void Log(Exception ex, string developerMessage = "")
        {
            // Without an HTTP context nothing is logged at all, not even to ELMAH.
            if (HttpContext.Current != null)
                try
                {
                    if (!IgnoredHRResult.Contains(ex.HResult))
                    {
                        // Both sides are lower-cased, so case does not matter, e.g. "Favicon.ICO"
                        // matches ".ico"; any single matching entry is enough to suppress the
                        // exception.
                        bool invalidMessage = MessageToAvoid.Any(x => ex.Message.ToLower().Contains(x.ToLower()));
                        if (!invalidMessage)
                        {
                            // We put the exception into context, (maybe) so some exceptions can be logged by other service
                            ErrorSignal.FromCurrentContext()?.Raise(ex);
                            if (HttpContext.Current != null
                                && HttpContext.Current.Request != null)
                            {
                                string ip = Utils.GetIP();
                                // WHITELISTED_IPS is split on semicolons and compared with the
                                // caller's IP by exact string equality.
                                if (!CfgVar.WHITELISTED_IPS.Split(';').ToList().Contains(ip))
                                {
                                    if (!HttpContext.Current.Request.IsLocal)
                                    {
                                        // The counter is incremented before IsBlockedIp is asked,
                                        // so this error already counts toward the decision.
                                        BusinessAuthentication.IncrementIpNumberError500();
                                        if (BusinessAuthentication.IsBlockedIp())
                                        {
                                            // The IP is blacklisted on every blocked error, even
                                            // when the rate limit below suppresses the notice
                                            // email.
                                            BusinessCommon.BlackListIp(ip);
                                            StringBuilder sb = new StringBuilder();
                                            string serverIpsString = String.Empty;
                                            string projectName = String.Empty;
                                            // The host lookup and the project title are best
                                            // effort; after a failure the fields not yet filled
                                            // stay empty in the notice.
                                            try
                                            {
                                                IPHostEntry HostEntry = Dns.GetHostEntry(Dns.GetHostName());
                                                serverIpsString = String.Join(";", HostEntry.AddressList?.ToList());
                                                projectName = BusinessCommon.CurrentProject.Title;
                                            }
                                            catch (Exception )
                                            {
                                                //Serveur sans reverse DNS
                                            }

                                            sb.Append("IP Blocked " + ip + "<br/>");
                                            sb.Append("On Server  " + serverIpsString + "<br/>");
                                            sb.Append("projectName  " + projectName + "<br/>");

                                            // Expired timestamps are dequeued first, e.g. notices
                                            // sent at seconds 10 and 40 block a third at second
                                            // 50, but one at second 75 is sent because the
                                            // second-10 entry is more than a minute old.
                                            while (queueIpBlocked.Count > 0 && queueIpBlocked.Peek().Add(TimeSpan.FromMinutes(1)) < DateTime.UtcNow)
                                                queueIpBlocked.Dequeue();
                                            if (queueIpBlocked.Count < 2) //2 mails d'erreurs par minutes
                                            {
                                                BusinessEmail.SendElmahBodyEmail(CfgVar.MAIL_ELMAH_TO, "IP Blocked " + ip, sb.ToString(), null);
                                                queueIpBlocked.Enqueue(DateTime.UtcNow);
                                            }
                                        }
                                    }
                                }
                            }
                            // This report runs whether or not the IP-blocking branch above ran, so
                            // one error from a blocked IP can produce both emails.
                            if (HttpContext.Current != null
                            && HttpContext.Current.Request != null
                            && !HttpContext.Current.Request.IsLocal
                            && CfgVar.MAIL_ELMAH_ENABLED
                            && !HttpContext.Current.Request.Url.AbsoluteUri.Contains("int.jaltarel.com")
                            && !HttpContext.Current.Request.IsLocal
                            && ex != null
                            && !ex.Message.Contains("CustomControllerFactory"))
                            {
                                // Same one-minute sliding window as the blocked-IP notices, with a
                                // cap of 20 reports.
                                while (queue.Count > 0 && queue.Peek().Add(TimeSpan.FromMinutes(1)) < DateTime.UtcNow)
                                    queue.Dequeue();
                                if (queue.Count < 20) //20 mails d'erreurs par minutes
                                {
                                    StringBuilder sb = new StringBuilder();
                                    sb.Append("Elmah Error 500<br/>");
                                    if (!string.IsNullOrWhiteSpace(developerMessage))
                                        sb.Append("DEVELOPER MESSAGE : " + developerMessage + "<br/>");
                                    sb.Append(string.Format("URL : {0}<br/>", HttpContext.Current?.Request.Url));
                                    sb.Append("MESSAGE : " + ex?.Message + "<br/>");
                                    sb.Append("SOURCE : " + ex?.Source + "<br/>");
                                    sb.Append(string.Format("INNER EXCEPTION : {0}<br/>", ex?.InnerException));
                                    sb.Append("STACK TRACE : " + ex?.StackTrace + "<br/>");
                                    // The subject embeds the exception message, and the body joins
                                    // its fields with HTML line breaks.
                                    BusinessEmail.SendElmahBodyEmail(CfgVar.MAIL_ELMAH_TO, "Elmah Error 500 " + ex?.Message, sb.ToString(), null);
                                    queue.Enqueue(DateTime.UtcNow);
                                }
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    // A failure while logging is raised to ELMAH directly, bypassing the filters
                    // and emails; this call has no guard of its own.
                    ErrorSignal.FromCurrentContext().Raise(exception);
                }
        }
    }
}
