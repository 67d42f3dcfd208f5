// Stands in for ASP.NET Identity's Microsoft.AspNet.Identity.EntityFramework.UserStore: instead of the
// AspNetUsers table of Entity Framework it keeps the users in memory for the life of the process.
using System.Collections.Concurrent;

namespace Microsoft.AspNet.Identity.EntityFramework
{
    public class UserStore<TUser> where TUser : IdentityUser
    {
        static readonly ConcurrentDictionary<string, TUser> UsersByEmail = new ConcurrentDictionary<string, TUser>(System.StringComparer.OrdinalIgnoreCase);

        internal TUser FindByEmail(string email)
        {
            TUser user;
            return email != null && UsersByEmail.TryGetValue(email, out user) ? user : null;
        }

        internal bool Add(TUser user)
        {
            return user.Email != null && UsersByEmail.TryAdd(user.Email, user);
        }
    }
}
