// Stands in for ELMAH's Elmah.ErrorSignal (classic ELMAH is not served here): an error raised through it is
// logged as a row of the ELMAH_Error table in PostgreSQL, as ELMAH's SqlErrorLog does on SQL Server.
using System;
using System.Configuration;
using System.Security;
using System.Web;
using Npgsql;

namespace Elmah
{
    public sealed class ErrorSignal
    {
        readonly HttpContext context;

        ErrorSignal(HttpContext context)
        {
            this.context = context;
        }

        public static ErrorSignal FromCurrentContext()
        {
            // A null HttpContext.Current is accepted here, unlike ELMAH, which throws when there
            // is no current context. Raise then logs with an empty user and URL and takes the app
            // domain's name as the application.
            return new ErrorSignal(HttpContext.Current);
        }

        /// <summary>
        /// Writes the error to ELMAH_Error; a failure to log is traced and never thrown back.
        /// </summary>
        public void Raise(Exception e)
        {
            if (e == null)
                return;
            try
            {
                Exception baseException = e.GetBaseException();
                int statusCode = (e as HttpException)?.GetHttpCode() ?? 0;
                string user = context?.User?.Identity?.Name ?? string.Empty;
                string host = Environment.MachineName;
                string application = context != null ? HttpRuntime.AppDomainAppVirtualPath ?? "/" : AppDomain.CurrentDomain.FriendlyName;
                DateTime time = DateTime.UtcNow;
                // Only the error element's attributes are written, whereas ELMAH's own error XML
                // also carries the request's server variables, query string, form and cookies.
                string allXml = "<error host=\"" + SecurityElement.Escape(host) + "\" type=\"" + SecurityElement.Escape(baseException.GetType().FullName)
                    + "\" message=\"" + SecurityElement.Escape(baseException.Message) + "\" source=\"" + SecurityElement.Escape(baseException.Source)
                    + "\" user=\"" + SecurityElement.Escape(user) + "\" time=\"" + time.ToString("o") + "\" statusCode=\"" + statusCode
                    + "\" url=\"" + SecurityElement.Escape(SafeUrl()) + "\" detail=\"" + SecurityElement.Escape(e.ToString()) + "\" />";

                using (var connection = new NpgsqlConnection(ConnectionString()))
                using (var command = new NpgsqlCommand(
                    "insert into ELMAH_Error (errorid, application, host, type, source, message, \"user\", statuscode, timeutc, allxml)"
                    + " values (@id, @application, @host, @type, @source, @message, @user, @statuscode, @timeutc, @allxml)", connection))
                {
                    command.Parameters.AddWithValue("id", Guid.NewGuid());
                    command.Parameters.AddWithValue("application", Cut(application, 60));
                    command.Parameters.AddWithValue("host", Cut(host, 50));
                    command.Parameters.AddWithValue("type", Cut(baseException.GetType().FullName, 100));
                    command.Parameters.AddWithValue("source", Cut(baseException.Source, 60));
                    command.Parameters.AddWithValue("message", Cut(baseException.Message, 500));
                    command.Parameters.AddWithValue("user", Cut(user, 50));
                    command.Parameters.AddWithValue("statuscode", statusCode);
                    command.Parameters.AddWithValue("timeutc", time);
                    command.Parameters.AddWithValue("allxml", allXml);
                    connection.Open();
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception logFailure)
            {
                Console.Error.WriteLine("ELMAH stand-in could not log an error: " + logFailure.Message + Environment.NewLine + e);
            }
        }

        /// <summary>
        /// Read from the ConnectionString app setting, rather than from the errorLog entry of the
        /// elmah configuration section as ELMAH does.
        /// </summary>
        static string ConnectionString()
        {
            string value = null;
            try
            {
                value = ConfigurationManager.AppSettings["ConnectionString"];
            }
            catch (NullReferenceException)
            {
            }
            // Mono's web configuration fails, or reads no appSettings, when an HttpContext is set outside a hosted
            // application: the program's own .config is read then.
            if (value == null)
            {
                var map = new ExeConfigurationFileMap { ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile };
                value = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None).AppSettings.Settings["ConnectionString"]?.Value;
            }
            return value ?? "Host=127.0.0.1;Port=5432;Database=business;Username=postgres;Password=postgres";
        }

        string SafeUrl()
        {
            try
            {
                return context?.Request?.Url?.ToString() ?? string.Empty;
            }
            catch (HttpException)
            {
                return string.Empty;
            }
        }

        static object Cut(string value, int length)
        {
            if (value == null)
                return DBNull.Value;
            return value.Length > length ? value.Substring(0, length) : value;
        }
    }
}
