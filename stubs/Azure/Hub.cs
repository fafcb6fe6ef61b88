// Stands in for Azure IoT Hub (MQTT: SAS check, twins, direct methods, cloud-to-device), with the operator's console.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using MQTTnet;
using MQTTnet.Protocol;
using MQTTnet.Server;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AzureStandIn
{
    public record Message(string DeviceId, string Kind, string Topic, string Component, DateTime Time, string Body);

    public class DeviceState
    {
        public string Id, Key, ModelId;
        public bool Connected;
        public JObject Desired = new JObject { ["$version"] = 1 }, Reported = new JObject { ["$version"] = 1 };
    }

    public partial class Hub : IDisposable
    {
        const string HostName = "app6-hub.azure-devices.net";
        const int HttpsPort = 443, MqttPort = 8883;
        public string ScopeId, CentralApp, CentralKey;
        public readonly ConcurrentDictionary<string, DeviceState> Devices = new ConcurrentDictionary<string, DeviceState>();
        public readonly Dictionary<string, string> Enrollments = new Dictionary<string, string>();
        public readonly List<string> GroupKeys = new List<string>();
        public readonly List<Message> Messages = new List<Message>();
        public TextWriter Out = Console.Out;
        MqttServer mqtt;
        WebApplication web;
        X509Certificate2 cert;
        int methodRid;
        readonly ConcurrentDictionary<string, TaskCompletionSource<(int, string)>> pendingMethods = new ConcurrentDictionary<string, TaskCompletionSource<(int, string)>>();

        public static Hub Start(params string[] args)
        {
            var hub = new Hub();
            hub.Configure(args);
            hub.StartAsync().GetAwaiter().GetResult();
            return hub;
        }

        public static async Task Main(string[] args)
        {
            using var hub = Start(args);
            hub.PrintSetup();
            var quit = new TaskCompletionSource();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; quit.TrySetResult(); };
            using var term = System.Runtime.InteropServices.PosixSignalRegistration.Create(System.Runtime.InteropServices.PosixSignal.SIGTERM, c => quit.TrySetResult());
            _ = Task.Run(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    if (line.Trim() == "quit") { quit.TrySetResult(); break; }
                    _ = hub.Execute(line);
                }
            });
            await quit.Task;
        }

        void Configure(string[] args)
        {
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                var v = args[i + 1];
                var kv = v.Split('=', 2);
                switch (args[i])
                {
                    case "--device": Devices[kv[0]] = new DeviceState { Id = kv[0], Key = CheckKey(kv[1]) }; break;
                    case "--scope": ScopeId = v; break;
                    case "--enrollment": Enrollments[kv[0]] = CheckKey(kv[1]); break;
                    case "--group": GroupKeys.Add(CheckKey(v)); break;
                    case "--central": CentralApp = kv[0]; CentralKey = CheckKey(kv[1]); break;
                    default: throw new ArgumentException("unknown option " + args[i]);
                }
            }
        }

        static string CheckKey(string key) => Convert.FromBase64String(key).Length > 0 ? key : throw new ArgumentException("empty key");

        async Task StartAsync()
        {
            var dir = Assembly.GetExecutingAssembly().GetCustomAttributes<AssemblyMetadataAttribute>().FirstOrDefault(a => a.Key == "StandInDir")?.Value ?? AppContext.BaseDirectory;
            cert = X509CertificateLoader.LoadPkcs12FromFile(Path.Combine(dir, "..", ".certs", "server.pfx"), "");
            LoadModels(Path.Combine(dir, "models"));
            var options = new MqttServerOptionsBuilder().WithoutDefaultEndpoint().WithEncryptedEndpoint()
                .WithEncryptedEndpointBoundIPAddress(IPAddress.Loopback).WithEncryptedEndpointPort(MqttPort)
                .WithEncryptionCertificate(cert).WithEncryptionSslProtocol(SslProtocols.Tls12 | SslProtocols.Tls13).Build();
            mqtt = new MqttServerFactory().CreateMqttServer(options);
            mqtt.ValidatingConnectionAsync += OnConnecting;
            mqtt.InterceptingPublishAsync += OnPublish;
            mqtt.ClientDisconnectedAsync += e =>
            {
                if (e.DisconnectType != MqttClientDisconnectType.Takeover && Devices.TryGetValue(e.ClientId, out var d) && d.Connected)
                {
                    d.Connected = false;
                    Print($"{e.ClientId}: disconnected");
                }
                return Task.CompletedTask;
            };
            await mqtt.StartAsync();
            try
            {
                await StartWebAsync();
            }
            catch
            {
                Stop();
                throw;
            }
        }

        public void Stop()
        {
            web?.StopAsync().GetAwaiter().GetResult();
            mqtt?.StopAsync().GetAwaiter().GetResult();
            mqtt?.Dispose();
            (web as IDisposable)?.Dispose();
            web = null;
            mqtt = null;
        }

        public void Dispose() => Stop();

        public string ConnectionString(string deviceId) => $"HostName={HostName};DeviceId={deviceId};SharedAccessKey={Devices[deviceId].Key}";

        public string ApiToken
        {
            get
            {
                var se = DateTimeOffset.UtcNow.AddYears(1).ToUnixTimeSeconds().ToString();
                return $"SharedAccessSignature sr={CentralApp}&sig={WebUtility.UrlEncode(Sign(CentralKey, CentralApp + "\n" + se))}&skn=operator&se={se}";
            }
        }

        public void PrintSetup()
        {
            foreach (var d in Devices.Values)
                Print($"Connection string ({d.Id}): {ConnectionString(d.Id)}");
            foreach (var e in Enrollments)
                Print($"DPS JSON ({e.Key}): " + JsonConvert.SerializeObject(new { scopeId = ScopeId, deviceId = e.Key, deviceKey = e.Value }));
            foreach (var g in GroupKeys)
                Print("DPS JSON (group, any device id): " + JsonConvert.SerializeObject(new { scopeId = ScopeId, deviceKey = g }));
            if (CentralApp != null)
                Print($"IoT Central API token ({CentralApp}): {ApiToken}");
            Print($"MQTT on 127.0.0.1:{MqttPort}, HTTPS on 127.0.0.1:{HttpsPort}. Type 'help' for the operator's commands.");
        }

        public void Print(string text)
        {
            lock (Out)
                Out.WriteLine($"[{DateTime.Now:HH:mm:ss.fff}] {text}");
        }

        void Record(string deviceId, string kind, string topic, string component, DateTime time, string body)
        {
            lock (Messages)
                Messages.Add(new Message(deviceId, kind, topic, component, time, body));
            Print($"{deviceId}: {kind}{(string.IsNullOrEmpty(component) ? "" : " (" + component + ")")} {topic}\n{body}");
        }

        public async Task<Message> WaitForAsync(Func<Message, bool> match, int timeoutMs = 10000)
        {
            for (var end = DateTime.UtcNow.AddMilliseconds(timeoutMs); ; await Task.Delay(50))
            {
                lock (Messages)
                {
                    var m = Messages.FirstOrDefault(match);
                    if (m != null || DateTime.UtcNow > end) return m;
                }
            }
        }

        public static string Sign(string key, string text)
        {
            using var h = new HMACSHA256(Convert.FromBase64String(key));
            return Convert.ToBase64String(h.ComputeHash(Encoding.UTF8.GetBytes(text)));
        }

        public static string CheckSas(string token, string resource, string key, string policy = null)
        {
            if (token == null || !token.StartsWith("SharedAccessSignature "))
                return "no SharedAccessSignature";
            var p = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var kv in token.Substring(22).Split('&').Select(s => s.Split('=', 2)).Where(a => a.Length == 2))
                p[kv[0].Trim()] = kv[1].Trim();
            if (!p.TryGetValue("sr", out var sr) || !p.TryGetValue("sig", out var sig) || !p.TryGetValue("se", out var se))
                return "sr, sig and se are required";
            var res = WebUtility.UrlDecode(sr);
            if (!resource.Equals(res, StringComparison.OrdinalIgnoreCase) && !resource.StartsWith(res + "/", StringComparison.OrdinalIgnoreCase))
                return $"sr '{res}' does not grant '{resource}'";
            if (!long.TryParse(se, out var expiry) || expiry < DateTimeOffset.UtcNow.ToUnixTimeSeconds())
                return "token expired";
            if (policy != null && (!p.TryGetValue("skn", out var skn) || skn != policy))
                return $"skn must be '{policy}'";
            return Sign(key, sr + "\n" + se) == WebUtility.UrlDecode(sig) ? null : "signature does not match the key";
        }

        /// <summary>
        /// Only SAS tokens are checked. IoT Hub also accepts devices that authenticate with X.509
        /// certificates, and this hub refuses those because their password carries no
        /// SharedAccessSignature.
        /// </summary>
        Task OnConnecting(ValidatingConnectionEventArgs e)
        {
            var user = (e.UserName ?? "").Split('/', 3);
            string error;
            if (!Devices.TryGetValue(e.ClientId ?? "", out var d))
                error = "unknown device";
            else if (user.Length < 3 || !user[0].Equals(HostName, StringComparison.OrdinalIgnoreCase) || user[1] != d.Id || !user[2].StartsWith("?api-version="))
                error = $"user name must be {HostName}/{d.Id}/?api-version=...";
            else
                error = CheckSas(e.Password, HostName + "/devices/" + d.Id, d.Key);
            if (error != null)
            {
                e.ReasonCode = d == null ? MqttConnectReasonCode.NotAuthorized : MqttConnectReasonCode.BadUserNameOrPassword;
                Print($"{e.ClientId}: connection refused: {error}");
                return Task.CompletedTask;
            }
            var modelId = Props(user[2].Substring(1)).GetValueOrDefault("model-id");
            if (!string.IsNullOrEmpty(modelId))
                d.ModelId = modelId;
            d.Connected = true;
            Print($"{d.Id}: connected{(string.IsNullOrEmpty(modelId) ? "" : ", model-id " + modelId)}");
            return Task.CompletedTask;
        }

        static Dictionary<string, string> Props(string text) => text.Split('&', StringSplitOptions.RemoveEmptyEntries).Select(s => s.Split('=', 2))
            .GroupBy(a => WebUtility.UrlDecode(a[0])).ToDictionary(g => g.Key, g => WebUtility.UrlDecode(g.First().ElementAtOrDefault(1) ?? ""));

        async Task OnPublish(InterceptingPublishEventArgs e)
        {
            e.ProcessPublish = false;
            var topic = e.ApplicationMessage.Topic;
            var body = e.ApplicationMessage.ConvertPayloadToString() ?? "";
            if (!Devices.TryGetValue(e.ClientId ?? "", out var d))
                return;
            var query = topic.Contains('?') ? Props(topic.Substring(topic.IndexOf('?') + 1)) : new Dictionary<string, string>();
            var rid = query.GetValueOrDefault("$rid");
            var events = $"devices/{d.Id}/messages/events/";
            if (topic.StartsWith(events))
                Record(d.Id, "telemetry", topic, Props(topic.Substring(events.Length)).GetValueOrDefault("$.sub"), DateTime.UtcNow, body);
            else if (topic.StartsWith("$iothub/twin/GET/"))
            {
                await SendAsync(d.Id, $"$iothub/twin/res/200/?$rid={rid}", Twin(d.Id).ToString(Formatting.None));
            }
            else if (topic.StartsWith("$iothub/twin/PATCH/properties/reported/"))
            {
                JObject patch;
                try { patch = JObject.Parse(body); }
                catch (JsonException) { await SendAsync(d.Id, $"$iothub/twin/res/400/?$rid={rid}", ""); return; }
                int version;
                lock (d)
                    version = Merge(d.Reported, patch);
                Record(d.Id, "reported", topic, null, DateTime.UtcNow, body);
                await SendAsync(d.Id, $"$iothub/twin/res/204/?$rid={rid}&$version={version}", "");
            }
            else if (topic.StartsWith("$iothub/methods/res/") && rid != null && pendingMethods.TryRemove(rid, out var answer))
            {
                Record(d.Id, "method-response", topic, null, DateTime.UtcNow, body);
                answer.TrySetResult((int.TryParse(topic.Split('/')[3], out var status) ? status : 500, body));
            }
            else
            {
                Print($"{d.Id}: publish to '{topic}' is not allowed, disconnecting");
                _ = Task.Run(() => mqtt.DisconnectClientAsync(d.Id, new MqttServerClientDisconnectOptions { ReasonCode = MqttDisconnectReasonCode.TopicNameInvalid }));
            }
        }

        static int Merge(JObject target, JObject patch)
        {
            foreach (var p in patch.Properties().Where(p => p.Name != "$version"))
            {
                if (p.Value.Type == JTokenType.Null)
                    target.Remove(p.Name);
                else if (p.Value is JObject o && target[p.Name] is JObject t)
                    Merge(t, o);
                else
                    target[p.Name] = p.Value.DeepClone();
            }
            var version = (target["$version"]?.Value<int>() ?? 0) + 1;
            target["$version"] = version;
            return version;
        }

        async Task<bool> SendAsync(string deviceId, string topic, string payload, MqttQualityOfServiceLevel qos = MqttQualityOfServiceLevel.AtMostOnce)
        {
            var session = (await mqtt.GetSessionsAsync()).FirstOrDefault(s => s.Id == deviceId);
            if (session == null)
                return false;
            await session.DeliverApplicationMessageAsync(new MqttApplicationMessageBuilder().WithTopic(topic).WithPayload(payload).WithQualityOfServiceLevel(qos).Build());
            return true;
        }

        DeviceState Device(string deviceId) => Devices.TryGetValue(deviceId ?? "", out var d) ? d : throw new ArgumentException($"unknown device '{deviceId}'");

        public async Task<(int Status, string Payload)> InvokeMethodAsync(string deviceId, string name, string payload = "{}", int timeoutSeconds = 30)
        {
            (int, string) result = (404, "{\"message\":\"device is not online\"}");
            if (Device(deviceId).Connected)
            {
                var rid = Interlocked.Increment(ref methodRid).ToString();
                var answer = pendingMethods[rid] = new TaskCompletionSource<(int, string)>(TaskCreationOptions.RunContinuationsAsynchronously);
                await SendAsync(deviceId, $"$iothub/methods/POST/{name}/?$rid={rid}", string.IsNullOrWhiteSpace(payload) ? "{}" : payload);
                result = await Task.WhenAny(answer.Task, Task.Delay(TimeSpan.FromSeconds(timeoutSeconds))) == answer.Task ? answer.Task.Result : (504, "{\"message\":\"the device did not answer in time\"}");
                pendingMethods.TryRemove(rid, out _);
            }
            Print($"{deviceId}: method {name} -> {result.Item1} {result.Item2}");
            return result;
        }

        /// <summary>
        /// A message for a device with no MQTT session is dropped and false is returned. IoT Hub
        /// instead keeps cloud-to-device messages queued until the device connects or the messages
        /// expire.
        /// </summary>
        public async Task<bool> SendC2DAsync(string deviceId, string body, string properties = null)
        {
            var props = new Dictionary<string, string> { ["$.mid"] = Guid.NewGuid().ToString(), ["$.to"] = $"/devices/{Device(deviceId).Id}/messages/deviceBound" };
            foreach (var kv in Props(properties ?? ""))
                props[kv.Key] = kv.Value;
            var topic = $"devices/{deviceId}/messages/devicebound/" + string.Join("&", props.Select(kv => WebUtility.UrlEncode(kv.Key) + "=" + WebUtility.UrlEncode(kv.Value)));
            var sent = await SendAsync(deviceId, topic, body ?? "", MqttQualityOfServiceLevel.AtLeastOnce);
            Print($"{deviceId}: cloud-to-device {(sent ? "sent" : "not sent (no session)")} {topic}");
            return sent;
        }

        public async Task<int> PatchDesiredAsync(string deviceId, string json)
        {
            var d = Device(deviceId);
            var patch = JObject.Parse(json);
            int version;
            lock (d)
                version = Merge(d.Desired, patch);
            patch["$version"] = version;
            var sent = d.Connected && await SendAsync(deviceId, $"$iothub/twin/PATCH/properties/desired/?$version={version}", patch.ToString(Formatting.None));
            Print($"{deviceId}: desired properties now version {version}{(sent ? ", sent" : "")}");
            return version;
        }

        public JObject Twin(string deviceId)
        {
            var d = Device(deviceId);
            lock (d)
                return new JObject { ["desired"] = d.Desired.DeepClone(), ["reported"] = d.Reported.DeepClone() };
        }

        public async Task Execute(string line)
        {
            var w = line.Trim().Split(' ', 4, StringSplitOptions.RemoveEmptyEntries);
            try
            {
                switch (w.FirstOrDefault())
                {
                    case null: break;
                    case "method" when w.Length >= 3: await InvokeMethodAsync(w[1], w[2], w.ElementAtOrDefault(3)); break;
                    case "c2d" when w.Length >= 3: await SendC2DAsync(w[1], w.ElementAtOrDefault(3), w[2] == "-" ? null : w[2]); break;
                    case "desired" when w.Length >= 3: await PatchDesiredAsync(w[1], string.Join(' ', w.Skip(2))); break;
                    default:
                        Print("Commands:\n  method DEVICE NAME [JSON]         invoke a direct method, print the answer\n" +
                              "  c2d DEVICE PROPS|- [BODY]          cloud-to-device message, PROPS like method-name=ring&k=v\n" +
                              "  desired DEVICE JSON                patch desired properties\n" +
                              "  help | quit");
                        break;
                }
            }
            catch (Exception ex) { Print("error: " + ex.Message); }
        }
    }
}
