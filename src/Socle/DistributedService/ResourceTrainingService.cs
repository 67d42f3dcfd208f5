/*
 * Reads and writes resource assignments in IdeaAsgn, and lists the resources a member receives
 * through a destination list that have no IdeaAsgn row yet. Both reads map into
 * ShortResourceTrainingDTO; in the destination case Id is null and SourceAssignId holds the list
 * id. Search builds its SQL from optional filters, plus a sort column chosen from a fixed list so
 * no caller text reaches the ORDER BY. Create fills in defaults on the caller's object and returns
 * it with its new Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Services;
using Socle.Contract.ResourceTrainingBlock;

namespace Socle.DistributedService
{
    /// <summary>
    /// Resources assigned to project members: the rows of IdeaAsgn, and the resources reaching a member
    /// through a destination (DestinationResource on a PMList the member is in) without an IdeaAsgn row yet.
    /// </summary>
    public class ResourceTrainingService : IDisposable
    {
        const string Columns = "ideaasgn_id as id, idea_id as resource_id, pm_id as project_member_id, event_id, status, status_date,"
            + " cdate as creation_date, assigner_id, assigner_kind, mandatory, source_assign_id";

        /// <summary>
        /// Only these names can become the sort column.
        /// </summary>
        static readonly string[] SortableColumns = { "ideaasgn_id", "idea_id", "pm_id", "event_id", "status", "status_date", "score", "score_date", "target_date", "cdate" };

        public ShortResourceTrainingDTO GetShortResourceTrainingById(int id)
        {
            return Db.First<ShortResourceTrainingDTO>("select " + Columns + " from IdeaAsgn where ideaasgn_id = @id", new { id });
        }

        public IEnumerable<ShortResourceTrainingDTO> SearchResourceTraining(ResourceTrainingSearchDTO search)
        {
            // Status filtering is on only for a non-empty MatchStatus, and an empty or null entry
            // means "no status". For example, ["done", ""] gives statuses ["done"] with
            // matchNoStatus true, keeping rows whose status is done, null or empty. [""] alone
            // keeps only rows without a status.
            bool filterStatus = search.MatchStatus != null && search.MatchStatus.Count > 0;
            string[] statuses = filterStatus ? search.MatchStatus.Where(s => !string.IsNullOrEmpty(s)).ToArray() : new string[0];
            bool matchNoStatus = filterStatus && search.MatchStatus.Any(string.IsNullOrEmpty);

            // The name is matched case-insensitively and the list's own spelling is used, so
            // "Status_Date" sorts by status_date; a null or unknown name falls back to
            // ideaasgn_id.
            string sort = SortableColumns.FirstOrDefault(c => c.Equals(search.SortingPropertyName, StringComparison.OrdinalIgnoreCase)) ?? "ideaasgn_id";
            // Only an explicit false sorts descending; null sorts ascending.
            string direction = search.Ascending == false ? "desc" : "asc";

            return Db.Query<ShortResourceTrainingDTO>(
                "select " + Columns + " from IdeaAsgn where (@ResourceId::int is null or idea_id = @ResourceId)"
                + " and (@ProjectMemberId::int is null or pm_id = @ProjectMemberId)"
                + " and (@EventId::int is null or event_id = @EventId)"
                + " and (@IsExcluded::boolean is null or excluded = @IsExcluded)"
                + (filterStatus ? " and (status = any(@statuses) or (@matchNoStatus and coalesce(status, '') = ''))" : "")
                + " order by " + sort + " " + direction + ", ideaasgn_id",
                new { search.ResourceId, search.ProjectMemberId, search.EventId, search.IsExcluded, statuses, matchNoStatus });
        }

        public IEnumerable<ShortResourceTrainingDTO> SearchNotAssignedResourceTrainingByProjectMemberId(int projectMemberId)
        {
            // A resource is listed per destination list of the member, so one on two of the
            // member's lists appears twice. Status, event and status date are not selected and
            // stay null.
            return Db.Query<ShortResourceTrainingDTO>(
                "select null::int as id, dr.idea_id as resource_id, pl.pm_id as project_member_id, dr.assigner_id, dr.mandatory,"
                + " dr.cdate as creation_date, dr.list_id as source_assign_id"
                + " from DestinationResource dr join PMList pl on pl.list_id = dr.list_id"
                + " where pl.pm_id = @projectMemberId and not exists (select 1 from IdeaAsgn a where a.pm_id = pl.pm_id and a.idea_id = dr.idea_id)"
                + " order by dr.cdate, dr.list_id, dr.idea_id",
                new { projectMemberId });
        }

        public ShortResourceTrainingDTO CreateResourceTraining(ShortResourceTrainingDTO resourceTraining)
        {
            // A missing CreationDate is set to the local DateTime.Now, and the value is kept on
            // the caller's object.
            resourceTraining.CreationDate = resourceTraining.CreationDate ?? DateTime.Now;
            resourceTraining.Id = Db.Scalar<int>(
                "insert into IdeaAsgn (idea_id, pm_id, event_id, status, status_date, assigner_id, assigner_kind, mandatory, source_assign_id, cdate)"
                + " values (@ResourceId, @ProjectMemberId, @EventId, @Status, @StatusDate, @AssignerId, @AssignerKind, coalesce(@Mandatory, false), @SourceAssignId, @CreationDate) returning ideaasgn_id",
                new
                {
                    resourceTraining.ResourceId,
                    resourceTraining.ProjectMemberId,
                    resourceTraining.EventId,
                    resourceTraining.Status,
                    resourceTraining.StatusDate,
                    resourceTraining.AssignerId,
                    resourceTraining.AssignerKind,
                    resourceTraining.Mandatory,
                    resourceTraining.SourceAssignId,
                    resourceTraining.CreationDate
                });
            // Returns the same instance that was passed in, now holding the new Id.
            return resourceTraining;
        }

        public void DeleteResourceTraining(int id)
        {
            Db.Execute("delete from IdeaAsgn where ideaasgn_id = @id", new { id });
        }

        public void Dispose()
        {
        }
    }
}
