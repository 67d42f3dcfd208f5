/*
 * Wraps Common.GetLocString to return localized strings by key, with helpers for plural keys and
 * for enum values, including flag combinations.
 */
using mltctrl;
using Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Business
{
    public static class BusinessResourceManager
    {
        #region statics

        /// <summary>
        /// Forwards the key and javascriptEncode to Common.GetLocString unchanged.
        /// </summary>
        public static string GetStaticTranslation(string key, bool javascriptEncode = false, bool useLocalCache = true)
        {
            return Common.GetLocString(key, javascriptEncode);
        }

        public static string GetStaticTranslationSingularOrPlural(string singularKey, int number, bool javascriptEncode = false)
        {
            // Only counts above 1 use the plural key, so 0 and 1 both get the singular, e.g.
            // "tItem" with 3 becomes "tItem_PLURAL".
            if (number > 1) singularKey += "_PLURAL";

            return Common.GetLocString(singularKey, javascriptEncode);
        }

        public static string GetStaticTranslationFromEnumDescription(Enum item)
        {
            return Common.GetLocString(item.ToName(), false);
        }

        /// <summary>
        /// When two or more non-None flags are set, returns the first one's translation in
        /// Enum.GetValues order with " *" appended; with fewer, the whole value's own name is
        /// translated.
        /// </summary>
        public static string GetStaticTranslationFromFlagEnumDescription(Enum item)
        {
            int i = 0;
            List<string> listStrings = new List<string>();
            foreach (Enum enumValue in Enum.GetValues(item.GetType()))
                if (item.HasFlag(enumValue) && enumValue.ToString() != "None")
                {
                    ++i;
                    listStrings.Add(Common.GetLocString(enumValue.ToName(), false));
                }

            if (listStrings.Count() > 1)
                return listStrings.First() + " *";
            else
                return Common.GetLocString(item.ToName(), false); 
        }

        #endregion
    }
}
