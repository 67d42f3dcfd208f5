// Stands in for the Lucca HR directory (REST API v3): an HttpListener on 127.0.0.1 serving the users, departments and
// roles it is given, in Lucca's answer form ({"data": {...}} for one item, {"data": {"items": [...]}} for a list).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace Stubs.Lucca
{
    public class LuccaStandIn : IDisposable
    {
        public class User
        {
            public int Id { get; set; }
            public string FirstName { get; set; }
            public string LastName { get; set; }
            public string Login { get; set; }
            public string Mail { get; set; }
            public DateTime? DtContractStart { get; set; }
            public DateTime? DtContractEnd { get; set; }
            public int? DepartmentId { get; set; }
            public int? ManagerId { get; set; }
            public int? RoleId { get; set; }
        }

        public class Department
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public string Hierarchy { get; set; }
            public int? ParentId { get; set; }
            public int Level { get; set; }
        }

        public List<User> Users { get; } = new List<User>();
        public List<Department> Departments { get; } = new List<Department>();
        public Dictionary<int, string> Roles { get; } = new Dictionary<int, string>();

        readonly HttpListener listener = new HttpListener();

        /// <summary>Listens at the base URL (e.g. http://127.0.0.1:8081/) until disposed.</summary>
        public LuccaStandIn(string baseUrl)
        {
            listener.Prefixes.Add(baseUrl.TrimEnd('/') + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                string json = null;
                var status = 200;
                // Only the prefix of the Authorization header is checked, so any application key
                // after it passes; the real Lucca API refuses a key it does not know.
                if (!(context.Request.Headers["Authorization"] ?? "").StartsWith("lucca application="))
                {
                    status = 401;
                }
                else
                {
                    // Query parameters are ignored apart from rolePrincipal.id on users and name
                    // on roles, so fields and paging have no effect. Each answer lists every
                    // matching item with the same fixed set of fields, whatever the caller asks
                    // for.
                    json = Answer(context.Request.Url.AbsolutePath.TrimEnd('/'), context.Request.QueryString);
                    status = json == null ? 404 : 200;
                }
                var bytes = Encoding.UTF8.GetBytes(json ?? "{}");
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        string Answer(string path, System.Collections.Specialized.NameValueCollection query)
        {
            lock (Users)
            {
                if (path == "/api/v3/users")
                {
                    var users = Users.AsEnumerable();
                    if (int.TryParse(query["rolePrincipal.id"], out var roleId))
                    {
                        users = users.Where(x => x.RoleId == roleId);
                    }
                    return List(users.Select(ToJson));
                }
                if (path.StartsWith("/api/v3/users/"))
                {
                    var user = Users.FirstOrDefault(x => x.Id.ToString() == path.Substring("/api/v3/users/".Length));
                    // An id that matches no user gives null here, which Serve turns into a 404
                    // whose body is {}.
                    return user == null ? null : "{\"data\":" + ToJson(user) + "}";
                }
                if (path == "/api/v3/departments")
                {
                    return List(Departments.Select(x => "{\"id\":" + x.Id + ",\"name\":" + Str(x.Name) + ",\"hierarchy\":" + Str(x.Hierarchy)
                        + ",\"parentId\":" + (x.ParentId.HasValue ? Str(x.ParentId.ToString()) : "null") + ",\"level\":" + x.Level + "}"));
                }
                if (path == "/api/v3/roles")
                {
                    return List(Roles.Where(x => query["name"] == null || x.Value == query["name"])
                        .Select(x => "{\"id\":" + x.Key + ",\"name\":" + Str(x.Value) + "}"));
                }
                return null;
            }
        }

        string ToJson(User x)
        {
            var department = Departments.FirstOrDefault(d => d.Id == x.DepartmentId);
            return "{\"id\":" + x.Id + ",\"firstName\":" + Str(x.FirstName) + ",\"lastName\":" + Str(x.LastName) + ",\"login\":" + Str(x.Login)
                + ",\"mail\":" + Str(x.Mail) + ",\"dtContractStart\":" + Date(x.DtContractStart) + ",\"dtContractEnd\":" + Date(x.DtContractEnd)
                + ",\"department\":" + (x.DepartmentId.HasValue ? "{\"id\":" + x.DepartmentId + ",\"name\":" + Str(department?.Name) + "}" : "null")
                + ",\"manager\":" + (x.ManagerId.HasValue ? "{\"id\":" + x.ManagerId + "}" : "null") + "}";
        }

        static string List(IEnumerable<string> items) => "{\"data\":{\"items\":[" + string.Join(",", items) + "]}}";

        static string Date(DateTime? date) => date.HasValue ? "\"" + date.Value.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture) + "\"" : "null";

        static string Str(string value)
        {
            if (value == null)
            {
                return "null";
            }
            var sb = new StringBuilder("\"");
            foreach (var c in value)
            {
                if (c == '"' || c == '\\') sb.Append('\\').Append(c);
                else if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                else sb.Append(c);
            }
            return sb.Append('"').ToString();
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
