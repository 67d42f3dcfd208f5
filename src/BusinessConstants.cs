/*
 * Holds static lookup tables keyed by strings: numeric codes to action verbs and to object type
 * names, property type names to t-prefixed keys, and newsletter composition types to translated
 * labels. They are public mutable fields shared by every caller for the life of the process.
 */
using kernel;
using System.Collections.Generic;

namespace Business
{
    public class BusinessConstants : Constants
    {
        /// <summary>
        /// Keys are numeric codes stored as strings, so callers must look up the string form, e.g.
        /// "3" yields "commented"; code "0" maps to an empty string.
        /// </summary>
        public static Dictionary<string, string> AssociateActions = new Dictionary<string, string> {
            { "0", "" },
            { "1", "searched" },
            { "2", "bookmarked" },
            { "3", "commented" },
            { "4", "viewed" },
            { "5", "deleted" },
            { "6", "posted" },
            { "7", "rated" },
            { "8", "downloaded" },
            { "9", "unregistered" },
            { "10", "registered" },
            { "11", "completed" },
            { "12", "assigned" },
            { "13", "started" },
            { "14", "updated" },
            { "15", "launched" },
            { "16", "recommended" },
        };

        public static Dictionary<string, string> AssociateObjects = new Dictionary<string, string> {
            { "0", "" },
            { "1", "project" },
            { "2", "document" },
            { "3", "article" },
            { "4", "idea" },
            { "5", "message" },
            { "6", "pmember" },
            { "7", "streammessage" },
            { "8", "comment" },
            { "9", "mcomment" }
        };

        /// <summary>
        /// Maps a short property type name to a t-prefixed key, e.g. "bool" gives "tCheckbox".
        /// </summary>
        public static Dictionary<string, string> ExternalPropertyTypes = new Dictionary<string, string>
        {
            {"string", "tText"},
            {"list", "tListBox"},
            {"bool", "tCheckbox"},
            {"textEditor", "tTextEditor"},
            {"colorPicker", "tColorPicker"},
            {"digital", "tDigital"},
            {"dateTime", "tDateTime"},
            {"date", "tDate"}
        };

        /// <summary>
        /// The labels are fetched through GetStaticTranslation once, during static initialization
        /// of the class, not on each lookup.
        /// </summary>
        public static Dictionary<string, string> NewsLetterCompoType = new Dictionary<string, string>
        {
            {"mostrecent", BusinessResourceManager.GetStaticTranslation("tMostRecent")},
            {"mostviewed", BusinessResourceManager.GetStaticTranslation("mostviewed")},
            {"bestrated", BusinessResourceManager.GetStaticTranslation("bestrated")}
        };
    }
}
