/*
 * Static facade for API consumers that forwards each call to ServicesConsumer and returns its
 * result unchanged.
 */
using Entities;
using Services;

namespace Business
{
    public class BusinessConsumer
    {
        #region Instance
        public static EntityConsumer Get(int consumerId, string consumerKey = "", string authKey = "")
        {
            return ServicesConsumer.Get(consumerId, consumerKey, authKey);
        }
        public static string Authenticate(string sTimeStamp, string sVerifier, string consumerSecret, int consumerId)
        {
            return ServicesConsumer.Authenticate(sTimeStamp, sVerifier, consumerSecret, consumerId);
        }
        public static EntityConsumer LoadFromKey(string authKey)
        {
            return ServicesConsumer.LoadFromKey(authKey);
        }
        public static EntityConsumer LoadFromAppName(string appName)
        {
            return ServicesConsumer.LoadFromAppname(appName);
        }
        #endregion
        /// <summary>
        /// This method takes memberId first; SetExternalId below takes consumerId first, so check
        /// the argument order when calling either.
        /// </summary>
        public static void UpdateApiConsumerMemberExternalId(int memberId, int consumerId, string externalId)
        {
            ServicesConsumer.UpdateApiConsumerMemberExternalId(memberId, consumerId, externalId);
        }

        public static int AutoRegisterMember(string externalId, string login, string firstName, string lastName, int consumerId)
        {
            // Passes an empty string as the fifth argument, so callers cannot supply that value.
            return ServicesConsumer.AutoRegisterMember(externalId, login, firstName, lastName, "", consumerId);
        }

        public static void SetExternalId(int consumerId, int memberId, string externalId)
        {
            ServicesConsumer.SetExtId(consumerId, memberId, externalId);
        }
    }
}
