using System;
using System.Data;
using System.Linq;
using Xunit;

namespace Business.Tests
{
    /// <summary>The given T-SQL runs on PostgreSQL through Services.Common.</summary>
    public class DataGatewayTests
    {
        [Fact]
        public void GivenSqlRunsThroughTheGateway()
        {
            int projectId = Convert.ToInt32(Services.Common.ExecuteScalar("insert into Project(title, domain) values ('gateway', 'gateway.local') returning project_id"));
            var ids = Services.Common.ExecuteDataSet("select project_id from Project where Domain is not null").Tables[0].AsEnumerable().Select(x => x.Field<int>("project_id"));
            Assert.Contains(projectId, ids);

            Services.Common.ExecuteNonQuery("insert into ELMAH_Error(errorid, timeutc) values ('" + Guid.NewGuid() + "', now() - interval '20 days')");
            Assert.NotEqual("0", Services.Common.ExecuteNonQuery("delete ELMAH_Error where TimeUtc < DATEADD(day,-15,GETDATE())"));
        }

        [Fact]
        public void ExecWithNamedArgumentsCallsTheFunction()
        {
            var ds = Services.Common.ExecuteDataSet("SELECT TOP(2) nval FROM [dbo].[IntListToTable]('4,5,6')");
            Assert.Equal(new[] { 4, 5 }, ds.Tables[0].AsEnumerable().Select(x => x.Field<int>("nval")));
            ds = Services.Common.ExecuteDataSet("exec dbo.IntListToTable @List = '7,8'");
            Assert.Equal(new[] { 7, 8 }, ds.Tables[0].AsEnumerable().Select(x => x.Field<int>("nval")));
        }
    }
}
