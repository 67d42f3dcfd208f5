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
            // BEGIN TRY / BEGIN TRANSACTION n / statements / COMMIT TRANSACTION n / END TRY / BEGIN CATCH ... END CATCH:
            // the statements, each ended with ';', make one command, which PostgreSQL runs as one transaction
            var script = Script.Match(s);
            if (script.Success)
                return string.Join("\n", Statements(script.Groups[1].Value).Select(x => Rewrite(x) + ";"));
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

        static readonly Regex Script = new Regex(@"^BEGIN\s+TRY\s+BEGIN\s+TRAN(?:SACTION)?\b[ \t\w]*(.*?)COMMIT\s+TRAN(?:SACTION)?\b[ \t\w]*\s+END\s+TRY\s+BEGIN\s+CATCH\b(.*)\bEND\s+CATCH$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>The statements of a script's lines: a line that starts with a statement's verb starts one, but for the
        /// SELECT that gives an "INSERT INTO T(...)" its rows.</summary>
        static System.Collections.Generic.List<string> Statements(string body)
        {
            var list = new System.Collections.Generic.List<string>();
            foreach (var line in body.Split('\n').Select(x => x.Trim()).Where(x => x.Length > 0))
            {
                if (list.Count > 0 && (!Regex.IsMatch(line, @"^(DELETE|INSERT|UPDATE|SELECT)\b", RegexOptions.IgnoreCase)
                    || Regex.IsMatch(list[list.Count - 1], @"^INSERT\s+INTO\s+[\w.]+\s*(\([^)]*\))?$", RegexOptions.IgnoreCase)))
                    list[list.Count - 1] += " " + line;
                else
                    list.Add(line);
            }
            return list;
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

        /// <summary>Runs a call, raising its database errors as SQL Server does (HResult of a SqlException).</summary>
        static T Run<T>(Func<T> call)
        {
            try
            {
                return call();
            }
            catch (NpgsqlException e)
            {
                throw new SqlServerException(e);
            }
        }

        public static DataSet ExecuteDataSet(string connectionString, string sql) => Run(() =>
        {
            using (var connection = new NpgsqlConnection(connectionString))
            using (var adapter = new NpgsqlDataAdapter(Command(connection, sql)))
            {
                var ds = new DataSet();
                adapter.Fill(ds);
                return ds;
            }
        });

        /// <summary>The first value the query gives; for a transaction script whose statements fail, the value the CATCH
        /// block selects once the transaction is rolled back.</summary>
        public static object ExecuteScalar(string connectionString, string sql) => Run(() =>
        {
            using (var connection = new NpgsqlConnection(connectionString))
            using (var command = Command(connection, sql))
            {
                var script = Script.Match(sql.Trim());
                try
                {
                    return command.ExecuteScalar();
                }
                catch (PostgresException) when (script.Success)
                {
                    var value = Regex.Match(script.Groups[2].Value, @"\bSELECT\s+(-?\d+)", RegexOptions.IgnoreCase);
                    return value.Success ? (object)int.Parse(value.Groups[1].Value) : null;
                }
            }
        });

        public static int ExecuteNonQuery(string connectionString, string sql) => Run(() =>
        {
            using (var connection = new NpgsqlConnection(connectionString))
            using (var command = Command(connection, sql))
                return command.ExecuteNonQuery();
        });
    }

    /// <summary>A database error as SQL Server's client raises it: its HResult is that of a SqlException.</summary>
    public sealed class SqlServerException : System.Data.Common.DbException
    {
        public SqlServerException(NpgsqlException inner) : base(inner.Message, inner)
        {
            HResult = -2146232060;
        }
    }
}
