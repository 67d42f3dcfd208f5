// Stands in for OWIN/Katana sign-in (Microsoft.Owin, Microsoft.Owin.Security and the GetOwinContext extension
// of Microsoft.Owin.Host.SystemWeb, not served here): signing in sets the request's user to the identity,
// where the cookie middleware would issue its authentication cookie.
using System.Security.Claims;
using System.Web;
using Microsoft.Owin;
using Microsoft.Owin.Security;

namespace Microsoft.Owin.Security
{
    public class AuthenticationProperties
    {
        public bool IsPersistent { get; set; }
    }

    public interface IAuthenticationManager
    {
        void SignIn(AuthenticationProperties properties, params ClaimsIdentity[] identities);
    }
}

namespace Microsoft.Owin
{
    public interface IOwinContext
    {
        IAuthenticationManager Authentication { get; }
    }

    class OwinContext : IOwinContext, IAuthenticationManager
    {
        readonly HttpContext context;

        public OwinContext(HttpContext context)
        {
            this.context = context;
        }

        public IAuthenticationManager Authentication => this;

        public void SignIn(AuthenticationProperties properties, params ClaimsIdentity[] identities)
        {
            context.User = new ClaimsPrincipal(identities);
        }
    }
}

namespace System.Web
{
    public static class HttpContextExtensions
    {
        const string Key = "owin.Context";

        public static IOwinContext GetOwinContext(this HttpContext context)
        {
            var owinContext = context.Items[Key] as IOwinContext;
            if (owinContext == null)
                context.Items[Key] = owinContext = new OwinContext(context);
            return owinContext;
        }
    }
}
