/*
 * Unit tests for App6's device-side IoT code, run without the UI. They cover SAS tokens and MQTT
 * credentials built from a connection string, recognising connection strings, sorting incoming
 * MQTT topics into Subscribers and round-tripping Subscribers through JSON, reading DTDL models
 * through PnP from a local HTTP repository, and MqttConnection against a local TLS MQTTnet broker.
 * Network tests take a loopback port from FreePort and serve their own content. MqttConnection
 * reports through static events and a static IsConnected, so the TLS test attaches its handlers
 * before starting and detaches them in finally.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MQTTnet;
using MQTTnet.Protocol;
using MQTTnet.Server;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MqttClient = uPLibrary.Networking.M2Mqtt.MqttClient;
using uPLibrary.Networking.M2Mqtt.Messages;
using Xunit;

namespace App6.Tests
{
    /// <summary>
    /// Each fact builds its own fixtures; only the two constants below are shared between facts.
    /// </summary>
    public class IoTCoreTests
    {
        /// <summary>
        /// Base64 device key shared by the connection string and by the reference HMAC checks,
        /// which decode it with Convert.FromBase64String to recompute signatures independently of
        /// SharedAccessSignatureBuilder.
        /// </summary>
        const string Key = "c2VjcmV0LWRldmljZS1rZXktMDEyMzQ1Njc4OQ==";
        /// <summary>
        /// The parsing tests expect this string to split back into exactly this host name, device
        /// id and key.
        /// </summary>
        const string ConnectionString = "HostName=app6-hub.azure-devices.net;DeviceId=dev1;SharedAccessKey=" + Key;

        /// <summary>
        /// Binding port 0 makes the OS pick an unused loopback port. The listener is stopped
        /// straight away so the caller can bind that port itself.
        /// </summary>
        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Reference HMAC-SHA256 over the UTF-8 bytes of the text, returned as base64, so expected
        /// signatures never come from the code under test.
        /// </summary>
        static string Hmac(byte[] key, string text)
        {
            using (var hmac = new HMACSHA256(key))
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(text)));
        }

        [Fact]
        public void SasTokenAndMqttInfoFromConnectionString()
        {
            // Returns a four-part tuple: the host name, the device id, the MQTT user name and the
            // SAS token used as the MQTT password.
            var (hostname, deviceId, username, sasToken) = SharedAccessSignatureBuilder.GetMqttInfoFromConnectionString(ConnectionString);
            Assert.Equal("app6-hub.azure-devices.net", hostname);
            Assert.Equal("dev1", deviceId);
            // The user name is host, device id and api-version query joined in the IoT Hub MQTT
            // form, with the trailing slash before the query.
            Assert.Equal("app6-hub.azure-devices.net/dev1/?api-version=2021-04-12", username);

            Assert.StartsWith("SharedAccessSignature ", sasToken);
            // Strip the prefix, split the fields on '&', then split each field on its first '='
            // only, so any '=' later in a value stays in that value.
            var parms = sasToken.Substring("SharedAccessSignature ".Length).Split('&').Select(p => p.Split('=', 2)).ToDictionary(p => p[0], p => p[1]);
            // The resource is host/devices/deviceId, kept URL-encoded inside the token.
            Assert.Equal(WebUtility.UrlEncode("app6-hub.azure-devices.net/devices/dev1"), parms["sr"]);
            // A token signed with a device key carries no skn policy name.
            Assert.False(parms.ContainsKey("skn"));
            // The expiry must lie 24 hours ahead, within a 60-second tolerance. For example, se
            // minus now must fall in 86340 to 86400 seconds, which allows for time passing between
            // building the token and this check.
            Assert.InRange(long.Parse(parms["se"]) - DateTimeOffset.UtcNow.ToUnixTimeSeconds(), 24 * 3600 - 60, 24 * 3600);
            // The signed text is the still-encoded sr, a newline, then se. sig is URL-encoded
            // base64, so it is decoded before being compared with the reference HMAC.
            Assert.Equal(Hmac(Convert.FromBase64String(Key), parms["sr"] + "\n" + parms["se"]), WebUtility.UrlDecode(parms["sig"]));

            // DPS: policy and the group-key derivation
            var dps = SharedAccessSignatureBuilder.GetSASToken("0ne00000001/registrations/dev1", Key, "registration", 1);
            // When a policy name is passed, it is appended as the last field, skn.
            Assert.EndsWith("&skn=registration", dps);
            // ComputeSignature takes the base64 key as text and signs the registration id. It must
            // equal the reference HMAC made with the decoded key.
            Assert.Equal(Hmac(Convert.FromBase64String(Key), "dev1"), SharedAccessSignatureBuilder.ComputeSignature(Key, "dev1"));

            // bad ones: no host, and a key that is no base64 key (taken as a certificate by ServiceHelper)
            Assert.Throws<ArgumentException>(() => SharedAccessSignatureBuilder.GetMqttInfoFromConnectionString("DeviceId=dev1;SharedAccessKey=" + Key));
            // For a key that is not base64, the token builder returns an empty string rather than
            // throwing.
            Assert.Equal("", SharedAccessSignatureBuilder.GetSASTokenFromConnectionString("HostName=h;DeviceId=dev1;SharedAccessKey=./device.pfx secret"));
        }

        [Fact]
        public void GetDeviceConnectionStringTakesAConnectionStringAndRefusesOtherText()
        {
            // A connection string comes back unchanged. Plain text and DPS-style JSON both give
            // null, so callers must handle null.
            Assert.Equal(ConnectionString, ServiceHelper.GetDeviceConnectionString(ConnectionString));
            Assert.Null(ServiceHelper.GetDeviceConnectionString("just some text"));
            Assert.Null(ServiceHelper.GetDeviceConnectionString("{\"deviceId\":\"dev1\",\"deviceKey\":\"" + Key + "\"}"));
        }

        [Fact]
        public void ForwardMessageSortsEachTopicKindAndSubscribersRoundTripThroughJson()
        {
            var subscribers = new Subscribers();
            subscribers.Device = new Device
            {
                ModelInfo = new ModelInfo
                {
                    SelectedComponent = new ComponentInfo
                    {
                        ReadOnlyProperties = "{\"serialNumber\":\"$string\"}",
                        WriteableProperties = "{\"interval\":{\"value\":\"$integer\",\"ac\":200}}"
                    }
                }
            };
            // A method pre-registered with a response template in Tag. An incoming call with this
            // name is answered from the template.
            subscribers.Methods.Add(new Header { Category = "Methods", Name = "thermostat1*getMaxMinReport", Tag = "{\"maxTemp\":\"$double\"}" }, new List<Command>());
            // Every Forward call uses timestamp "t", payload {"a":1}, no dup flag, QoS 1 and no
            // retain.
            SubscriberType Forward(string topic) => subscribers.ForwardMessage("t", topic, Encoding.UTF8.GetBytes("{\"a\":1}"), false, 1, false);
            // Looks up with a Header that carries only Name, so these lookups depend on Header
            // keys matching by Name alone.
            Command Single(Dictionary<Header, List<Command>> subscriber, string name) => subscriber[new Header { Name = name }].Single();

            // A twin response is filed under "/res/#" with model ReadOnlyProperties. Its reply
            // fills the read-only template, where "$string" becomes text starting with "text", and
            // targets the reported-properties PATCH topic with a new rid.
            Assert.Equal(SubscriberType.Twin, Forward("$iothub/twin/res/200/?$rid=1"));
            Assert.Equal("ReadOnlyProperties", subscribers.Twin.Keys.Single(k => k.Name == "/res/#").Model);
            Assert.StartsWith("text", (string)JObject.Parse(Single(subscribers.Twin, "/res/#").Publisher.Body)["serialNumber"]);
            Assert.StartsWith("$iothub/twin/PATCH/properties/reported/?$rid=", Single(subscribers.Twin, "/res/#").Publisher.Topic);

            // A desired-properties patch is filed as TwinPatch. The "$integer" placeholder nested
            // inside {"value":..,"ac":200} in the writable template becomes a real integer.
            Assert.Equal(SubscriberType.Twin, Forward("$iothub/twin/PATCH/properties/desired/?$version=2"));
            var desired = Single(subscribers.Twin, "/PATCH/properties/desired/#");
            Assert.Equal("TwinPatch", desired.Category);
            Assert.Equal(JTokenType.Integer, JObject.Parse(desired.Publisher.Body)["interval"]["value"].Type);

            // The method name is the part between POST/ and the next '/'. The rid, here 8, is
            // copied into the 200 response topic, and "$double" in the Tag template becomes a
            // float.
            Assert.Equal(SubscriberType.Methods, Forward("$iothub/methods/POST/thermostat1*getMaxMinReport/?$rid=8"));
            var method = Single(subscribers.Methods, "thermostat1*getMaxMinReport");
            Assert.Equal("$iothub/methods/res/200/?$rid=8", method.Publisher.Topic);
            Assert.Equal(JTokenType.Float, JObject.Parse(method.Publisher.Body)["maxTemp"].Type);
            // A method with no registered header is still accepted and answered with an empty
            // object.
            Assert.Equal(SubscriberType.Methods, Forward("$iothub/methods/POST/reboot/?$rid=9"));
            Assert.Equal("{}", Single(subscribers.Methods, "reboot").Publisher.Body);

            // The JSON overload of ForwardMessage takes an envelope with timestamp, URL-encoded
            // topic, message bytes and QoS. Json.NET serializes the byte array as base64.
            var c2d = JsonConvert.SerializeObject(new
            {
                timestamp = "t5",
                topic = "devices/dev1/messages/devicebound/%24.mid=m1&%24.to=%2Fdevices%2Fdev1%2Fmessages%2Fdevicebound&method-name=setLed",
                message = Encoding.UTF8.GetBytes("on"),
                qosLevel = 1
            });
            Assert.Equal(SubscriberType.Messages, subscribers.ForwardMessage(c2d));
            // The entry name joins the timestamp in brackets with the decoded $.mid value. The key
            // is the method-name property of the topic.
            Assert.Equal("[t5] mid=m1", Single(subscribers.Messages, "setLed").Name);
            Assert.Equal("on", Single(subscribers.Messages, "setLed").Subscriber.Body);
            // With no method-name property in the topic, the message is filed under the key "*".
            Assert.Equal(SubscriberType.Messages, Forward("devices/dev1/messages/devicebound/%24.mid=m2"));
            Assert.Equal("[t] mid=m2", Single(subscribers.Messages, "*").Name);

            // A device-to-cloud events topic matches nothing, so None is returned and Messages
            // still holds two keys.
            Assert.Equal(SubscriberType.None, Forward("devices/dev1/messages/events/"));
            Assert.Equal(2, subscribers.Messages.Count);

            // A full JSON round trip must keep Header-keyed dictionaries, their key order, Tag
            // templates, stored replies and both Twin keys.
            var restored = JsonConvert.DeserializeObject<Subscribers>(JsonConvert.SerializeObject(subscribers));
            Assert.Equal(subscribers.Methods.Keys.Select(k => k.Name), restored.Methods.Keys.Select(k => k.Name));
            Assert.Equal("{\"maxTemp\":\"$double\"}", restored.Methods.Keys.First().Tag);
            Assert.Equal("$iothub/methods/res/200/?$rid=8", Single(restored.Methods, "thermostat1*getMaxMinReport").Publisher.Topic);
            Assert.Equal("[t5] mid=m1", Single(restored.Messages, "setLed").Name);
            Assert.Equal(2, restored.Twin.Count);
        }

        static readonly Dictionary<string, string> Models = new Dictionary<string, string>
        {
            ["/dtmi/com/example/controller-1.json"] = @"{""@id"":""dtmi:com:example:Controller;1"",""@type"":""Interface"",
                ""displayName"":{""en"":""Controller""},""contents"":[
                {""@type"":""Telemetry"",""name"":""workingSet"",""schema"":""double""},
                {""@type"":""Property"",""name"":""serialNumber"",""schema"":""string""},
                {""@type"":""Property"",""name"":""interval"",""schema"":""integer"",""writable"":true},
                {""@type"":""Command"",""name"":""reboot"",""request"":{""name"":""delay"",""schema"":""integer""}},
                {""@type"":""Component"",""name"":""thermostat1"",""schema"":""dtmi:com:example:Thermostat;1""}]}",
            ["/dtmi/com/example/thermostat-1.json"] = @"{""@id"":""dtmi:com:example:Thermostat;1"",""@type"":""Interface"",
                ""displayName"":""Thermostat"",""contents"":[
                {""@type"":[""Telemetry"",""Temperature""],""name"":""temperature"",""schema"":""double"",""unit"":""degreeCelsius""},
                {""@type"":""Property"",""name"":""targetTemperature"",""schema"":""double"",""writable"":true},
                {""@type"":""Property"",""name"":""maxTempSinceLastReboot"",""schema"":""double""},
                {""@type"":""Command"",""name"":""getMaxMinReport"",""response"":{""name"":""tempReport"",""schema"":{""@type"":""Object"",""fields"":[
                    {""name"":""maxTemp"",""schema"":""double""},{""name"":""startTime"",""schema"":""dateTime""}]}}}]}"
        };

        [Fact]
        public void PnPReadsADtdlModelWithAComponentFromTheRepository()
        {
            // Serves Models over HTTP on a free port. Unknown paths get 404 with an empty body.
            // The background loop runs until the listener stops.
            var port = FreePort();
            using var listener = new HttpListener();
            listener.Prefixes.Add($"http://localhost:{port}/");
            listener.Start();
            _ = Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    var context = await listener.GetContextAsync();
                    var found = Models.TryGetValue(context.Request.Url.AbsolutePath, out string json);
                    context.Response.StatusCode = found ? 200 : 404;
                    var bytes = Encoding.UTF8.GetBytes(json ?? "");
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            });

            // A model id is only valid with its ";version" suffix.
            Assert.True(PnP.IsValidModelId("dtmi:com:example:Controller;1") && !PnP.IsValidModelId("dtmi:com:example:Controller"));

            // Returns the root telemetry template. The out parameters carry the display name, the
            // commands, read-only and writable properties, and per-component arrays. The
            // repository base URL is passed last.
            var telemetry = PnP.GetFromModel("dtmi:com:example:Controller;1", out string displayName, out var commands, out var keysProps,
                out var writableProps, out var dicOfComponents, $"http://localhost:{port}/");

            Assert.Equal("Controller", displayName);
            Assert.Equal("$double", (string)JObject.Parse(telemetry)["workingSet"]);
            // Root commands keep their plain name. A component command is keyed as component*name,
            // in model order.
            Assert.Equal(new[] { "reboot", "thermostat1*getMaxMinReport" }, commands.AllKeys);
            // Index 0 of keysProps holds the root read-only properties and index 0 of
            // writableProps the writable ones. Each schema becomes a "$"-prefixed placeholder.
            Assert.Equal(new[] { "serialNumber" }, JObject.Parse(keysProps[0]).Properties().Select(p => p.Name));
            Assert.Equal("$integer", (string)JObject.Parse(writableProps[0])["interval"]);

            // A component array holds the DTMI at index 0, telemetry at index 1, writable
            // properties at index 2 and read-only properties last.
            var thermostat = dicOfComponents["thermostat1"];
            Assert.Equal("dtmi:com:example:Thermostat;1", thermostat[0]);
            Assert.Equal("$double", (string)JObject.Parse(thermostat[1])["temperature"]);
            Assert.Equal("$double", (string)JObject.Parse(thermostat[2])["targetTemperature"]);
            Assert.Equal(new[] { "maxTempSinceLastReboot" }, JObject.Parse(thermostat.LastOrDefault()).Properties().Select(p => p.Name));
            // WrappToObject nests the JSON object under the component name.
            Assert.Equal(1, (int)JObject.Parse("{\"range\":{\"max\":1}}".WrappToObject("thermostat1"))["thermostat1"]["range"]["max"]);

            // commands as MainActivity.AddCommandsToSubscriberModel reads them
            var report = JObject.Parse(commands["thermostat1*getMaxMinReport"]);
            // CreateResponsePayload turns each field of an object response schema into a "$schema"
            // placeholder. A command without a response, such as reboot, gives {}.
            var payload = PnP.CreateResponsePayload(report["response"].Value<JObject>());
            Assert.Equal("{\"maxTemp\":\"$double\",\"startTime\":\"$dateTime\"}", payload.ToString(Formatting.None));
            // UpdateValues swaps the placeholders for random values. Only the resulting token type
            // is asserted, not the value.
            var values = (JObject)PnP.UpdateValues(JToken.Parse(payload.ToString()), new Random(1));
            Assert.Equal(JTokenType.Float, values["maxTemp"].Type);
            var reboot = JObject.Parse(commands["reboot"]);
            Assert.Equal("{}", PnP.CreateResponsePayload(reboot["response"].Value<JObject>()).ToString(Formatting.None));
            // RemoveIfNull returns the object so calls chain. The non-null request survives the
            // chain.
            reboot.RemoveIfNull("schema").RemoveIfNull("request").RemoveIfNull("response").RemoveIfNull("@id");
            Assert.Equal("delay", (string)reboot["request"]["name"]);

            // A missing model gets 404 from the repository, and GetFromModel throws.
            Assert.ThrowsAny<Exception>(() => PnP.GetFromModel("dtmi:com:example:Missing;1", out _, out _, out _, out _, out _, $"http://localhost:{port}/"));
            listener.Stop();
        }

        [Fact]
        public async Task MqttConnectionOverTlsSubscribesReceivesAndSends()
        {
            // The TLS broker needs a trust directory in SSL_CERT_DIR, with server.pfx (empty
            // password) in its parent directory.
            var certDir = Environment.GetEnvironmentVariable("SSL_CERT_DIR");
            Assert.False(string.IsNullOrEmpty(certDir), "run with SSL_CERT_DIR=$PWD/stubs/.certs/trust after stubs/trust.sh");
            var port = FreePort();
            var cert = X509CertificateLoader.LoadPkcs12FromFile(Path.Combine(certDir, "..", "server.pfx"), "");
            // Only the encrypted endpoint is opened, and only on IPv4 and IPv6 loopback.
            var options = new MqttServerOptionsBuilder().WithoutDefaultEndpoint().WithEncryptedEndpoint().WithEncryptedEndpointPort(port)
                .WithEncryptedEndpointBoundIPAddress(IPAddress.Loopback).WithEncryptedEndpointBoundIPV6Address(IPAddress.IPv6Loopback)
                .WithEncryptionCertificate(cert).Build();
            var (_, deviceId, username, sasToken) = SharedAccessSignatureBuilder.GetMqttInfoFromConnectionString(ConnectionString);
            var (subscribed, published) = (new ConcurrentQueue<string>(), new ConcurrentQueue<string>());
            var server = new MqttServerFactory().CreateMqttServer(options);
            // The broker refuses any connection whose client id, user name or password differs
            // from the values derived from ConnectionString.
            server.ValidatingConnectionAsync += e =>
            {
                if (e.ClientId != deviceId || e.UserName != username || e.Password != sasToken)
                    e.ReasonCode = MqttConnectReasonCode.BadUserNameOrPassword;
                return Task.CompletedTask;
            };
            server.ClientSubscribedTopicAsync += e => { subscribed.Enqueue(e.TopicFilter.Topic); return Task.CompletedTask; };
            // Only publishes from the device are recorded. Messages injected later carry the
            // sender id "hub" and are skipped.
            server.InterceptingPublishAsync += e => { if (e.ClientId == deviceId) published.Enqueue(e.ApplicationMessage.Topic); return Task.CompletedTask; };

            var (connected, disconnected) = (new ManualResetEventSlim(), new ManualResetEventSlim());
            var (received, acks, errors) = (new BlockingCollection<MqttMsgPublishEventArgs>(), new BlockingCollection<MqttMsgPublishedEventArgs>(), new BlockingCollection<Exception>());
            // The handlers are kept in variables so that exactly these delegates can be removed
            // from the static events in finally.
            EventHandler<MqttClient> onConnected = (s, c) => connected.Set(), onDisconnected = (s, c) => disconnected.Set();
            EventHandler<MqttMsgPublishEventArgs> onReceived = (s, e) => received.Add(e);
            EventHandler<MqttMsgPublishedEventArgs> onPublished = (s, e) => acks.Add(e);
            EventHandler<Exception> onError = (s, e) => errors.Add(e);
            MqttConnection.OnConnected += onConnected;
            MqttConnection.OnDisconnected += onDisconnected;
            MqttConnection.OnMessageReceived += onReceived;
            MqttConnection.OnPublishedReceived += onPublished;
            MqttConnection.OnErrorAtCreateConnection += onError;
            MqttConnection.OnErrorAtSending += onError;
            await server.StartAsync();
            try
            {
                var mqtt = new MqttConnection(port);
                // A wrong token must raise the creation-error event within 5 seconds and leave
                // IsConnected false.
                await mqtt.CreateMqttConnection("localhost", deviceId, username, "SharedAccessSignature sr=x&sig=wrong&se=1");
                Assert.True(errors.TryTake(out _, 5000));
                Assert.False(MqttConnection.IsConnected);

                await mqtt.CreateMqttConnection("localhost", deviceId, username, sasToken);
                Assert.True(connected.Wait(5000));
                Assert.True(MqttConnection.IsConnected);
                // After connecting, the device subscribes to four filters: methods, desired
                // patches, twin responses and its own cloud-to-device topic. They are compared
                // sorted with ordinal comparison because they can arrive in any order.
                Assert.True(SpinWait.SpinUntil(() => subscribed.Count == 4, 5000));
                Assert.Equal(new[] { "$iothub/methods/POST/#", "$iothub/twin/PATCH/properties/desired/#", "$iothub/twin/res/#", "devices/dev1/messages/devicebound/#" },
                    subscribed.OrderBy(t => t, StringComparer.Ordinal));

                // Simulates a method call from the cloud at QoS 1. The client raises
                // OnMessageReceived with it.
                await server.InjectApplicationMessage(new InjectedMqttApplicationMessage(new MqttApplicationMessageBuilder()
                    .WithTopic("$iothub/methods/POST/reboot/?$rid=5").WithPayload("{\"delay\":1}").WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtLeastOnce).Build())
                { SenderClientId = "hub" });
                Assert.True(received.TryTake(out var msg, 5000));
                var subscribers = new Subscribers();
                // The received topic and payload go through Subscribers to build the reply with
                // rid 5.
                Assert.Equal(SubscriberType.Methods, subscribers.ForwardMessage("t", msg.Topic, msg.Message, msg.DupFlag, msg.QosLevel, msg.Retain));
                var reply = subscribers.Methods.Single().Value.Single().Publisher;

                // The publish must be acknowledged through OnPublishedReceived with IsPublished
                // set.
                await MqttConnection.SendMessageToTopic(reply.Topic, reply.Body, true);
                Assert.True(acks.TryTake(out var ack, 5000));
                Assert.True(ack.IsPublished);
                // Asks for the twin with rid 3. The queue keeps publish order, so the method reply
                // comes first.
                await MqttConnection.SendMessageToGetTheDeviceTwin(3);
                Assert.True(SpinWait.SpinUntil(() => published.Count == 2, 5000));
                Assert.Equal(new[] { "$iothub/methods/res/200/?$rid=5", "$iothub/twin/GET/?$rid=3" }, published);

                // Stopping the broker must raise OnDisconnected and clear IsConnected. Sending
                // afterwards reports a not-connected error through OnErrorAtSending instead of
                // throwing.
                await server.StopAsync(new MqttServerStopOptionsBuilder().Build());
                Assert.True(disconnected.Wait(5000));
                Assert.False(MqttConnection.IsConnected);
                await MqttConnection.SendMessageToTopic("t", "{}", true);
                Assert.True(errors.TryTake(out var notConnected, 1000));
                Assert.Equal("The Device is not connected.", notConnected.Message);
            }
            finally
            {
                MqttConnection.OnConnected -= onConnected;
                MqttConnection.OnDisconnected -= onDisconnected;
                MqttConnection.OnMessageReceived -= onReceived;
                MqttConnection.OnPublishedReceived -= onPublished;
                MqttConnection.OnErrorAtCreateConnection -= onError;
                MqttConnection.OnErrorAtSending -= onError;
                server.Dispose();
            }
        }
    }
}
