/*
 * Reads users, roles and departments from a remote HR directory over HTTP GET and maps the JSON
 * answers onto plain objects. Each public method builds a path and query, Get sends it with the
 * application key and parses the body, and GetItems pulls the item array out of list answers. The
 * client keeps only its base URL and key and opens a new WebClient for each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;
using SeedworkInfrastructure.Lucca.Object;

namespace SeedworkInfrastructure.Lucca
{
    /// <summary>
    /// Client of the Lucca HR directory REST API (v3) at a base URL, authenticated by an application key.
    /// Answers have the form {"data": {...}} for one item and {"data": {"items": [...]}} for a list.
    /// </summary>
    public class LuccaApi
    {
        /// <summary>
        /// Requested on every user call, so each user comes back with the same fields filled.
        /// </summary>
        const string UserFields = "id,firstName,lastName,login,mail,dtContractStart,dtContractEnd,department.id,department.name,manager.id";

        readonly string baseUrl;
        readonly string apiKey;

        public LuccaApi(string baseUrl, string apiKey)
        {
            // Trailing slashes are cut because every path starts with one, so a base ending in a
            // slash would give a double slash before the path; a null base becomes empty.
            this.baseUrl = (baseUrl ?? string.Empty).TrimEnd('/');
            this.apiKey = apiKey;
        }

        public List<LuccaUser> GetUsers()
        {
            return GetItems<LuccaUser>("/api/v3/users?fields=" + UserFields);
        }

        public LuccaUser GetUserById(int id)
        {
            // A missing data member gives null; an HTTP error status makes DownloadString throw a
            // WebException.
            return Get("/api/v3/users/" + id + "?fields=" + UserFields)["data"]?.ToObject<LuccaUser>();
        }

        public List<LuccaUser> GetUsersByRoleId(int roleId)
        {
            return GetItems<LuccaUser>("/api/v3/users?rolePrincipal.id=" + roleId + "&fields=" + UserFields);
        }

        public Role GetRoleByName(string name)
        {
            // The name is escaped for the query string; when several roles match, only the first
            // is returned, and none gives null.
            return GetItems<Role>("/api/v3/roles?name=" + Uri.EscapeDataString(name) + "&fields=id,name").FirstOrDefault();
        }

        public List<Department> GetDepartments()
        {
            return GetItems<Department>("/api/v3/departments?fields=id,name,hierarchy,parentId,level");
        }

        List<T> GetItems<T>(string pathAndQuery)
        {
            // A missing data or items member gives an empty list instead of null.
            var items = Get(pathAndQuery)["data"]?["items"] as JArray;
            return items == null ? new List<T>() : items.ToObject<List<T>>();
        }

        JObject Get(string pathAndQuery)
        {
            using (var client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                client.Headers[HttpRequestHeader.Authorization] = "lucca application=" + apiKey;
                client.Headers[HttpRequestHeader.Accept] = "application/json";
                return JObject.Parse(client.DownloadString(baseUrl + pathAndQuery));
            }
        }
    }
}
