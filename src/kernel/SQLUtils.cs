using System.Data;
using Services;

namespace kernel
{
    /// <summary>
    /// Small lookups and logs on the member and authentication tables.
    /// </summary>
    public static class SQLUtils
    {
        public static bool EmailExists(string email)
        {
            return Db.Scalar<bool>("select exists (select 1 from Member where lower(email) = lower(@email))", new { email });
        }

        /// <summary>The member, project and consumer of a valid (still valid) API key (table "result"); null when no key matches.</summary>
        public static DataSet GetAuthInfo(string key)
        {
            var ds = Services.DataSetQuery.Fill("select member_id, project_id, consumer_id from APIAuth where upper(auth_key) = @key and valid = 1", new { key });
            return ds.Tables[0].Rows.Count > 0 ? ds : null;
        }

        public static void WriteLogLine(int consumerId, int memberId, string action, int objectId)
        {
            Db.Execute("insert into ConsumerLog (consumer_id, member_id, action, object_id) values (@consumerId, @memberId, @action, @objectId)",
                new { consumerId, memberId, action, objectId });
        }
    }
}
