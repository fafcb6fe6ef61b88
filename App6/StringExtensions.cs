/*
 * String helpers for spotting, checking and reshaping JSON text, reading URL queries and parsing
 * SAS tokens. Most parse with Newtonsoft's JObject, which accepts only objects, so a top-level
 * array counts as invalid there. The parsing helpers catch all failures and fall back to false,
 * null, the input text or a given default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System.Net;
using Uri = System.Uri;

namespace App6
{
    public static class StringExtensions
    {
        public static string JsonFormatting(this string text, Formatting formatting = Formatting.Indented)
        {
            try
            {
                // An array or bad JSON throws inside JObject.Parse and the text comes back as it
                // was.
                return JObject.Parse(text).ToString(formatting);
            }
            catch
            {
                return text;
            }
        }

        public static bool IsJson(this string text)
        {
            if (string.IsNullOrEmpty(text)) return false;

            // Checks only the outer brackets after trimming, without parsing, so "{oops}" also
            // passes.
            var t = text.Trim('\t', '\r', '\n', ' ');
            return (t.StartsWith("{") && t.EndsWith("}")) || (t.StartsWith("[") && t.EndsWith("]"));
        }

        public static bool IsJsonValid(this string text)
        {
            try
            {
                // Succeeds only for a JSON object; "[1]" or "5" throw here and give false.
                JObject.Parse(text);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static bool IsJArrayValid(this string text)
        {
            try
            {
                return JToken.Parse(text).Type == JTokenType.Array;
            }
            catch
            {
                return false;
            }
        }

        public static bool IsJsonAndNotEmpty(this string text)
        {
            try
            {
                // "{}" is valid but has no values, so it gives false.
                return text.IsJson() && JObject.Parse(text).HasValues;
            }
            catch
            {
                return false;
            }
        }

        public static string RemoveNewLineAndWhitespaces(this string text)
            => Regex.Replace(text, @"\s+", string.Empty);

        public static bool IsXml(this string text)
        {
            var t = text.Trim('\t', '\r', '\n', ' ');
            return (t.StartsWith("<") && t.EndsWith(">"));
        }

        public static string IfNullOrEmptyThenDefault(this string text, string defaultText)
            => string.IsNullOrEmpty(text) ? defaultText : text;

        public static bool IsUrlValid(this string text, out Uri uriResult)
             => Uri.TryCreate(text, UriKind.Absolute, out uriResult)
             && (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps);

        public static string ConvertToString(this string text)
        {
            try
            {
                // Text that is not Base64, or that decodes to something other than a non-empty
                // JSON object, comes back unchanged.
                var base64EncodedData = Convert.FromBase64String(text);
                var str = System.Text.Encoding.UTF8.GetString(base64EncodedData);
                return str.IsJsonAndNotEmpty()
                    ? JObject.Parse(str).ToString(Formatting.Indented)
                    : text;
            }
            catch (Exception)
            {
                return text;
            }
        }

        public static string UrlDecode(this string text)
          => WebUtility.UrlDecode(text);

        public static Dictionary<string, string> ToUriQueryParams(this string text)
        {
            if (text != null && IsUrlValid(text, out var uri))
                return uri.Query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries)
                    .Select(q => q.Split('=', StringSplitOptions.None))
                    .ToDictionary(k => k[0], v => v[1]);
            else
                return null;
        }

        public static string WrappToObject(this string jsontext, string propName, string defaultText = null)
        {
            // Strips the outer braces and nests the members under propName with a "__t":"c"
            // marker, e.g. {"a":1} with "p" becomes {"p":{"__t":"c","a":1}}.
            if (jsontext.IsJsonAndNotEmpty())
                return JToken.Parse($@"{{""{propName}"":{{""__t"":""c"", {jsontext.Trim()[1..^1]}}}}}").ToString(Formatting.Indented);
            else
                return defaultText;
        }

        public static string RespondMethodToProperty(this string jsontext, string methodName, string defaultText = null)
        {
            if (jsontext.IsJsonValid())
            {
                // "cmd" gives one token and {"cmd": json}; "comp*cmd" gives two and
                // {"comp":{"__t":"c","cmd": json}}; an empty name or "*" gives none and the
                // default.
                var tokens = methodName.Split("*", 2, StringSplitOptions.RemoveEmptyEntries);
                if (tokens.Count() == 1)
                    return JToken.Parse($@"{{""{tokens[0]}"":{jsontext.Trim()} }}").ToString(Formatting.Indented);
                else if (tokens.Count() == 2)
                    return JToken.Parse($@"{{""{tokens[0]}"":{{""__t"":""c"",""{tokens[1]}"":{jsontext.Trim()} }} }}").ToString(Formatting.Indented);
                else
                    return defaultText;
            }
            else
                return defaultText;
        }

        public static string WritablePropertiesWrapper(this string jsontext)
        {
            try
            {
                var newjToken = new JObject();
                foreach (var one in JObject.Parse(jsontext))
                {
                    // Each top-level property p: v becomes p: {value: v, ac: 200, av: 1, ad:
                    // "sample"}.
                    var jToken = JObject.Parse(JsonConvert.SerializeObject(new { value = one.Value, ac = 200, av = 1, ad = "sample" }));
                    newjToken.Add(one.Key, jToken);
                }
                return newjToken.ToString();
            }
            catch
            {
                return null;
            }
        }

        public static bool IsSaSTokenValid(this String text, out string hostname)
        {
            // Takes the part after the first space and reads its &-separated key=value pairs
            // case-insensitively; keys that appear more than once are dropped.
            var parms = text.Split(' ', 2, StringSplitOptions.None)
                .LastOrDefault().Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => s.Split(new char[] { '=' }, 2)).Where(x => x.Length == 2).GroupBy(x => x[0].Trim(), StringComparer.OrdinalIgnoreCase).Where(g => g.Count() == 1)
                .ToDictionary(g => g.Key, g => g.Single()[1].Trim(), StringComparer.OrdinalIgnoreCase);

            // The sr value is handed out even when the token as a whole fails the check.
            hostname = parms.ContainsKey("sr") ? parms["sr"] : null;

            // Needs the "SharedAccessSignature" prefix and all four of sr, sig, skn and se.
            return text.StartsWith("SharedAccessSignature") &&
                parms.ContainsKey("sr") && parms.ContainsKey("sig") && parms.ContainsKey("skn") && parms.ContainsKey("se");
        }
    }
}
