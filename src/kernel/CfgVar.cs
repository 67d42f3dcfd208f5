using System.Configuration;

namespace kernel
{
    /// <summary>
    /// The settings the code reads, from the running program's .config appSettings, with defaults that work on this machine.
    /// </summary>
    public static partial class CfgVar
    {
        static string Setting(string key, string defaultValue) => ConfigurationManager.AppSettings[key] ?? defaultValue;

        public static string ConnectionString => Setting("ConnectionString", "Host=127.0.0.1;Port=5432;Database=business;Username=postgres;Password=postgres");
    }
}
