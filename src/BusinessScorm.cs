using System.Collections.Generic;
using Services;

namespace Business
{
    /// <summary>
    /// SCORM packages of resources and the meaning of the SCORM statuses stored on assignments
    /// (whole words or their first letter: passed, completed, failed, incomplete, browsed, not attempted).
    /// </summary>
    public static class BusinessScorm
    {
        /// <summary>The SCORM lessons with the resource each belongs to.</summary>
        public static List<ResourceScorm> GetAllResourceScorm()
        {
            return Db.Query<ResourceScorm>("select lesson_id, idea_id from ScormLesson order by lesson_id");
        }

        /// <summary>True when the attempt is over: passed, completed or failed.</summary>
        public static bool IsCompleted(string status)
        {
            var code = Code(status);
            return code == 'P' || code == 'C' || code == 'F';
        }

        /// <summary>True when the attempt succeeded: passed or completed.</summary>
        public static bool IsSuccessed(string status)
        {
            var code = Code(status);
            return code == 'P' || code == 'C';
        }

        /// <summary>The status as a word (Passed, Completed, Failed, Incomplete, Browsed, Not attempted); translated in the current culture when asked.</summary>
        public static string GetStatusText(string status, bool translate)
        {
            string text;
            switch (Code(status))
            {
                case 'P': text = "Passed"; break;
                case 'C': text = "Completed"; break;
                case 'F': text = "Failed"; break;
                case 'I': text = "Incomplete"; break;
                case 'B': text = "Browsed"; break;
                case 'N': text = "Not attempted"; break;
                default: return status ?? string.Empty;
            }
            return translate ? Services.Common.GetLocString("tScormStatus_" + text.Replace(" ", string.Empty)) : text;
        }

        static char Code(string status)
        {
            return string.IsNullOrWhiteSpace(status) ? ' ' : char.ToUpperInvariant(status.Trim()[0]);
        }

        public class ResourceScorm
        {
            public int LessonId { get; set; }
            public int? IdeaId { get; set; }
        }
    }
}
