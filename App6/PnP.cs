/*
 * Builds sample JSON for IoT Plug and Play devices from DTDL models. GetFromModel downloads the
 * root model from a model repository and sorts its contents with ReadContents. It then fetches or
 * inlines each component's model and sorts that the same way. Placeholder turns each schema into a
 * JSON shape whose leaves are strings such as "$double", and UpdateValues later swaps those
 * strings for random or current-time values. Network calls block and any failure propagates to the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace App6
{
    public static class PnP
    {
        /// <summary>
        /// Accepts ids such as dtmi:com:example:Thermostat;1. Each colon-separated segment starts
        /// with a letter and does not end with an underscore, and the version has 1 to 9 digits
        /// with no leading zero. Null returns false.
        /// </summary>
        public static bool IsValidModelId(string modelId)
            => modelId != null && Regex.IsMatch(modelId, "^dtmi:[A-Za-z](?:[A-Za-z0-9_]*[A-Za-z0-9])?(?::[A-Za-z](?:[A-Za-z0-9_]*[A-Za-z0-9])?)*;[1-9][0-9]{0,8}$");

        /// <summary>
        /// Visits every string value in the token, or the token alone if it is a single value, and
        /// replaces known placeholders, ignoring case. Other strings are left alone. The token is
        /// changed in place and returned, so {"t":"$integer"} becomes, for example, {"t":37}.
        /// </summary>
        public static JToken UpdateValues(JToken token, Random random = null)
        {
            // Passing a seeded Random gives repeatable output; otherwise each call makes a fresh
            // one.
            random = random ?? new Random();
            foreach (var value in (token is JContainer container ? container.Descendants() : new[] { token }).OfType<JValue>().Where(v => v.Type == JTokenType.String))
            {
                switch (((string)value).ToLowerInvariant())
                {
                    case "$double": case "$float": value.Value = Math.Round(random.NextDouble(0, 100), 2); break;
                    // Next(0, 100) yields 0 to 99, cast to long so the JSON value is an integer.
                    case "$integer": case "$long": value.Value = (long)random.Next(0, 100); break;
                    case "$boolean": value.Value = random.Next(2) == 1; break;
                    case "$string": value.Value = "text" + random.Next(0, 100); break;
                    case "$datetime": value.Value = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ"); break;
                    case "$date": value.Value = DateTime.UtcNow.ToString("yyyy-MM-dd"); break;
                    case "$time": value.Value = DateTime.UtcNow.ToString("HH:mm:ss"); break;
                    // XmlConvert writes an ISO 8601 duration, for example 312 seconds becomes
                    // PT5M12S.
                    case "$duration": value.Value = System.Xml.XmlConvert.ToString(TimeSpan.FromSeconds(random.Next(1, 3600))); break;
                }
            }
            return token;
        }

        /// <summary>
        /// A null response yields an empty object; otherwise the result is the placeholder shape of
        /// its schema.
        /// </summary>
        public static JToken CreateResponsePayload(JObject response)
            => response == null ? new JObject() : Placeholder(response["schema"]);

        public static string GetFromModel(string modelId, out string displayName, out NameValueCollection commands, out NameValueCollection keysProps,
            out NameValueCollection writableProps, out Dictionary<string, List<string>> dicOfComponents, string repository = null)
        {
            // Trimming the trailing slash keeps the joined URL to a single '/'.
            repository = (repository ?? "https://devicemodels.azure.com").TrimEnd('/');
            var model = GetModel(modelId, repository);
            var name = model["displayName"];
            // displayName may be a localized map such as {"en":"Thermostat"}; in that case the
            // first entry's value is used.
            displayName = (string)(name is JObject ? name.First?.First : name);
            commands = new NameValueCollection();
            keysProps = new NameValueCollection();
            writableProps = new NameValueCollection();
            dicOfComponents = new Dictionary<string, List<string>>();

            var contents = model.ToObject<Schema>();
            var (telemetry, writable, readOnly) = ReadContents(contents, "", commands, keysProps, writableProps);
            // A component's schema is either an inline object or a model id string that is fetched
            // separately. A repeated component name makes Add throw.
            foreach (var component in (contents.Contents ?? new Content[0]).Where(c => IsType(c.type, "Component")))
            {
                var schema = component.Schema as JObject ?? GetModel(component.Schema.ToString(), repository);
                var (t, w, r) = ReadContents(schema.ToObject<Schema>(), component.Name, commands, keysProps, writableProps);
                dicOfComponents.Add(component.Name, new List<string> { (string)schema["@id"], t, w, r });
            }
            return telemetry;
        }

        static JObject GetModel(string modelId, string repository)
        {
            using (var http = new HttpClient())
            {
                // Maps dtmi:com:example:Thermostat;1 to
                // {repository}/dtmi/com/example/thermostat-1.json, blocking until the download
                // finishes.
                return JObject.Parse(http.GetStringAsync($"{repository}/{modelId.ToLowerInvariant().Replace(':', '/').Replace(';', '-')}.json").GetAwaiter().GetResult());
            }
        }

        /// <summary>
        /// Telemetry and properties become placeholder objects, with properties split by their
        /// Writable flag. Commands are appended whole as JSON, keyed by name or by component*name.
        /// Each call adds exactly one entry to keysProps and one to writableProps.
        /// </summary>
        static (string telemetry, string writable, string readOnly) ReadContents(Schema model, string componentName, NameValueCollection commands,
            NameValueCollection keysProps, NameValueCollection writableProps)
        {
            JObject telemetry = new JObject(), writable = new JObject(), readOnly = new JObject();
            var prefix = string.IsNullOrEmpty(componentName) ? "" : componentName + ": ";
            foreach (var content in model.Contents ?? new Content[0])
            {
                if (IsType(content.type, "Telemetry"))
                    telemetry[content.Name] = Placeholder(JToken.FromObject(content.Schema));
                else if (IsType(content.type, "Property"))
                    (content.Writable ? writable : readOnly)[content.Name] = Placeholder(JToken.FromObject(content.Schema));
                else if (IsType(content.type, "Command"))
                    commands.Add(string.IsNullOrEmpty(componentName) ? content.Name : componentName + "*" + content.Name, JsonConvert.SerializeObject(content));
            }
            // For component "c1" with read-only a and writable b, the key is "c1: a, b"; the value
            // holds only the read-only JSON.
            keysProps.Add(prefix + string.Join(", ", readOnly.Properties().Concat(writable.Properties()).Select(p => p.Name)), readOnly.ToString(Formatting.Indented));
            writableProps.Add(prefix + string.Join(", ", writable.Properties().Select(p => p.Name)), writable.ToString(Formatting.Indented));
            return (telemetry.ToString(Formatting.Indented), writable.ToString(Formatting.Indented), readOnly.ToString(Formatting.Indented));
        }

        static JToken Placeholder(JToken schema)
        {
            if (schema is JObject obj)
            {
                if (IsType(obj["@type"], "Object"))
                    return new JObject(obj["fields"].Select(f => new JProperty((string)f["name"], Placeholder(f["schema"]))));
                if (IsType(obj["@type"], "Enum"))
                    return obj["enumValues"].First()["enumValue"];
                if (IsType(obj["@type"], "Array"))
                    return new JArray(Placeholder(obj["elementSchema"]));
                if (IsType(obj["@type"], "Map"))
                    return new JObject(new JProperty((string)obj["mapKey"]["name"], Placeholder(obj["mapValue"]["schema"])));
            }
            return "$" + (string)(schema is JObject ? schema["@type"] : schema);
        }

        static bool IsType(object type, string name)
            => type is JArray array ? array.Any(t => (string)t == name) : type?.ToString() == name;
    }
}
