/*
 * Sorts incoming MQTT messages into three serialisable maps, Twin, Methods and Messages, each
 * keyed by a group Header and holding its Commands newest first. ForwardMessage reads the topic to
 * pick a map and a group, creates the group if it is missing, and inserts a Command with the
 * received message and a prepared reply. Replies are built from the current device's component
 * properties, so the Device setter should run before twin messages arrive. The same setter marks
 * the two fixed twin groups with a Model when matching property JSON exists. Clear with a map
 * argument keeps only groups that have a Model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

using System.Net;
using Android.Widget;
using Android.Content;
using Android.App;

namespace App6
{
    using Java.Security;

    public class Subscribers : IForwardMessage
    {
        private Device _device = null;
        /// <summary>
        /// Every read of RequestId increments this first, so the first read returns 1 and after a
        /// set to 5 the next read returns 6; serialising the object also reads it.
        /// </summary>
        private int _requestId = 0;
        [JsonProperty]
        public int RequestId { get => Interlocked.Increment(ref _requestId); set => _requestId = value; }

        [JsonProperty]
        [JsonConverter(typeof(CustomDictionaryConverter<Header, List<Command>>))]
        public Dictionary<Header, List<Command>> Twin { get; set; }

        [JsonProperty]
        [JsonConverter(typeof(CustomDictionaryConverter<Header, List<Command>>))]
        public Dictionary<Header, List<Command>> Methods { get; set; }

        [JsonProperty]
        [JsonConverter(typeof(CustomDictionaryConverter<Header, List<Command>>))]
        public Dictionary<Header, List<Command>> Messages { get; set; }

        public Subscribers()
        {
            Methods = new Dictionary<Header, List<Command>>();
            Messages = new Dictionary<Header, List<Command>>();
            InitTwin();
        }

        public void InitTwin()
        {
            // The two fixed twin groups are later found by these exact Names, both by the Device
            // setter and by ForwardMessage.
            Twin = new Dictionary<Header, List<Command>>
            {
                { new Header { Category = "TwinDesired", Name = "/PATCH/properties/desired/#", Image = Resource.Drawable.baseline_settings_remote_24, Selected = true }, new List<Command>() },
                { new Header { Category = "Twin", Name = "/res/#", Image = Resource.Drawable.baseline_sync_24, Selected = false }, new List<Command>() },
            };
        }

        public Device Device
        {
            set
            {
                _device = value;

                // A null device or component sets both Models to null below.
                var component = _device?.ModelInfo?.SelectedComponent;

                // FirstOrDefault on the pairs gives a default pair whose Key is null when no group
                // matches, hence the null check.
                var desiredHeader = Twin.Where(k => k.Key.Name.StartsWith("/PATCH/properties/desired/")).FirstOrDefault().Key;
                // The Model is set only when the component's writeable properties form a non-empty
                // JSON object, which keeps this group through Clear(Twin).
                if (desiredHeader != null)
                    desiredHeader.Model = !string.IsNullOrEmpty(component?.WriteableProperties) && component.WriteableProperties.IsJsonAndNotEmpty() ? "WriteableProperties" : null;

                var resHeader = Twin.Where(k => k.Key.Name.StartsWith("/res/")).FirstOrDefault().Key;
                if (resHeader != null)
                    resHeader.Model = !string.IsNullOrEmpty(component?.ReadOnlyProperties) && component.ReadOnlyProperties.IsJsonAndNotEmpty() ? "ReadOnlyProperties" : null;
            }
        }

        public void Clear(Dictionary<Header, List<Command>> subscriber = null)
        {
            if (subscriber == null)
            {
                // Clearing everything also removes the fixed twin groups; InitTwin has to run
                // again before they reappear.
                Methods.Clear();
                Messages.Clear();
                Twin.Clear();
            }
            else
            {
                // Every group is emptied first, then only the groups without a Model are dropped.
                foreach (var item in subscriber.Values)
                    item.Clear();

                // ToList copies the keys first, because removing from a dictionary while
                // enumerating it throws.
                foreach (var key in subscriber.Where(k => string.IsNullOrEmpty(k.Key.Model)).Select(s => s.Key).ToList())
                    subscriber.Remove(key);
            }
        }

        public SubscriberType ForwardMessage(string jsontext)
        {
            // Newtonsoft reads the Base64 string in "message" into the byte array; timestamp is
            // kept as text.
            var obj = JsonConvert.DeserializeAnonymousType(jsontext, new { timestamp = "", topic = "", message = new byte[0], dupFlag = false, qosLevel = 0, retain = false },
                new JsonSerializerSettings
                {
                    DateParseHandling = DateParseHandling.DateTime,
                    DateFormatString = "yyyy-MM-ddTHH:MM:ss.fff"
                });

            // The int qosLevel is cast to a byte, so only its low 8 bits are kept.
            return ForwardMessage(obj.timestamp, obj.topic, obj.message, obj.dupFlag, (byte)obj.qosLevel, obj.retain);
        }

        public SubscriberType ForwardMessage(string timestamp, string topic, byte[] message, bool dupFlag, byte qosLevel, bool retain)
        {
            topic = WebUtility.UrlDecode(topic);

            var header = $"Topic: {topic}\nDupFlag: {dupFlag}, QosLevel: {qosLevel}, Retain: {retain}";
            // An empty payload is treated as "{}", and a JSON object body is re-indented.
            var text = message.Length > 0 ? System.Text.Encoding.UTF8.GetString(message) : "{}";
            var body = text.IsJsonValid() ? JObject.Parse(text)?.ToString() : text;

            // Splits off the query: "$iothub/twin/res/200/?$rid=3" gives ["$iothub/twin/res/200/",
            // "$rid=3"]; with no '?' the last token is the whole topic, which is then used in the
            // Command name.
            var tokens = topic.Split('?', 2, StringSplitOptions.RemoveEmptyEntries);

            if (topic.StartsWith("$iothub/twin/res/"))
            {
                // The group is rebuilt here if Clear removed it, so a response always has a place
                // to go.
                var header2 = Twin.Keys.Where(k => k.Name == "/res/#").FirstOrDefault();
                if (header2 == null)
                {
                    header2 = new Header { Category = "Twin", Name = "/res/#", Image = Resource.Drawable.baseline_sync_24, Selected = false };
                    Twin.Add(header2, new List<Command>());
                }

                // The reply is a reported-properties patch built from the component's read-only
                // properties; reading RequestId here uses up one request id.
                var command = new Command
                {
                    Category = "Twin",
                    Name = $"[{timestamp}] {tokens.LastOrDefault()}",
                    Image = Resource.Drawable.baseline_check_24,
                    Subscriber = new Msg { Body = body, Topic = topic, Header = header },
                    Publisher = new Msg
                    {
                        Body = PnP.UpdateValues(JToken.Parse(_device?.ModelInfo?.SelectedComponent?.ReadOnlyProperties ?? "{}")).ToString(Formatting.Indented),
                        Topic = $"$iothub/twin/PATCH/properties/reported/?$rid={RequestId}"
                    }
                };

                // New commands go to index 0 so each list stays newest first.
                if (Twin[header2].Count == 0) Twin[header2].Add(command);
                else Twin[header2].Insert(0, command);

                return SubscriberType.Twin;
            }
            else if (topic.StartsWith("$iothub/twin/PATCH/properties/desired/"))
            {
                var header2 = Twin.Keys.Where(k => k.Name == "/PATCH/properties/desired/#").FirstOrDefault();
                if (header2 == null)
                {
                    header2 = new Header { Category = "TwinDesired", Name = "/PATCH/properties/desired/#", Image = Resource.Drawable.baseline_settings_remote_24 };
                    Twin.Add(header2, new List<Command>());
                }

                var command = new Command
                {
                    Category = "TwinPatch",
                    Name = $"[{timestamp}] {tokens.LastOrDefault()}",
                    Image = Resource.Drawable.baseline_check_24,
                    Subscriber = new Msg { Body = body, Topic = topic, Header = header },
                    Publisher = new Msg
                    {
                        Body = PnP.UpdateValues(JToken.Parse(_device?.ModelInfo?.SelectedComponent?.WriteableProperties ?? "{}")).ToString(Newtonsoft.Json.Formatting.Indented),
                        Topic = $"$iothub/twin/PATCH/properties/reported/?$rid={RequestId}"
                    }
                };

                if (Twin[header2].Count == 0) Twin[header2].Add(command);
                else Twin[header2].Insert(0, command);

                return SubscriberType.Twin;
            }
            else if (topic.StartsWith("$iothub/methods/POST/"))
            {
                //$iothub/methods/POST/MethodA/?$rid=8
                int.TryParse(topic.Split('?', 2, StringSplitOptions.RemoveEmptyEntries).LastOrDefault()
                    .Split('&', StringSplitOptions.RemoveEmptyEntries).Where(i => i.StartsWith("$rid=")).FirstOrDefault()
                    ?.Replace("$rid=", "") ?? "0", out int requestId);

                // "$iothub/methods/POST/MethodA/" becomes "/MethodA/" and then "MethodA", one
                // group per method name.
                var methodName = tokens.FirstOrDefault().Replace("$iothub/methods/POST", "").Trim('/');
                var header2 = Methods.Keys.Where(k => k.Name == methodName).FirstOrDefault();
                if (header2 == null)
                {
                    header2 = new Header { Category = "Methods", Name = methodName, Image = Resource.Drawable.baseline_input_24 };
                    Methods.Add(header2, new List<Command>());
                }

                var command = new Command
                {
                    Category = "Methods",
                    Name = $"[{timestamp}] {tokens.LastOrDefault()}",
                    Image = Resource.Drawable.baseline_check_24,
                    ImageState = Resource.Drawable.baseline_error_24,
                    Subscriber = new Msg { Body = body, Topic = topic, Header = header },
                    Publisher = new Msg
                    {
                        Body = PnP.UpdateValues(JToken.Parse((string)header2.Tag ?? "{}")).ToString(Newtonsoft.Json.Formatting.Indented),
                        Topic = $"$iothub/methods/res/200/?$rid={requestId}"
                    }
                };

                if (Methods[header2].Count == 0) Methods[header2].Add(command);
                else Methods[header2].Insert(0, command);

                return SubscriberType.Methods;
            }
            else if (topic.StartsWith("devices/") && topic.IndexOf("/messages/devicebound/") > 0)
            {
                // For "devices/d1/messages/devicebound/$.mid=5&method-name=X" this gives
                // ["$.mid=5", "method-name=X"], so group X and command name "[timestamp] mid=5".
                var tokens2 = topic.Split("/messages/devicebound/", StringSplitOptions.None)
                    .LastOrDefault().Split("&", StringSplitOptions.None).ToList();

                // Messages without a method-name pair are grouped under "*".
                var methodName = (tokens2.Find(i => i.StartsWith("method-name")) ?? "*").Replace("method-name=", "");
                var header2 = Messages.Keys.Where(k => k.Name == methodName).FirstOrDefault();
                if (header2 == null)
                {
                    header2 = new Header { Category = "Messages", Name = methodName, Image = Resource.Drawable.baseline_message_24 };
                    Messages.Add(header2, new List<Command>());
                }
                var command = new Command
                {
                    Category = "Messages",
                    Name = $"[{timestamp}] {(tokens2.Find(i => i.StartsWith("$.mid")) ?? "").TrimStart('$', '.')}",
                    Image = Resource.Drawable.baseline_mark_chat_read_24,
                    Subscriber = new Msg { Body = body, Topic = topic, Header = header },
                    Publisher = new Msg()
                };

                if (Messages[header2].Count == 0) Messages[header2].Add(command);
                else Messages[header2].Insert(0, command);

                return SubscriberType.Messages;
            }

            // Other topics are not stored anywhere.
            return SubscriberType.None;
        }
    }
}
