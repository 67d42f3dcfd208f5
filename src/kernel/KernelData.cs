using System.Data;
using Dapper;
using Npgsql;

namespace kernel
{
    /// <summary>
    /// Results of the kernel classes as a DataSet holding one table named "result", the shape the callers read.
    /// </summary>
    internal static class KernelData
    {
        public static DataSet DataSet(string sql, object param = null)
        {
            var table = new DataTable("result");
            using (var connection = new NpgsqlConnection(CfgVar.ConnectionString))
            {
                connection.Open();
                using (var reader = connection.ExecuteReader(sql, param))
                {
                    table.Load(reader);
                }
            }
            var dataSet = new DataSet();
            dataSet.Tables.Add(table);
            return dataSet;
        }

        public static DataSet FromIds(System.Collections.Generic.IEnumerable<int> ids)
        {
            var table = new DataTable("result");
            table.Columns.Add("idea_id", typeof(int));
            foreach (var id in ids)
            {
                table.Rows.Add(id);
            }
            var dataSet = new DataSet();
            dataSet.Tables.Add(table);
            return dataSet;
        }
    }
}
