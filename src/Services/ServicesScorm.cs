using System;

namespace Services
{
    /// <summary>
    /// SCORM packages (lessons) attached to resources.
    /// </summary>
    public static class ServicesScorm
    {
        /// <summary>The SCORM lesson of the resource, or null when the resource is no SCORM package.</summary>
        public static ScormLesson GetLesson(int ideaId) =>
            Db.First<ScormLesson>("select lesson_id, idea_id, title, launch_url, version, mastery_score from ScormLesson where idea_id = @ideaId order by lesson_id",
                new { ideaId });

        /// <summary>Seconds spent, as hours:minutes:seconds (hours may pass 24).</summary>
        public static string FormatTimeSpent(string seconds)
        {
            double.TryParse(seconds, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var value);
            var time = TimeSpan.FromSeconds(Math.Max(0, value));
            return $"{(int)time.TotalHours:00}:{time.Minutes:00}:{time.Seconds:00}";
        }
    }

    public class ScormLesson
    {
        public int LessonId { get; set; }
        public int IdeaId { get; set; }
        public string Title { get; set; }
        public string LaunchUrl { get; set; }
        public string Version { get; set; }
        public double? MasteryScore { get; set; }
    }
}
