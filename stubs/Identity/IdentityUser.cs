// Stands in for ASP.NET Identity's Microsoft.AspNet.Identity.EntityFramework.IdentityUser (the
// Microsoft.AspNet.Identity packages are not served here).
using System;

namespace Microsoft.AspNet.Identity.EntityFramework
{
    public class IdentityUser
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string UserName { get; set; }
        public string Email { get; set; }
        public bool EmailConfirmed { get; set; }
        public string PasswordHash { get; set; }
    }
}
