// Stands in for ASP.NET Identity's Microsoft.AspNet.Identity.UserManager, DefaultAuthenticationTypes and
// IdentityResult (the Microsoft.AspNet.Identity packages are not served here): users live in the UserStore
// stand-in, passwords are kept as PBKDF2 hashes.
using System;
using System.Security.Claims;
using System.Security.Cryptography;
using Microsoft.AspNet.Identity.EntityFramework;

namespace Microsoft.AspNet.Identity
{
    public static class DefaultAuthenticationTypes
    {
        public const string ApplicationCookie = "ApplicationCookie";
    }

    public class IdentityResult
    {
        public IdentityResult(bool succeeded)
        {
            Succeeded = succeeded;
        }

        public bool Succeeded { get; }
    }

    public class UserManager<TUser> where TUser : IdentityUser
    {
        readonly UserStore<TUser> store;

        public UserManager(UserStore<TUser> store)
        {
            this.store = store;
        }

        public TUser FindByEmail(string email)
        {
            return store.FindByEmail(email);
        }

        /// <summary>
        /// Fails when the user name, email or password is empty or the email is already taken.
        /// </summary>
        public IdentityResult Create(TUser user, string password)
        {
            if (string.IsNullOrEmpty(user.UserName) || string.IsNullOrEmpty(user.Email) || string.IsNullOrEmpty(password))
                return new IdentityResult(false);
            user.PasswordHash = HashPassword(password);
            return new IdentityResult(store.Add(user));
        }

        public ClaimsIdentity CreateIdentity(TUser user, string authenticationType)
        {
            var identity = new ClaimsIdentity(authenticationType, ClaimTypes.Name, ClaimTypes.Role);
            identity.AddClaim(new Claim(ClaimTypes.NameIdentifier, user.Id));
            identity.AddClaim(new Claim(ClaimTypes.Name, user.UserName));
            if (user.Email != null)
                identity.AddClaim(new Claim(ClaimTypes.Email, user.Email));
            return identity;
        }

        static string HashPassword(string password)
        {
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, 16, 10000))
            {
                byte[] salt = pbkdf2.Salt, hash = pbkdf2.GetBytes(32);
                return Convert.ToBase64String(salt) + ":" + Convert.ToBase64String(hash);
            }
        }
    }
}
