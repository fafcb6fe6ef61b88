// Stands in for Azure's HTTPS side: IoT Hub telemetry and file upload, blob storage, DPS, the IoT Central API and the model repository.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AzureStandIn
{
    public partial class Hub
    {
        const string BlobHost = "app6storage.blob.core.windows.net", DpsHost = "global.azure-devices-provisioning.net", ModelHost = "devicemodels.azure.com";
        public readonly ConcurrentDictionary<string, byte[]> Blobs = new ConcurrentDictionary<string, byte[]>();
        readonly ConcurrentDictionary<string, string> uploads = new ConcurrentDictionary<string, string>();
        readonly ConcurrentDictionary<string, string> operations = new ConcurrentDictionary<string, string>();
        readonly Dictionary<string, JObject> models = new Dictionary<string, JObject>(), templates = new Dictionary<string, JObject>();
        readonly string storageKey = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
        const string Container = "device-uploads";

        async Task StartWebAsync()
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, HttpsPort, l => l.UseHttps(cert)));
            web = builder.Build();
            web.Run(async c =>
            {
                using var ms = new MemoryStream();
                await c.Request.Body.CopyToAsync(ms);
                (int Status, JToken Body) r;
                byte[] blob = null;
                try { r = Handle(c, ms.ToArray(), out blob); }
                catch (Exception ex) when (ex is JsonException || ex is FormatException || ex is InvalidOperationException) { r = Error(400, ex.Message); }
                if (r.Status >= 400)
                    Print($"{c.Request.Method} https://{c.Request.Host}{c.Request.Path}: {r.Status} {r.Body?["message"]}");
                c.Response.StatusCode = r.Status;
                if (blob != null)
                    await c.Response.Body.WriteAsync(blob);
                else if (r.Body != null)
                {
                    c.Response.ContentType = "application/json";
                    await c.Response.WriteAsync(r.Body.ToString(Formatting.None));
                }
            });
            await web.StartAsync();
        }

        static (int, JToken) Error(int status, string message) => (status, new JObject { ["errorCode"] = status, ["message"] = message });

        static bool Is(string host, string name) => string.Equals(host, name, StringComparison.OrdinalIgnoreCase);

        (int, JToken) Handle(HttpContext c, byte[] bytes, out byte[] blob)
        {
            blob = null;
            string host = c.Request.Host.Host, path = c.Request.Path.Value ?? "/", verb = c.Request.Method, auth = c.Request.Headers.Authorization.ToString();
            var text = Encoding.UTF8.GetString(bytes);
            Match m;
            if (Is(host, HostName) && verb == "POST" && (m = Regex.Match(path, "^/devices/([^/]+)/(messages/events|files|files/notifications)/?$")).Success)
            {
                var id = m.Groups[1].Value;
                if (!Devices.TryGetValue(id, out var d))
                    return Error(404, $"device '{id}' not found");
                var error = CheckSas(auth, HostName + "/devices/" + id, d.Key);
                if (error != null)
                    return Error(401, error);
                switch (m.Groups[2].Value)
                {
                    case "messages/events":
                        var time = DateTime.TryParse(c.Request.Headers["iothub-app-iothub-creation-time-utc"], CultureInfo.InvariantCulture,
                            DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var t) ? t : DateTime.UtcNow;
                        Record(id, "telemetry", path, c.Request.Headers["dt-subject"], time, text);
                        return (204, null);
                    case "files":
                        var name = $"{id}/{JObject.Parse(text)["blobName"]}";
                        var correlationId = Guid.NewGuid().ToString();
                        uploads[correlationId] = name;
                        var se = DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeSeconds();
                        // The signed string covers only the container, blob path and expiry, and
                        // se is written as Unix seconds, unlike Azure Storage, whose SAS signature
                        // covers the permissions, version, resource and other fields and whose se
                        // is an ISO 8601 UTC time.
                        var sasToken = $"?sv=2018-03-28&sr=b&sig={WebUtility.UrlEncode(Sign(storageKey, $"{Container}/{name}\n{se}"))}&se={se}&sp=rw";
                        return (200, JObject.FromObject(new { correlationId, hostName = BlobHost, containerName = Container, blobName = name, sasToken }));
                    default:
                        var notification = JObject.Parse(text);
                        if (!uploads.TryRemove(notification["correlationId"]?.ToString() ?? "", out var uploaded))
                            return Error(400, "unknown correlationId");
                        Record(id, "file", $"https://{BlobHost}/{Container}/{uploaded}", null, DateTime.UtcNow, text);
                        return (204, null);
                }
            }
            if (Is(host, BlobHost) && path.Length > 1)
            {
                var name = path.Substring(1);
                // The sp permissions are never checked here, so a token passed as rw also allows
                // anything else; Azure Storage rejects an operation the SAS permissions do not
                // grant, such as a GET without r.
                if (!long.TryParse(c.Request.Query["se"], out var se) || se < DateTimeOffset.UtcNow.ToUnixTimeSeconds() || Sign(storageKey, name + "\n" + se) != c.Request.Query["sig"])
                    return Error(403, "AuthenticationFailed: the blob SAS does not grant " + name);
                if (verb == "PUT" && !c.Request.Headers.ContainsKey("x-ms-blob-type"))
                    return Error(400, "MissingRequiredHeader: x-ms-blob-type");
                if (verb == "PUT")
                {
                    Blobs[name] = bytes;
                    Print($"blob {name}: {bytes.Length} bytes stored");
                    return (201, null);
                }
                if (verb == "GET" && Blobs.TryGetValue(name, out blob))
                    return (200, null);
                return Error(404, "BlobNotFound");
            }
            if (Is(host, DpsHost) && ScopeId != null && (m = Regex.Match(path, "^/([^/]+)/registrations/([^/]+)/(register|operations/([^/]+))/?$")).Success && m.Groups[1].Value == ScopeId)
            {
                var id = m.Groups[2].Value;
                string key = null, error = $"no enrollment for '{id}'";
                foreach (var k in Enrollments.Where(e => e.Key == id).Select(e => e.Value).Concat(GroupKeys.Select(g => Sign(g, id))))
                    if ((error = CheckSas(auth, $"{ScopeId}/registrations/{id}", k, "registration")) == null)
                    {
                        key = k;
                        break;
                    }
                if (key == null)
                    return Error(401, error);
                if (verb == "PUT" && !m.Groups[4].Success)
                {
                    var request = JObject.Parse(text);
                    if (request["registrationId"]?.ToString() != id)
                        return Error(400, "registrationId does not match the path");
                    var payload = request["payload"]?.Type == JTokenType.String ? JToken.Parse(request["payload"].ToString()) : request["payload"];
                    var modelId = (payload as JObject)?["modelId"]?.ToString();
                    var d = Devices.GetOrAdd(id, _ => new DeviceState { Id = id });
                    d.Key = key;
                    d.ModelId = modelId ?? d.ModelId;
                    var operationId = "4.0." + Guid.NewGuid().ToString("N");
                    operations[operationId] = id;
                    Print($"DPS: {id} registered to {HostName}{(modelId == null ? "" : ", model " + modelId)}");
                    return (202, JObject.FromObject(new { operationId, status = "assigning" }));
                }
                if (verb == "GET" && m.Groups[4].Success && operations.TryGetValue(m.Groups[4].Value, out var registered) && registered == id)
                {
                    var now = DateTime.UtcNow.ToString("o");
                    return (200, JObject.FromObject(new
                    {
                        operationId = m.Groups[4].Value,
                        status = "assigned",
                        registrationState = new { registrationId = id, createdDateTimeUtc = now, assignedHub = HostName, deviceId = id, status = "assigned", substatus = "initialAssignment", lastUpdatedDateTimeUtc = now }
                    }));
                }
                return Error(404, "unknown operation");
            }
            if (CentralApp != null && Is(host, CentralApp + ".azureiotcentral.com") && path.StartsWith("/api/"))
            {
                var error = CheckSas(auth, CentralApp, CentralKey);
                if (error != null)
                    return Error(401, error);
                // The api-version query parameter is ignored here, whereas the IoT Central REST
                // API rejects requests that lack it.
                if (verb == "GET" && (m = Regex.Match(path, "^/api/devices/([^/]+)/?$")).Success)
                    return Devices.TryGetValue(m.Groups[1].Value, out var d)
                        ? (200, JObject.FromObject(new { id = d.Id, displayName = d.Id, template = TemplateOf(d)?["@id"] }))
                        : Error(404, $"device '{m.Groups[1].Value}' not found");
                if (verb == "GET" && path.TrimEnd('/') == "/api/deviceTemplates")
                    return (200, new JObject { ["value"] = new JArray(templates.Values) });
                if (verb == "GET" && (m = Regex.Match(path, "^/api/deviceTemplates/([^/]+)/?$")).Success)
                    return templates.Values.FirstOrDefault(t => t["@id"].ToString() == m.Groups[1].Value) is JObject template ? (200, template) : Error(404, "template not found");
                if (verb == "POST" && path.TrimEnd('/') == "/api/query")
                    return Query(JObject.Parse(text)["query"]?.ToString());
            }
            if (Is(host, ModelHost) && verb == "GET" && (m = Regex.Match(path.ToLowerInvariant(), @"^/(dtmi/.+)\.json$")).Success)
            {
                var model = models.Values.FirstOrDefault(o => o["@id"].ToString().ToLowerInvariant().Replace(':', '/').Replace(';', '-') == m.Groups[1].Value);
                return model == null ? Error(404, "model not found") : (200, model);
            }
            return Error(404, "no such resource");
        }

        void LoadModels(string dir)
        {
            foreach (var file in Directory.GetFiles(dir, "*.json", SearchOption.AllDirectories))
                if (JToken.Parse(File.ReadAllText(file)) is JObject o && o["@id"] != null)
                    models[o["@id"].ToString()] = o;
            var parts = models.Values.SelectMany(Components).ToList();
            foreach (var o in models.Values.Where(o => !parts.Contains(o["@id"].ToString())))
                templates[o["@id"].ToString()] = new JObject
                {
                    ["@id"] = "dtmi:app6central:" + o["@id"].ToString().Split(':').Last().ToLowerInvariant(),
                    ["@type"] = new JArray("ModelDefinition", "DeviceModel"),
                    ["displayName"] = o["displayName"],
                    ["capabilityModel"] = o
                };
        }

        static IEnumerable<string> Components(JObject model) =>
            (model["contents"] as JArray ?? new JArray()).Where(x => x["@type"]?.ToString().Contains("Component") == true).Select(x => x["schema"]?.ToString());

        JObject TemplateOf(DeviceState d) => d.ModelId != null && templates.TryGetValue(d.ModelId, out var t) ? t : null;

        // IoT Central query: SELECT [TOP n] $id|$ts|name|component.name [as alias],... FROM template [WHERE $id='x' AND WITHIN_WINDOW(PT..)]
        (int, JToken) Query(string query)
        {
            var m = Regex.Match(query ?? "", @"^\s*SELECT\s+(?:TOP\s+(\d+)\s+)?(.+?)\s+FROM\s+(\S+)(?:\s+WHERE\s+(.+?))?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            var select = m.Groups[2].Value.Split(',').Select(s => Regex.Match(s.Trim(), @"^([\w$.]+)(?:\s+as\s+(\w+))?$", RegexOptions.IgnoreCase)).ToList();
            if (!m.Success || select.Any(s => !s.Success))
                return Error(400, "query not understood: " + query);
            string deviceId = null;
            var since = DateTime.MinValue;
            foreach (var condition in Regex.Split(m.Groups[4].Value, @"\s+AND\s+", RegexOptions.IgnoreCase).Where(s => s.Trim() != ""))
            {
                Match w;
                if ((w = Regex.Match(condition, @"^\s*WITHIN_WINDOW\((\w+)\)\s*$", RegexOptions.IgnoreCase)).Success)
                    since = DateTime.UtcNow - System.Xml.XmlConvert.ToTimeSpan(w.Groups[1].Value);
                else if ((w = Regex.Match(condition, @"^\s*\$id\s*=\s*'((?:[^']|'')*)'\s*$")).Success)
                    deviceId = w.Groups[1].Value.Replace("''", "'");
                else
                    return Error(400, "condition not understood: " + condition);
            }
            if (!templates.Values.Any(t => t["@id"].ToString() == m.Groups[3].Value))
                return Error(404, "template not found: " + m.Groups[3].Value);
            List<Message> found;
            lock (Messages)
                found = Messages.Where(x => x.Kind == "telemetry" && x.Time >= since && (deviceId == null || x.DeviceId == deviceId)
                    && TemplateOf(Devices[x.DeviceId])?["@id"].ToString() == m.Groups[3].Value).OrderByDescending(x => x.Time).ToList();
            var rows = new JArray();
            foreach (var message in found.Where(x => x.Body.TrimStart().StartsWith("{")))
            {
                var body = JObject.Parse(message.Body);
                var row = new JObject();
                bool wanted = false, any = false;
                foreach (var s in select)
                {
                    var name = s.Groups[1].Value;
                    var alias = s.Groups[2].Success ? s.Groups[2].Value : name;
                    if (name == "$id")
                        row[alias] = message.DeviceId;
                    else if (name == "$ts")
                        row[alias] = message.Time;
                    else
                    {
                        wanted = true;
                        var dot = name.IndexOf('.');
                        if ((message.Component ?? "") == (dot < 0 ? "" : name.Substring(0, dot)) && body[name.Substring(dot + 1)] is JToken value)
                        {
                            row[alias] = value;
                            any = true;
                        }
                    }
                }
                if (any || !wanted)
                    rows.Add(row);
                if (m.Groups[1].Success && rows.Count == int.Parse(m.Groups[1].Value))
                    break;
            }
            return (200, new JObject { ["results"] = rows });
        }
    }
}
