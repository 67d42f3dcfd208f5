using System;
using System.Collections.Generic;

namespace Services
{
    /// <summary>
    /// Blacklisted IP addresses (table BlackList).
    /// </summary>
    public static class ServicesBlackList
    {
        /// <summary>
        /// The IPs blacklisted since the given date.
        /// </summary>
        public static IEnumerable<string> GetBlacklistedIps(DateTime creationDate)
        {
            return Db.Query<string>("select distinct ip from BlackList where cdate >= @creationDate", new { creationDate });
        }

        public static void Insert(string ip)
        {
            Db.Execute("insert into BlackList (ip) values (@ip)", new { ip });
        }
    }
}
