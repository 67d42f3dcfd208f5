/*
 * Reads per-language title and content fields from the posted form and passes the first value of
 * each to the matching callback.
 */
using System;
using System.Linq;
using System.Web;

namespace Business
{
    public static class BusinessTranslations
    {
        /// <summary>
        /// Does nothing for a null request. For each configured language key it reads fields named
        /// translations.item.{key}.title and .content without request validation, so markup is
        /// passed through. Missing fields or a null callback are skipped.
        /// </summary>
        public static void Save(HttpRequestBase request, Func<string, string, object> updateTitle, Func<string, string, object> updateContent = null)
        {
            if (request != null)
                foreach (var lng in BusinessCommon.GetTranslationsLanguagesFromConfig(true))
                {
                    var tabTitle = request.Unvalidated.Form.GetValues("translations.item." + lng.Key + ".title");
                    var tabContent = request.Unvalidated.Form.GetValues("translations.item." + lng.Key + ".content");

                    if (tabTitle != null && tabTitle.Any() && updateTitle != null)
                        updateTitle(lng.Key, tabTitle[0]);

                    if (tabContent != null && tabContent.Any() && updateContent != null)
                        updateContent(lng.Key, tabContent[0]);
                }
        }
    }
}
