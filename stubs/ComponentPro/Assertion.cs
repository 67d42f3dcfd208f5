// Stands in for ComponentPro SAML's ComponentPro.Saml2.Assertion (a commercial library, not served here): the
// SAML 2.0 assertion handed to the client post-process after an SSO account creation; nothing is read from it.
namespace ComponentPro.Saml2
{
    public class Assertion
    {
    }
}
