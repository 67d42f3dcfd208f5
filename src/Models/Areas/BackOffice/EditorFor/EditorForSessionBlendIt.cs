/*
 * Names a session and an optional learning-path id, with a learning-path drop-down and a date
 * range.
 */
using Models.Areas.Shared;

namespace Models.Areas.BackOffice.EditorFor
{
    public class EditorForSessionBlendIt
    {
        public int SessionId { get; set; }
        public int? LearningPathId { get; set; }
        public VMDropDownList LearningPaths { get; set; }
        public VMDateFromTo Date { get; set; }
    }
}
