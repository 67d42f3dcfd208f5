using Services;

namespace kernel
{
    /// <summary>
    /// SCORM packages of resources.
    /// </summary>
    public static class Scorm
    {
        public static class ScormServices
        {
            /// <summary>The SCORM lesson of the resource, null when the resource is no SCORM package.</summary>
            public static ScormLesson GetLesson(int resourceId)
            {
                return ServicesScorm.GetLesson(resourceId);
            }
        }
    }
}
