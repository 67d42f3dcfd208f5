/*
 * Reads, creates and updates members' homework responses to resources, mapping pm_id to
 * ProjectMemberId. Create inserts the response and returns it as stored through Get by id.
 */
using kernel;

namespace Services
{
    /// <summary>
    /// Homework responses of project members to resources.
    /// </summary>
    public static class ServicesSummaryHomeworkResponse
    {
        const string Select =
            "select id, pm_id as project_member_id, resource_id, response_text, status, submit_date_time from SummaryHomeworkResponse";

        public static SummaryHomeworkResponse Get(int id) => Db.First<SummaryHomeworkResponse>(Select + " where id = @id", new { id });

        /// <summary>
        /// When a member has several responses for one resource, the one with the highest id is
        /// returned.
        /// </summary>
        public static SummaryHomeworkResponse Get(int projectMemberId, int resourceId) =>
            Db.First<SummaryHomeworkResponse>(Select + " where pm_id = @projectMemberId and resource_id = @resourceId order by id desc", new { projectMemberId, resourceId });

        public static SummaryHomeworkResponse Create(SummaryHomeworkResponse response)
        {
            var id = Db.Scalar<int>("insert into SummaryHomeworkResponse (pm_id, resource_id, response_text, status, submit_date_time) " +
                "values (@ProjectMemberId, @ResourceId, @ResponseText, @Status, @SubmitDateTime) returning id",
                response);
            return Get(id);
        }

        /// <summary>
        /// Only the text, status and submit time change. The result is true when the id matched a
        /// row.
        /// </summary>
        public static bool Update(SummaryHomeworkResponse response) =>
            Db.Execute("update SummaryHomeworkResponse set response_text = @ResponseText, status = @Status, submit_date_time = @SubmitDateTime where id = @Id",
                response) > 0;
    }
}
