// Stand-in for the CiaoManager hotel system API: GET /api/current_reservations/{id}/{key} answers
// the reservations kept in a JSON file; POST /api/add_charges/{id}/{key} records the charges in
// charges.json beside it. A wrong id or key, or an unknown room, answers success 0 with the error.
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    public static class CiaoManagerStandIn
    {
        public static IDisposable Start(int port, string file)
        {
            string charges = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(file)), "charges.json");
            return new HttpStandIn(port, (method, path, query, body) =>
            {
                JObject hotel = JObject.Parse(File.ReadAllText(file));
                string[] parts = path.Trim('/').Split('/');
                if (parts.Length != 4 || parts[0] != "api")
                    return Tuple.Create(404, "{\"success\":0,\"error\":\"Not found\"}");
                if (parts[2] != (string)hotel["id"] || parts[3] != (string)hotel["key"])
                    return Tuple.Create(401, "{\"success\":0,\"error\":\"Wrong hotel id or key\"}");
                if (method == "GET" && parts[1] == "current_reservations")
                    return Tuple.Create(200, hotel["reservations"].ToString(Formatting.None));
                if (method == "POST" && parts[1] == "add_charges")
                {
                    JArray recorded = File.Exists(charges) ? JArray.Parse(File.ReadAllText(charges)) : new JArray();
                    foreach (JToken charge in JArray.Parse(body))
                    {
                        string room = (string)charge["room"];
                        bool known = false;
                        foreach (JToken reservation in hotel["reservations"]) known |= (string)reservation["room"] == room;
                        if (!known) return Tuple.Create(200, JsonConvert.SerializeObject(new { success = 0, error = "Unknown room " + room }));
                        recorded.Add(charge);
                    }
                    File.WriteAllText(charges, recorded.ToString());
                    return Tuple.Create(200, "{\"success\":1}");
                }
                return Tuple.Create(404, "{\"success\":0,\"error\":\"Not found\"}");
            }, "application/json");
        }
    }
}
