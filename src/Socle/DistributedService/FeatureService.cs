/*
 * Reads and writes feature switches on table FEATURE, each method running one SQL statement
 * through Db. Reads share one column list and order rows by id. Create and Update take all columns
 * from the FeatureDTO. A null field of FeatureSearchDTO leaves that column unfiltered. Dispose
 * does nothing.
 */
using System;
using System.Collections.Generic;
using Services;
using Socle.Contract.FeatureBlock;

namespace Socle.DistributedService
{
    /// <summary>
    /// Feature switches of the projects, stored in table FEATURE.
    /// </summary>
    public class FeatureService : IDisposable
    {
        const string Columns = "id, projectid, code, label, description, enabled";

        public List<FeatureDTO> GetByProjectId(int projectId)
        {
            return Db.Query<FeatureDTO>("select " + Columns + " from FEATURE where projectid = @projectId order by id", new { projectId });
        }

        public FeatureDTO GetFeatureById(int id)
        {
            // Returns whatever Db.First yields for the first matching row of this id.
            return Db.First<FeatureDTO>("select " + Columns + " from FEATURE where id = @id", new { id });
        }

        public List<FeatureDTO> SearchFeature(FeatureSearchDTO search)
        {
            // Both filters are optional: with Code and ProjectId null, every feature is returned,
            // ordered by id.
            return Db.Query<FeatureDTO>(
                "select " + Columns + " from FEATURE where (@Code::varchar is null or code = @Code) and (@ProjectId::int is null or projectid = @ProjectId) order by id",
                new { search.Code, search.ProjectId });
        }

        public void CreateFeature(FeatureDTO feature)
        {
            // The generated id is stored back into feature.Id on the caller's object.
            feature.Id = Db.Scalar<int>(
                "insert into FEATURE (projectid, code, label, description, enabled) values (@ProjectId, @Code, @Label, @Description, @Enabled) returning id",
                new { feature.ProjectId, feature.Code, feature.Label, feature.Description, feature.Enabled });
        }

        public void UpdateFeature(FeatureDTO feature)
        {
            // Every column, including projectid and enabled, is overwritten from the DTO, so a
            // partly filled DTO clears or resets the fields it leaves at their defaults.
            Db.Execute(
                "update FEATURE set projectid = @ProjectId, code = @Code, label = @Label, description = @Description, enabled = @Enabled where id = @Id",
                new { feature.Id, feature.ProjectId, feature.Code, feature.Label, feature.Description, feature.Enabled });
        }

        public void Dispose()
        {
        }
    }
}
