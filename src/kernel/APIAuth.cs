using Services;

namespace kernel
{
    /// <summary>
    /// An API authentication key (row of APIAuth).
    /// </summary>
    public class APIAuth
    {
        public string AuthKey { get; set; }
        public string AppName { get; set; }

        /// <summary>Loads the key if it exists and is still valid.</summary>
        public void LoadFromKey(string key)
        {
            var row = Db.First<APIAuth>("select auth_key, app_name from APIAuth where upper(auth_key) = upper(@key) and valid = 1", new { key });
            if (row != null)
            {
                AuthKey = row.AuthKey;
                AppName = row.AppName;
            }
        }
    }
}
