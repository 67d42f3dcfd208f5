/*
 * Sets the current culture and stores it in a "CultureName" cookie on whichever response object is
 * given, either Web Forms or MVC. When an MVC response and a member id are both present, it also
 * saves the culture on the current member record and refreshes the session copy of that member.
 */
using System.Web;

namespace Business
{
    public static class BusinessCulture
    {
        public static void SetLanguage(string culture, HttpResponse webFormResponse = null, HttpResponseBase mvcResponse = null, int? memberId = null)
        {
            // A null or empty culture leaves the current culture unchanged, but the cookies below
            // are still written with that value.
            if (!string.IsNullOrEmpty(culture)) Services.Common.CurrentCulture = culture;
            if (webFormResponse != null)
            {
                // The expiry is set a hundred years ahead so the cookie outlives any session.
                HttpCookie myCookie = new HttpCookie("CultureName", culture) { Expires = System.DateTime.Now.AddYears(100) };
                webFormResponse.Cookies.Add(myCookie);
            }

            if (mvcResponse != null)
            {
                HttpCookie myCookie = new HttpCookie("CultureName", culture) { Expires = System.DateTime.Now.AddYears(100) };
                mvcResponse.Cookies.Add(myCookie);

                // `memberId` is only checked for null; the member that gets updated is the one
                // from `BusinessCommon.CurrentMemberId`.
                if (memberId != null)
                {
                    var currentMember = new kernel.Member(BusinessCommon.CurrentMemberId);
                    currentMember.Culture = culture;
                    currentMember.Update();
                    if (System.Web.HttpContext.Current != null && System.Web.HttpContext.Current.Session != null)
                    {
                        // Replacing the session's "Member" lets later reads in this session see
                        // the new culture without reloading the member.
                        System.Web.HttpContext.Current.Session["Member"] = currentMember;
                    }
                }
            }

        }
    }
}
