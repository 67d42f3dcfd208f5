/*
 * Fixed lower-case string constants used as trace-log verbs, object types, kinds and components.
 * Because they are const, their values are compiled into the code that uses them, so changing one
 * means rebuilding those callers.
 */
namespace Entities
{
    /// <summary>
    /// Verbs and objects of trace-log entries, as the strings TraceLogManager stores.
    /// </summary>
    public static class TraceLogActionType
    {
        public const string created = "created";
        public const string updated = "updated";
        public const string deleted = "deleted";
        public const string posted = "posted";
    }

    public static class TraceLogObjectType
    {
        public const string animationplan = "animationplan";
        public const string badge = "badge";
        public const string project = "project";
    }

    /// <summary>
    /// Repeats the three verbs of TraceLogActionType and adds commented, pinned and unpinned.
    /// </summary>
    public static class TraceLogKind
    {
        public const string created = "created";
        public const string updated = "updated";
        public const string deleted = "deleted";
        public const string commented = "commented";
        public const string pinned = "pinned";
        public const string unpinned = "unpinned";
    }

    public static class TraceLogComponent
    {
        public const string idea = "idea";
        public const string comment = "comment";
    }
}
