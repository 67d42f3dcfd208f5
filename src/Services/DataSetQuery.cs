using System.Data;
using Dapper;
using kernel;
using Npgsql;

namespace Services
{
    /// <summary>
    /// PostgreSQL queries with parameters whose rows the callers read as a DataSet (one table, named "result").
    /// </summary>
    internal static class DataSetQuery
    {
        internal static DataSet Fill(string sql, object param = null)
        {
            using (var connection = new NpgsqlConnection(CfgVar.ConnectionString))
            {
                connection.Open();
                using (var reader = connection.ExecuteReader(sql, param))
                {
                    var table = new DataTable("result");
                    table.Load(reader);
                    var ds = new DataSet();
                    ds.Tables.Add(table);
                    return ds;
                }
            }
        }
    }
}
