/*
 * Stores one project member's answer to an evaluation attached to a resource, with when it was
 * given and how many seconds it took. Reads filter by id, by attached evaluation, or by attached
 * evaluation and member. The two list reads sort by answer date, so a member who answered several
 * times gets every attempt, oldest first. DeleteCascade removes the answer's dependent rows before
 * the answer itself.
 */
using System.Collections.Generic;
using Entities;

namespace Services
{
    /// <summary>
    /// A project member's answer to an attached evaluation (table EvaluationProjectMemberResponse).
    /// </summary>
    public static class ServicesEvaluationProjectMemberResponse
    {
        const string Select = "select id, evaluation_in_resource_id, project_member_id, response_date, duration_in_second from EvaluationProjectMemberResponse ";

        public static EntityEvaluationProjectMemberResponse Get(int id)
        {
            return Db.First<EntityEvaluationProjectMemberResponse>(Select + "where id = @id", new { id });
        }

        public static List<EntityEvaluationProjectMemberResponse> GetByEvaluationInResourceId(int evaluationInResourceId)
        {
            return Db.Query<EntityEvaluationProjectMemberResponse>(Select + "where evaluation_in_resource_id = @evaluationInResourceId order by response_date",
                new { evaluationInResourceId });
        }

        public static List<EntityEvaluationProjectMemberResponse> GetByEvaluationInResourceIdAndProjectMemberId(int evaluationInResourceId, int projectMemberId)
        {
            return Db.Query<EntityEvaluationProjectMemberResponse>(Select +
                "where evaluation_in_resource_id = @evaluationInResourceId and project_member_id = @projectMemberId order by response_date",
                new { evaluationInResourceId, projectMemberId });
        }

        public static int Create(EntityEvaluationProjectMemberResponse response)
        {
            // The id comes from the insert's returning clause and is the value
            // ServicesEvaluationQuestionResponse.Create expects as
            // EvaluationProjectMemberResponseId.
            return Db.Scalar<int>("insert into EvaluationProjectMemberResponse (evaluation_in_resource_id, project_member_id, response_date, duration_in_second) " +
                "values (@EvaluationInResourceId, @ProjectMemberId, @ResponseDate, @DurationInSecond) returning id",
                new { response.EvaluationInResourceId, response.ProjectMemberId, response.ResponseDate, response.DurationInSecond });
        }

        /// <summary>
        /// Deletes the answer with its question answers and their ticked choices and cells.
        /// </summary>
        public static bool DeleteCascade(int id)
        {
            // Matrix cells and ticked choices are found through the question answers, so they must
            // be deleted first: once the question answer rows are gone, those subqueries would
            // match nothing and the rows would be left behind.
            Db.Execute("delete from EvaluationMatrixResponse where evaluation_question_response_id in " +
                "(select q.id from EvaluationQuestionResponse q where q.evaluation_project_member_response_id = @id); " +
                "delete from EvaluationMultipleChoiceResponse where evaluation_question_response_id in " +
                "(select q.id from EvaluationQuestionResponse q where q.evaluation_project_member_response_id = @id); " +
                "delete from EvaluationQuestionResponse where evaluation_project_member_response_id = @id", new { id });
            // The result only tells whether the answer row itself existed; an unknown id still
            // runs the child deletes, which match nothing, and returns false.
            return Db.Execute("delete from EvaluationProjectMemberResponse where id = @id", new { id }) > 0;
        }
    }
}
