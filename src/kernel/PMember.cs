using System.Collections.Generic;
using System.Data;
using Entities;
using Services;

namespace kernel
{
    /// <summary>
    /// A member of a project (row of ProjectMember) with the searches made from that member's view.
    /// </summary>
    public class PMember
    {
        public int PMemberId { get; set; }
        public int MemberId { get; set; }
        public int ProjectId { get; set; }

        public PMember(int projectMemberId)
        {
            var row = Db.First<PMember>("select pm_id as p_member_id, member_id, project_id from ProjectMember where pm_id = @projectMemberId", new { projectMemberId });
            if (row != null)
            {
                PMemberId = row.PMemberId;
                MemberId = row.MemberId;
                ProjectId = row.ProjectId;
            }
        }

        PMember()
        {
        }

        public EntityMember Member => MemberId > 0 ? ServicesMember.Get(MemberId) : null;

        public List<EntityOrganization> GetOrganisations()
        {
            return ServicesPMember.GetOrganisations(PMemberId);
        }

        /// <summary>
        /// Ideas of the project visible to this member and matching the filters (table "result", column idea_id);
        /// onlyOwn keeps the member's own ideas, extPropPublish keeps ideas whose property of that key is "true".
        /// </summary>
        public DataSet GetFilteredIdeas(string tagList, string category, int authorId, string status, bool favorite, int projectMemberId, int rowCount,
            bool highlighted, string extPropKey, string extPropValue, string language, bool ignoreUnpublished, bool onlyOwn, string extPropPublish)
        {
            return Project.Filter(ProjectId, tagList, category, onlyOwn ? PMemberId : authorId, status, favorite, projectMemberId, rowCount, highlighted,
                extPropKey, extPropValue, language, ignoreUnpublished, extPropPublish);
        }
    }
}
