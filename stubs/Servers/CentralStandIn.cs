// Stand-in for the central manager server of a chain of stores. Per store (folder/<store>):
//   POST /api/stores/{store}/files/{name}?email=..   stores the JSON file the store sends
//   POST /api/stores/{store}/completed?email=..      records that the store's upload is complete
//   GET  /api/stores/{store}/import?email=..         serves import.json, the items and prices the store imports
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace StandIns
{
    public static class CentralStandIn
    {
        public static IDisposable Start(int port, string folder)
        {
            return new HttpStandIn(port, (method, path, query, body) =>
            {
                Match route = Regex.Match(path, @"^/api/stores/(\w+)/(files/([\w.-]+)|completed|import)$");
                if (!route.Success || string.IsNullOrEmpty(query["email"]))
                    return Tuple.Create(404, "{\"code\":1,\"description\":\"Unknown request\"}");
                string store = Path.Combine(folder, route.Groups[1].Value);
                Directory.CreateDirectory(store);
                if (method == "POST" && route.Groups[3].Success)
                {
                    File.WriteAllText(Path.Combine(store, route.Groups[3].Value), body);
                    return Tuple.Create(200, "{\"code\":0,\"description\":\"File " + route.Groups[3].Value + " stored\"}");
                }
                if (method == "POST" && route.Groups[2].Value == "completed")
                {
                    File.WriteAllText(Path.Combine(store, "completed.txt"), query["email"] + " " + DateTime.Now.ToString("s"));
                    return Tuple.Create(200, "{\"code\":0,\"description\":\"Upload completed\"}");
                }
                if (method == "GET" && route.Groups[2].Value == "import")
                {
                    string import = Path.Combine(store, "import.json");
                    return Tuple.Create(200, File.Exists(import) ? File.ReadAllText(import) : "[]");
                }
                return Tuple.Create(405, "{\"code\":1,\"description\":\"Method not allowed\"}");
            }, "application/json");
        }
    }
}
