using System;
using Entities;

namespace Services
{
    /// <summary>
    /// One-time access keys (table APIAuth) that open a session for a member in a project.
    /// </summary>
    public static class ServicesAPIAuth
    {
        /// <summary>
        /// Creates a new valid key for the member, project and consumer (under the consumer's application name) and returns it (upper case).
        /// </summary>
        public static string GetOAuthKey(int memberId, int projectId, int consumerId)
        {
            string key = Guid.NewGuid().ToString().ToUpperInvariant();
            Db.Execute("insert into APIAuth (auth_key, member_id, project_id, consumer_id, app_name, valid) " +
                "values (@key, @memberId, @projectId, @consumerId, (select app_name from Consumer where consumer_id = @consumerId), 1)",
                new { key, memberId, projectId, consumerId });
            return key;
        }

        public static void InvalidAuthKey(Guid guidKey)
        {
            Db.Execute("update APIAuth set valid = 0 where auth_key = @key", new { key = guidKey.ToString().ToUpperInvariant() });
        }

        public static void DeleteAuthenticationKey(string token)
        {
            Db.Execute("delete from APIAuth where auth_key = @key", new { key = (token ?? string.Empty).ToUpperInvariant() });
        }

        internal static EntityAPIAuth Get(string key)
        {
            return Db.First<EntityAPIAuth>("select app_name from APIAuth where auth_key = @key and valid = 1",
                new { key = (key ?? string.Empty).ToUpperInvariant() });
        }
    }
}
