// Stand-in for SQL Server, which can't be had on these machines: it hands the project's given T-SQL on to
// PostgreSQL (Npgsql), rewriting only the forms the given strings use.
using System;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Npgsql;

namespace SqlServerStandIn
{
    public static class SqlServer
    {
        /// <summary>Rewrites the T-SQL forms the given strings use into PostgreSQL.</summary>
        public static string Rewrite(string sql)
        {
            string s = sql.Trim();
            // exec [dbo.]Name @A = v, ...  ->  select * from dbo.Name(a => v, ...); positional arguments stay positional
            var exec = Regex.Match(s, @"^(?:exec(?:ute)?\s+)?((?:\[?dbo\]?\.)?\[?\w+\]?)(\s+(?:@\w+\s*=\s*)?\S.*)?$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            bool isExec = Regex.IsMatch(s, @"^exec(ute)?\s", RegexOptions.IgnoreCase)
                || (exec.Success && Regex.IsMatch(s, @"^\[?dbo\]?\.\[?\w+\]?(\s|$)", RegexOptions.IgnoreCase));
            if (isExec && exec.Success)
            {
                string name = exec.Groups[1].Value.Replace("[", "").Replace("]", "");
                if (!name.StartsWith("dbo.", StringComparison.OrdinalIgnoreCase)) name = "dbo." + name;
                string args = exec.Groups[2].Value.Trim();
                var parts = SplitArgs(args).Select(a =>
                {
                    var named = Regex.Match(a.Trim(), @"^@(\w+)\s*=\s*(.*)$", RegexOptions.Singleline);
                    return named.Success ? named.Groups[1].Value.ToLowerInvariant() + " => " + named.Groups[2].Value.Trim() : a.Trim();
                });
                s = "select * from " + name + "(" + string.Join(", ", parts) + ")";
            }
            s = Regex.Replace(s, @"\[(\w+)\]", "$1");
            s = Regex.Replace(s, @"\bGETDATE\(\)", "now()", RegexOptions.IgnoreCase);
            s = Regex.Replace(s, @"\bISNULL\(", "COALESCE(", RegexOptions.IgnoreCase);
            s = Regex.Replace(s, @"\bDATEADD\(\s*day\s*,\s*([^,]+?)\s*,\s*([^)]+\)?)\s*\)", "($2 + ($1) * interval '1 day')", RegexOptions.IgnoreCase);
            s = Regex.Replace(s, @"^\s*delete\s+(?!from\b)(\w+)\s+where\b", "delete from $1 where", RegexOptions.IgnoreCase);
            var top = Regex.Match(s, @"\bTOP\s*\(?\s*(\d+)\s*\)?\s*", RegexOptions.IgnoreCase);
            if (top.Success)
                s = s.Remove(top.Index, top.Length).Insert(top.Index, "").TrimEnd(' ', ';') + " LIMIT " + top.Groups[1].Value;
            return s;
        }

        static string[] SplitArgs(string args)
        {
            if (string.IsNullOrWhiteSpace(args)) return new string[0];
            var list = new System.Collections.Generic.List<string>();
            int depth = 0, start = 0; bool quoted = false;
            for (int i = 0; i < args.Length; i++)
            {
                char c = args[i];
                if (c == '\'') quoted = !quoted;
                else if (!quoted && c == '(') depth++;
                else if (!quoted && c == ')') depth--;
                else if (!quoted && depth == 0 && c == ',') { list.Add(args.Substring(start, i - start)); start = i + 1; }
            }
            list.Add(args.Substring(start));
            return list.ToArray();
        }

        static NpgsqlCommand Command(NpgsqlConnection connection, string sql)
        {
            connection.Open();
            return new NpgsqlCommand(Rewrite(sql), connection);
        }

        public static DataSet ExecuteDataSet(string connectionString, string sql)
        {
            using (var connection = new NpgsqlConnection(connectionString))
            using (var adapter = new NpgsqlDataAdapter(Command(connection, sql)))
            {
                var ds = new DataSet();
                adapter.Fill(ds);
                return ds;
            }
        }

        public static object ExecuteScalar(string connectionString, string sql)
        {
            using (var connection = new NpgsqlConnection(connectionString))
            using (var command = Command(connection, sql))
                return command.ExecuteScalar();
        }

        public static int ExecuteNonQuery(string connectionString, string sql)
        {
            using (var connection = new NpgsqlConnection(connectionString))
            using (var command = Command(connection, sql))
                return command.ExecuteNonQuery();
        }
    }
}
