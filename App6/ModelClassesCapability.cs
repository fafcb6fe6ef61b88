/*
 * Newtonsoft.Json data classes for a JSON capability model document, nested as model → implemented
 * entries → schema → content items. Keys starting with "@" are mapped explicitly, and JSON-LD
 * style values that may be either a string or an array are kept as Object.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace App6
{
    [JsonObject("CapabilityModel")]
    public class CapabilityModel
    {
        [JsonProperty("@id")]
        public string Id;
        /// <summary>
        /// Typed as Object so either a string or an array deserializes; Newtonsoft yields a
        /// primitive value for a string and a JArray for an array.
        /// </summary>
        [JsonProperty("@type")]
        public Object type;
        [JsonProperty("@context")]
        public Object Context;
        /// <summary>
        /// Without a JsonProperty attribute this binds by member name, which Newtonsoft matches
        /// case-insensitively, such as "implements".
        /// </summary>
        public Implement[] Implements;
    }

    [JsonObject("implement")]
    public class Implement
    {
        [JsonProperty("@id")]
        public string Id;
        [JsonProperty("@type")]
        public Object type;
        [JsonProperty("name")]
        public string Name;
        public Schema Schema;
    }

    [JsonObject("schema")]
    public class Schema
    {
        [JsonProperty("@id")]
        public string Id;
        [JsonProperty("@type")]
        public Object type;
        public Content[] Contents ;
        [JsonProperty("schemas")]
        public Object Schemas ;
    }

    [JsonObject("content")]
    public class Content
    {
        [JsonProperty("@id")]
        public string Id;
        [JsonProperty("@type")]
        public Object type;
        [JsonProperty("name")]
        public string Name;
        [JsonProperty("schema")]
        public Object Schema;
        [JsonProperty("request")]
        public JObject Request;
        [JsonProperty("response")]
        public JObject Response;
        /// <summary>
        /// Non-nullable, so a content item without this key stays false, as does Writable.
        /// </summary>
        [JsonProperty("durable")]
        public Boolean Durable;
        [JsonProperty("commandType")]
        public String CommandType;
        [JsonProperty("writable")]
        public Boolean Writable;

    }





}
