using System;

namespace kernel
{
    /// <summary>
    /// The average score of a project member over a resource and the date of the last score.
    /// </summary>
    public class ProjectMemberScore
    {
        public double AverageScore { get; set; }
        public DateTime DateScore { get; set; }
    }
}
