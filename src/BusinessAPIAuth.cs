/*
 * Thin static facade over API authentication keys. Deleting, invalidating and getting OAuth keys
 * pass straight to ServicesAPIAuth, while loading by key goes through kernel.APIAuth and returns
 * only the application name.
 */
using System;
using Entities;
using Services;

namespace Business
{
    public class BusinessAPIAuth
    {
        public static void DeleteAuthenticationKey(string token)
        {
            ServicesAPIAuth.DeleteAuthenticationKey(token);
        }

        public static EntityAPIAuth LoadFromKey(string token)
        {
            var dbAuth = new kernel.APIAuth();
            dbAuth.LoadFromKey(token);

            // Only AppName is copied from the loaded record into the returned entity; no other
            // field is set here.
            return new Entities.EntityAPIAuth
            {
                AppName = dbAuth.AppName
            };
        }

        public static string GetOAuthKey(int memberId, int projectId, int consumerId)
        {
            return ServicesAPIAuth.GetOAuthKey(memberId, projectId, consumerId);
        }

        public static void InvalidAuthKey(Guid guidKey)
        {
            ServicesAPIAuth.InvalidAuthKey(guidKey);
        }
    }
}
