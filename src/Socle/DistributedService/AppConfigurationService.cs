/*
 * Runs reads and writes on AppConfiguration, one SQL statement per method through Db. Search uses
 * the "(@x is null or column = @x)" pattern, so a null search field matches every row. The
 * ::varchar and ::int casts give a null parameter a type for the database. Dispose does nothing.
 */
using System;
using System.Collections.Generic;
using Services;
using Socle.Contract.AppConfigurationBlock;

namespace Socle.DistributedService
{
    /// <summary>
    /// Project-scoped settings stored in table AppConfiguration.
    /// </summary>
    public class AppConfigurationService : IDisposable
    {
        const string Columns = "id, project_id, code, label, value";

        public List<AppConfigurationDTO> SearchAppConfiguration(AppConfigurationSearchDTO search)
        {
            // Results are ordered by id, so repeated searches return rows in the same order.
            return Db.Query<AppConfigurationDTO>(
                "select " + Columns + " from AppConfiguration where (@Code::varchar is null or code = @Code) and (@ProjectId::int is null or project_id = @ProjectId) order by id",
                new { search.Code, search.ProjectId });
        }

        public void CreateAppConfiguration(AppConfigurationDTO dto)
        {
            // The id returned by the insert is written into the caller's dto, which is mutated
            // rather than copied.
            dto.Id = Db.Scalar<int>(
                "insert into AppConfiguration (project_id, code, label, value) values (@ProjectId, @Code, @Label, @Value) returning id",
                new { dto.ProjectId, dto.Code, dto.Label, dto.Value });
        }

        public void UpdateAppConfiguration(AppConfigurationDTO dto)
        {
            // All four data columns are overwritten from the dto, null values included. A dto
            // whose Id is null matches no row.
            Db.Execute(
                "update AppConfiguration set project_id = @ProjectId, code = @Code, label = @Label, value = @Value where id = @Id",
                new { dto.Id, dto.ProjectId, dto.Code, dto.Label, dto.Value });
        }

        public void Dispose()
        {
        }
    }
}
