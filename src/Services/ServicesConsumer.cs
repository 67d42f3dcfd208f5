/*
 * Looks up the applications that call the API by id, key or app name. It checks their signed
 * requests and maps the external ids they use for members to member ids in ApiConsumerMember.
 * AutoRegisterMember first tries GetMemberIdFromExtId, then a lookup by e-mail, then inserts a new
 * member, and finally records the external id through SetExtId. ConsumerRow is a private
 * projection that gives Authenticate the stored key and secret.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Entities;

namespace Services
{
    /// <summary>
    /// The applications that consume the platform (table Consumer) and the external ids they give members (ApiConsumerMember).
    /// </summary>
    public static class ServicesConsumer
    {
        /// <summary>
        /// The column list shared by the three consumer lookups.
        /// </summary>
        const string Columns = "consumer_id, consumer_key, consumer_secret, app_name, domain_name";

        public static EntityConsumer Get(int consumerId, string consumerKey = "", string authKey = "")
        {
            // A null or empty key argument disables its filter. When both keys are given, both
            // must equal consumer_key; for example, Get(3) matches consumer 3, but Get(3, "abc")
            // matches only when its key is "abc".
            return Db.First<EntityConsumer>($"select {Columns} from Consumer where consumer_id = @consumerId " +
                "and (coalesce(@consumerKey, '') = '' or consumer_key = @consumerKey) and (coalesce(@authKey, '') = '' or consumer_key = @authKey)",
                new { consumerId, consumerKey, authKey });
        }

        public static EntityConsumer LoadFromKey(string authKey)
        {
            return Db.First<EntityConsumer>($"select {Columns} from Consumer where consumer_key = @authKey", new { authKey });
        }

        public static EntityConsumer LoadFromAppname(string appName)
        {
            return Db.First<EntityConsumer>($"select {Columns} from Consumer where app_name = @appName", new { appName });
        }

        /// <summary>
        /// Checks the verifier (hex SHA-256 of timestamp + secret) against the consumer's secret; returns the consumer key,
        /// or an empty string when the check fails.
        /// </summary>
        public static string Authenticate(string sTimeStamp, string sVerifier, string consumerSecret, int consumerId)
        {
            var consumer = Db.First<ConsumerRow>("select consumer_key, consumer_secret from Consumer where consumer_id = @consumerId", new { consumerId });
            // The given secret must be non-empty and match the stored one exactly before the hash
            // is compared; otherwise the result is an empty string.
            if (consumer == null || string.IsNullOrEmpty(consumerSecret) || consumer.ConsumerSecret != consumerSecret)
            {
                return string.Empty;
            }
            string expected;
            using (var sha = SHA256.Create())
            {
                // Hashes the UTF-8 bytes of the timestamp followed by the secret, with a null
                // timestamp treated as empty. BitConverter gives uppercase pairs joined by dashes,
                // so removing the dashes leaves 64 hex characters.
                expected = BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes((sTimeStamp ?? string.Empty) + consumerSecret))).Replace("-", string.Empty);
            }
            // The comparison ignores case, so a lowercase hex verifier also passes, and the result
            // is the stored consumer key.
            return string.Equals(expected, sVerifier, StringComparison.OrdinalIgnoreCase) ? consumer.ConsumerKey : string.Empty;
        }

        public static string GetExtIdFromMemberId(int memberId, int consumerId)
        {
            return Db.First<string>("select ext_id from ApiConsumerMember where member_id = @memberId and consumer_id = @consumerId", new { memberId, consumerId });
        }

        /// <summary>
        /// The member that the consumer knows under this external id (0 when none).
        /// </summary>
        public static int GetMemberIdFromExtId(string externalId, int consumerId)
        {
            // Reading as int? lets a missing mapping become 0 instead of failing.
            return Db.First<int?>("select member_id from ApiConsumerMember where ext_id = @externalId and consumer_id = @consumerId", new { externalId, consumerId }) ?? 0;
        }

        public static void SetExtId(int consumerId, int memberId, string externalId)
        {
            // Because the pair (consumer_id, member_id) is unique, a member has at most one
            // external id per consumer, and a new call replaces the old one.
            Db.Execute("insert into ApiConsumerMember (consumer_id, member_id, ext_id) values (@consumerId, @memberId, @externalId) " +
                "on conflict (consumer_id, member_id) do update set ext_id = excluded.ext_id", new { consumerId, memberId, externalId });
        }

        public static void UpdateApiConsumerMemberExternalId(int memberId, int consumerId, string externalId)
        {
            // A blank external id removes the mapping; any other value is trimmed before it is
            // stored.
            if (string.IsNullOrWhiteSpace(externalId))
            {
                Db.Execute("delete from ApiConsumerMember where consumer_id = @consumerId and member_id = @memberId", new { consumerId, memberId });
                return;
            }
            SetExtId(consumerId, memberId, externalId.Trim());
        }

        /// <summary>
        /// Returns the member known under the external id, else the member with this login (e-mail), else a new member;
        /// the external id is recorded for the consumer.
        /// </summary>
        public static int AutoRegisterMember(string externalId, string login, string firstName, string lastName, string password, int consumerId)
        {
            // A blank external id skips the mapping lookup and goes straight to the e-mail lookup.
            int memberId = string.IsNullOrWhiteSpace(externalId) ? 0 : GetMemberIdFromExtId(externalId, consumerId);
            if (memberId <= 0 && !string.IsNullOrWhiteSpace(login))
            {
                // The login is compared with the e-mail without regard to case.
                memberId = Db.First<int?>("select member_id from Member where lower(email) = lower(@login)", new { login }) ?? 0;
            }
            if (memberId <= 0)
            {
                // Without a login no member can be created, so the method returns 0 and records no
                // mapping.
                if (string.IsNullOrWhiteSpace(login))
                {
                    return 0;
                }
                // The password is stored exactly as it is passed in.
                memberId = Db.Scalar<int>("insert into Member (email, fname, lname, password) values (@login, @firstName, @lastName, @password) returning member_id",
                    new { login, firstName, lastName, password });
            }
            if (!string.IsNullOrWhiteSpace(externalId))
            {
                // The external id is recorded as given, without trimming, and it also replaces any
                // earlier mapping of an existing member.
                SetExtId(consumerId, memberId, externalId);
            }
            return memberId;
        }

        /// <summary>
        /// Holds only the two columns Authenticate reads.
        /// </summary>
        class ConsumerRow
        {
            public string ConsumerKey { get; set; }
            public string ConsumerSecret { get; set; }
        }
    }
}
