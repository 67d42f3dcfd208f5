/*
 * One report row: a project member's module within an organization, with score, status, time spent
 * and dates already held as strings.
 */
namespace Models.Areas.Presentation
{
    public class VMOrganizatonReport
    {
        public int ProjectMemberId { get; set; }
        public int ModuleId { get; set; }
        public int OrganizationId { get; set; }
        /// <summary>
        /// Nullable, so a row can have no score.
        /// </summary>
        public int? Score { get; set; }
        public string FullName { get; set; }
        public string Module { get; set; }
        public string OrganizationName { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public string Status { get; set; }
        public string TimeSpent { get; set; }
    }
}
