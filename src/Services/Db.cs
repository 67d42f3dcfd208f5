/*
 * Runs PostgreSQL commands through Dapper over Npgsql. Each helper opens its own connection from
 * CfgVar.ConnectionString and disposes it when the call returns, so no connection spans two calls.
 */
using System.Collections.Generic;
using System.Linq;
using Dapper;
using kernel;
using Npgsql;

namespace Services
{
    /// <summary>
    /// Data access of the services: PostgreSQL SQL with values as parameters, through Dapper over Npgsql.
    /// </summary>
    public static class Db
    {
        static Db()
        {
            // Lets Dapper map snake_case columns such as project_id onto properties such as
            // ProjectId. It is set once, before any helper here runs.
            DefaultTypeMap.MatchNamesWithUnderscores = true;
        }

        static NpgsqlConnection Open()
        {
            var connection = new NpgsqlConnection(CfgVar.ConnectionString);
            connection.Open();
            return connection;
        }

        /// <summary>
        /// ToList fills the whole result while the connection is still open.
        /// </summary>
        public static List<T> Query<T>(string sql, object param = null)
        {
            using (var connection = Open())
                return connection.Query<T>(sql, param).ToList();
        }

        /// <summary>
        /// Yields the first row, or default (null for classes) when the query returns none.
        /// </summary>
        public static T First<T>(string sql, object param = null)
        {
            using (var connection = Open())
                return connection.QueryFirstOrDefault<T>(sql, param);
        }

        public static T Scalar<T>(string sql, object param = null)
        {
            using (var connection = Open())
                return connection.ExecuteScalar<T>(sql, param);
        }

        /// <summary>
        /// Returns the number of rows affected.
        /// </summary>
        public static int Execute(string sql, object param = null)
        {
            using (var connection = Open())
                return connection.Execute(sql, param);
        }
    }
}
