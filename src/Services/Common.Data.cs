using System.Data;
using kernel;
using SqlServerStandIn;

namespace Services
{
    /// <summary>
    /// The data gateway of the given SQL: T-SQL strings go to PostgreSQL through the SQL Server stand-in.
    /// </summary>
    public static partial class Common
    {
        public static DataSet ExecuteDataSet(string sqlQuery) => SqlServer.ExecuteDataSet(CfgVar.ConnectionString, sqlQuery);

        public static object ExecuteScalar(string query) => SqlServer.ExecuteScalar(CfgVar.ConnectionString, query);

        public static string ExecuteNonQuery(string query) => SqlServer.ExecuteNonQuery(CfgVar.ConnectionString, query).ToString();
    }
}
