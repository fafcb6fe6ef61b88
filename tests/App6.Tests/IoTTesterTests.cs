/*
 * End-to-end tests that drive App6.MainActivity inside the console Host. Host replays taps, long
 * presses, scans and typing, and records the toasts, dialogs and snackbars it showed. The app runs
 * against the in-process Hub, which takes device connections, method calls, cloud-to-device
 * messages, twin patches, DPS registrations, Central API tokens and blob uploads. One Hub is
 * shared by the whole class through HubFixture, while each test gets a fresh Host on its own
 * temporary data directory. Tests connect by scanning text, move through named views, then check
 * what Hub recorded or what the screen shows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AndroidHost;
using AzureStandIn;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace App6.Tests
{
    /// <summary>
    /// xUnit class fixture: a single Hub serves every test in IoTTesterTests and is disposed after
    /// the last one.
    /// </summary>
    public class HubFixture : IDisposable
    {
        /// <summary>
        /// The tests reuse the scope id and keys to build DPS JSON. Phone2Key matches the phone2
        /// enrollment passed to Hub.Start, and GroupKey matches its group.
        /// </summary>
        public const string Scope = "0ne00A6DE51", Phone2Key = "cGhvbmUyLWVucm9sbG1lbnQta2V5LWZvci10aGUtc3RhbmQtaW4=",
            GroupKey = "Z3JvdXAtZW5yb2xsbWVudC1rZXktZm9yLXRoZS1zdGFuZC1pbg==";

        /// <summary>
        /// Starts the Hub with device phone1 and its key, the DPS scope, an individual enrollment
        /// for phone2, a group enrollment key and one Central application with its key.
        /// </summary>
        public readonly Hub Hub = Hub.Start("--device", "phone1=cGhvbmUxLWtleS1mb3ItdGhlLWF6dXJlLXN0YW5kLWlu", "--scope", Scope,
            "--enrollment", "phone2=" + Phone2Key, "--group", GroupKey, "--central", "app6-central=YXBwNi1jZW50cmFsLWFwaS1rZXktZm9yLXRoZS1zdGFuZC1pbg==");

        /// <summary>
        /// Hub console output is discarded.
        /// </summary>
        public HubFixture() { Hub.Out = TextWriter.Null; }

        public void Dispose() => Hub.Dispose();
    }

    // The IoT Plug and Play tester (App6.MainActivity) on the console host, against the Azure stand-in.
    public class IoTTesterTests : IClassFixture<HubFixture>, IDisposable
    {
        /// <summary>
        /// Model offered in the template dialog. Its components thermostat1 and thermostat2 are
        /// picked by name below.
        /// </summary>
        const string Model = "dtmi:com:example:TemperatureController;2";
        readonly Hub hub;
        /// <summary>
        /// Hub messages are shared across tests, so Received only accepts messages stamped at or
        /// after this test's start.
        /// </summary>
        readonly DateTime start = DateTime.UtcNow;
        /// <summary>
        /// A unique directory per test instance, so saved state survives Restart and Launch within
        /// one test but never leaks between tests.
        /// </summary>
        readonly string dataDir = Path.Combine(Path.GetTempPath(), "app6-iot-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Every Host started by this test, for disposal. host is the one currently being driven.
        /// </summary>
        readonly List<Host> hosts = new List<Host>();
        Host host;

        public IoTTesterTests(HubFixture fixture)
        {
            hub = fixture.Hub;
            host = Launch();
        }

        /// <summary>
        /// Disposes every host. If the static MQTT connection still reports connected, it publishes
        /// one message, then polls up to 100 times every 50 ms (5 seconds) for the connection to
        /// drop before deleting the data directory.
        /// </summary>
        public void Dispose()
        {
            hosts.ForEach(h => h.Dispose());
            if (MqttConnection.IsConnected)
                MqttConnection.SendMessageToTopic("xxx", "test done").Wait();
            for (int i = 0; i < 100 && MqttConnection.IsConnected; i++)
                Thread.Sleep(50);
            if (Directory.Exists(dataDir))
                Directory.Delete(dataDir, true);
        }

        /// <summary>
        /// Starts MainActivity on this test's data directory and records the Host so Dispose can
        /// release it.
        /// </summary>
        Host Launch()
        {
            var launched = new Host(dataDir);
            hosts.Add(launched);
            launched.Start("App6.MainActivity");
            return launched;
        }

        /// <summary>
        /// Counts exact matches in everything the current host has shown so far, so repeated toasts
        /// add up.
        /// </summary>
        int Count(string shown) => host.Shown.Count(s => s == shown);

        /// <summary>
        /// Opens the connect menu, feeds the text to the scanner and confirms the dialog.
        /// </summary>
        void Scan(string text)
        {
            host.Do("tap menu_ioth2c_connect");
            host.Do("scan " + text);
            host.Do("tap dialog OK");
        }

        /// <summary>
        /// Shown accumulates across reconnects in one host, so both toasts must reach the given
        /// count, not merely appear.
        /// </summary>
        void WaitConnected(int times = 1) =>
            host.WaitFor(() => Count("Toast: Ready to simulate") >= times && Count("Toast: Device is connected.") >= times, "the connection");

        void Connect(string text = null)
        {
            // Defaults to the Hub's connection string for the registered device phone1.
            Scan(text ?? hub.ConnectionString("phone1"));
            WaitConnected();
        }

        void PickModel(string component)
        {
            host.Do("tap menu_model_adddevicetemplate");
            host.Do("tap dialog " + Model);
            host.Do("tap dialog " + component);
            host.WaitFor(() => host.Text("toolbarSubtitle") == "Model: Temperature Controller, Component: " + component, "the model");
        }

        /// <summary>
        /// Blocks until the Hub has a message of this kind from this device since the test began. A
        /// null result becomes an exception naming what is missing.
        /// </summary>
        Message Received(string deviceId, string kind) =>
            hub.WaitForAsync(m => m.DeviceId == deviceId && m.Kind == kind && m.Time >= start).Result ?? throw new Exception($"no {kind} from {deviceId}");

        /// <summary>
        /// Builds DPS JSON with scope, device id, key and optional model id. Null values are
        /// omitted, so a null device id gives JSON without deviceId.
        /// </summary>
        static string Dps(string deviceId, string key, string modelId = null) =>
            JsonConvert.SerializeObject(new { scopeId = HubFixture.Scope, deviceId, deviceKey = key, modelId }, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

        [Fact]
        public async Task ConnectByConnectionStringThenAMethodArrivesAndIsReplied()
        {
            Connect();
            host.WaitFor(() => host.Screen().Contains("\"IoTPnP/phone1\" [appiconmono_connected]"), "the connected toolbar");
            // The call is started before the UI steps and awaited only after the reply is sent.
            var call = hub.InvokeMethodAsync("phone1", "reboot", "{\"delay\":1}", 20);
            host.Do("tap navigation_methods");
            // The first tap opens group 0 of the list, and the second selects its child 0, the
            // arrived call.
            host.Do("tap listView 0");
            host.Do("tap listView 0 0");
            Assert.Contains("\"delay\": 1", host.Text("etEditModel"));
            host.Do("tap T1Subscriber");
            host.Do("tap fab");
            var (status, payload) = await call;
            // A method with no model reply is answered with status 200 and an empty object.
            Assert.Equal((200, "{}"), (status, JToken.Parse(payload).ToString(Formatting.None)));
        }

        [Fact]
        public async Task AModelCommandIsRepliedWithItsResponseSchemaFilled()
        {
            Connect();
            PickModel("thermostat1");
            // A component command on the picked model. The app answers it from the command's
            // response schema.
            var call = hub.InvokeMethodAsync("phone1", "thermostat1*getMaxMinReport", "\"2026-12-10T00:00:00Z\"", 20);
            // The methods tab icon turns green once the call has arrived.
            host.WaitFor(() => host.Screen().Contains("male_selected_green3"), "the command");
            host.Do("tap navigation_methods");
            host.Do("tap listView 0");
            host.Do("tap listView 0 0");
            host.Do("tap T1Subscriber");
            host.Do("tap fab");
            var (status, payload) = await call;
            var report = JObject.Parse(payload);
            Assert.Equal(200, status);
            Assert.Equal(JTokenType.Float, report["maxTemp"].Type);
            Assert.Equal(JTokenType.Date, report["startTime"].Type);
        }

        [Fact]
        public async Task AMethodIsAcceptedThenReportedAndAnotherGetsBadRequest()
        {
            Connect();
            var accepted = hub.InvokeMethodAsync("phone1", "reboot", "{}", 20);
            host.Do("tap navigation_methods");
            host.Do("tap listView 0");
            host.Do("tap listView 0 0");
            host.Do("tap T1Subscriber");
            // The long press opens the command menu. commandSuccess answers 202 Inprocess and
            // prepares a reported-properties patch, and fab sends that patch.
            host.Do("long etJSON");
            host.Do("tap commandSuccess");
            Assert.Equal((202, "{\"status\":\"Inprocess\"}"), await accepted);
            Assert.StartsWith("$iothub/twin/PATCH/properties/reported/?$rid=", host.Text("etTopic"));
            host.Do("tap fab");
            // The reported patch carries a single property named after the method.
            Assert.Equal("reboot", JObject.Parse(Received("phone1", "reported").Body).Properties().Single().Name);

            // A second call answered through commandFailure gets 400 Bad Request.
            var refused = hub.InvokeMethodAsync("phone1", "reboot", "{}", 20);
            host.WaitFor(() => host.Screen().Contains("male_selected_green3"), "the second call");
            host.Do("tap listView 0 0");
            host.Do("long etJSON");
            host.Do("tap commandFailure");
            Assert.Equal((400, "{\"status\":\"Bad Request\"}"), await refused);
        }

        [Fact]
        public void DpsJsonWithDeviceIdRegistersAndConnects()
        {
            // After phone1 is connected, scanning DPS JSON for the enrolled phone2 registers and
            // connects phone2. The first device is disconnected, and the log shows the new
            // connection string.
            Connect();
            host.Do("tap menu_ioth2c_connect");
            host.Do("tap dialog Cancel");
            Scan(Dps("phone2", HubFixture.Phone2Key));
            WaitConnected(2);
            Assert.True(hub.Devices["phone2"].Connected);
            host.WaitFor(() => !hub.Devices["phone1"].Connected, "the first device's connection closed");
            Assert.Contains("HostName=app6-hub.azure-devices.net;DeviceId=phone2;", host.Text("log"));
        }

        [Fact]
        public void DpsJsonWithoutDeviceIdAsksForItAndConnects()
        {
            // With only the group key and no device id, the app asks for an id. The typed phone7
            // is registered and connected.
            Scan(Dps(null, HubFixture.GroupKey));
            host.Do("type dialog phone7");
            host.Do("tap dialog OK");
            WaitConnected();
            Assert.True(hub.Devices["phone7"].Connected);
            host.WaitFor(() => host.Screen().Contains("\"IoTPnP/phone7\""), "the device id in the title");
        }

        [Fact]
        public void DisconnectAndReconnectFromTheToolbarMenu()
        {
            Connect();
            // Connect and disconnect come from the toolbar long-press menu. The toast counts rise
            // by one per cycle because Shown keeps history.
            host.Do("long toolbar");
            host.Do("tap menu_iot_disconnect");
            host.WaitFor(() => Count("Toast: Device is disconnected.") == 1 && !hub.Devices["phone1"].Connected, "the disconnection");
            host.Do("long toolbar");
            host.Do("tap menu_iot_connect");
            host.WaitFor(() => Count("Toast: Device is connected.") == 2 && hub.Devices["phone1"].Connected, "the reconnection");

            PickModel("thermostat1");
            host.Do("long toolbar");
            host.Do("tap menu_iot_disconnect");
            host.WaitFor(() => Count("Toast: Device is disconnected.") == 2, "the second disconnection");
            host.Do("long toolbar");
            // This menu item reconnects while announcing the picked model id, which the Hub
            // records on the device.
            host.Do("tap menu_iot_connect_modelid");
            host.WaitFor(() => Count("Toast: Device is connected.") == 3 && hub.Devices["phone1"].ModelId == Model, "the reconnection with the model id");
        }

        [Fact]
        public void AModelIsPickedWithAComponent()
        {
            // A model can be picked without a connection. The methods list then shows only the
            // selected component's commands.
            PickModel("thermostat1");
            Assert.Contains("thermostat1:\n{\n  \"temperature\": \"$double\"\n}", host.Text("log"));
            host.Do("tap navigation_methods");
            Assert.Contains("\"thermostat1*getMaxMinReport\"", host.Text("listView"));
            Assert.DoesNotContain("thermostat2", host.Text("listView"));
        }

        [Fact]
        public void AModelIsAddedByIdThenUnpluggedAndRemovedFromTheList()
        {
            // Adds a model by typing its id. Choosing none then unplugs it.
            host.Do("tap menu_model_adddevicetemplate");
            host.Do("tap dialog Add");
            host.Do("type dialog dtmi:com:example:Thermostat;1");
            host.Do("tap dialog OK");
            host.WaitFor(() => host.Text("toolbarSubtitle") == "Model: Thermostat, Component: (Default)", "the added model");
            host.Do("tap menu_model_adddevicetemplate");
            host.Do("tap dialog none");
            host.WaitFor(() => host.Text("toolbarSubtitle") == "No Model assigned", "the unplugged model");
            Assert.Contains("Device template unplugged:\ndtmi:com:example:Thermostat;1", host.Text("log"));

            host.Do("tap menu_model_adddevicetemplate");
            // Long-pressing an entry and confirming removes it from the model list. The list then
            // lacks Thermostat;1 but still offers the controller model.
            host.Do("long dialog 4");
            host.Do("tap dialog OK");
            host.Do("tap menu_model_adddevicetemplate");
            Assert.Contains("dtmi:com:example:TemperatureController;2", host.Shown.Last());
            Assert.DoesNotContain("Thermostat;1", host.Shown.Last());
        }

        [Fact]
        public void InfoTelemetryCommandsAndPropertiesViewsWriteTheLog()
        {
            // Each menu view appends an entry for the selected component to the log.
            PickModel("thermostat2");
            host.Do("tap menu_log_info");
            Assert.Contains("Model:\nModelId: " + Model, host.Text("log"));
            host.Do("tap menu_model_telemetry");
            Assert.Contains("thermostat2, TelemetryData:\n{", host.Text("log"));
            host.Do("tap menu_model_properties");
            Assert.Matches(@"^\[.*\] thermostat2:\nReadOnlyProperties:\n\{\n  ""thermostat2"": \{", host.Text("log"));
            host.Do("tap menu_model_commands");
            Assert.Matches(@"^\[.*\] thermostat2\n", host.Text("log"));
        }

        [Fact]
        public async Task ACloudToDeviceMessageArrives()
        {
            Connect();
            // A cloud-to-device message with a method-name property is listed under that name,
            // with body and header shown in the events view.
            Assert.True(await hub.SendC2DAsync("phone1", "{\"volume\":3}", "method-name=ring"));
            host.Do("tap navigation_events");
            host.Do("tap listView 0");
            host.Do("tap listView 0 0");
            Assert.Contains("\"ring\"", host.Text("listView"));
            Assert.Contains("\"volume\": 3", host.Text("etEditLog"));
            Assert.Contains("method-name=ring", host.Text("etHeadLog"));
        }

        [Fact]
        public async Task ADesiredPatchAndTheTwinResponseArrive()
        {
            Connect();
            // A desired patch lights the twin tab. Group 0 holds the patch, and group 1 holds a
            // twin document with a desired section.
            await hub.PatchDesiredAsync("phone1", "{\"telemetryPeriod\":\"PT5S\"}");
            host.WaitFor(() => host.Screen().Contains("twins_selected_green3"), "the desired patch");
            host.Do("tap navigation_twin");
            host.Do("tap listView 0");
            host.Do("tap listView 0 0");
            Assert.Contains("\"telemetryPeriod\": \"PT5S\"", host.Text("etEditModel"));
            host.Do("tap listView 1");
            host.Do("tap listView 1 0");
            Assert.Contains("\"desired\"", host.Text("etEditModel"));
        }

        [Fact]
        public void ReportedPropertiesAreFixedThenSent()
        {
            Connect();
            PickModel("thermostat1");
            host.Do("tap navigation_twin");
            host.Do("tap listView 1");
            host.Do("tap T1Subscriber");
            // The reported-properties template shows placeholders, and commandFixValues replaces
            // them with real values. The same number must then appear in the Hub's stored twin.
            Assert.Contains("\"maxTempSinceLastReboot\": \"$double\"", host.Text("etJSON"));
            host.Do("long etJSON");
            host.Do("tap commandFixValues");
            var value = JObject.Parse(host.Text("etJSON"))["thermostat1"]["maxTempSinceLastReboot"];
            Assert.Equal(JTokenType.Float, value.Type);
            host.Do("tap fab");
            Received("phone1", "reported");
            Assert.Equal(value.Value<double>(), hub.Twin("phone1")["reported"]["thermostat1"]["maxTempSinceLastReboot"].Value<double>());
        }

        [Fact]
        public void TelemetryIsSentOnTheEditedTopic()
        {
            Connect();
            host.Do("tap navigation_iot_telemetry");
            host.Do("tap T3Telemetry");
            // The topic is edited to add a $.sub property, which the Hub records as the message
            // component.
            host.Do("long pubTopic");
            host.Do("type dialog devices/phone1/messages/events/$.sub=edited");
            host.Do("tap dialog OK");
            host.Do("long log2");
            host.Do("tap telemetryD2CEdit");
            host.Do("type log2 {\"dataDouble\":\"$double\",\"note\":\"typed\"}");
            host.Do("tap fab");
            var message = Received("phone1", "telemetry");
            Assert.Equal("edited", message.Component);
            Assert.Equal(JTokenType.Float, JObject.Parse(message.Body)["dataDouble"].Type);
            Assert.Equal("typed", JObject.Parse(message.Body)["note"].Value<string>());
            host.WaitFor(() => host.Text("log3").Contains(message.Body), "the sent telemetry in the D2C view");
        }

        /// <summary>
        /// Types a JSON array of count telemetry items sharing a fresh mark and creation time.
        /// Sending it asks for confirmation before batching. The mark lets Sent count this batch
        /// alone in the shared Hub.
        /// </summary>
        string TypeBatch(int count)
        {
            var mark = Guid.NewGuid().ToString("N");
            Connect();
            PickModel("thermostat1");
            host.Do("tap navigation_iot_telemetry");
            host.Do("tap T3Telemetry");
            host.Do("long log2");
            host.Do("tap telemetryD2CEdit");
            var now = DateTime.UtcNow.ToString("o");
            host.Do("type log2 " + new JArray(Enumerable.Range(0, count).Select(i => new JObject { ["temperature"] = i, ["mark"] = mark, ["_eventcreationtime"] = now })).ToString(Formatting.None));
            host.Do("tap fab");
            host.Do("tap dialog YES");
            return mark;
        }

        int Sent(string mark)
        {
            // The Hub can add messages while this counts, so the list is read under its own lock.
            lock (hub.Messages)
                return hub.Messages.Count(m => m.Kind == "telemetry" && m.Body.Contains(mark));
        }

        [Fact]
        public void ABatchIsSentOverHttps()
        {
            var mark = TypeBatch(3);
            host.WaitFor(() => host.Saw("Toast: Done, sent 3 telemetry events."), "the batch");
            Assert.Equal(3, Sent(mark));
            Assert.Contains("Batching done:\ndowncounter = 0", host.Text("log"));
        }

        [Fact]
        public void ABatchIsAborted()
        {
            // A thousand items leave time to tap the down counter and abort. Some, but not all,
            // must have been sent.
            var mark = TypeBatch(1000);
            host.Do("tap downcounter");
            host.Do("tap dialog YES");
            host.WaitFor(() => host.Saw("Toast: Batching process aborted by user at downcounter = "), "the abort");
            Assert.InRange(Sent(mark), 1, 999);
        }

        [Fact]
        public void IoTCentralGivesTheTemplateAndTheTelemetry()
        {
            // DPS JSON with a model id makes the app ask for a component. The Central API token
            // then fetches the device template, and the telemetry query for phone2 over PT5M must
            // return the value just sent.
            Scan(Dps("phone2", HubFixture.Phone2Key, Model));
            host.Do("tap dialog thermostat1");
            WaitConnected();
            host.Do("tap menu_model_default");
            host.Do("scan " + hub.ApiToken);
            host.Do("tap dialog OK");
            host.WaitFor(() => host.Text("log").Contains("\n@id=" + Model + "\nmodelId=" + Model), "the device template");

            host.Do("tap navigation_iot_telemetry");
            host.Do("tap fab");
            var sent = JObject.Parse(Received("phone2", "telemetry").Body);
            host.Do("tap menu_ioth2c_default");
            host.Do("tap dialog OK");
            host.Do("tap dialog phone2");
            host.Do("tap dialog PT5M");
            host.WaitFor(() => host.Saw("Toast: 1 events WITHIN_WINDOW(PT5M)"), "the telemetry query");
            Assert.Equal(sent["temperature"].Value<double>(), JArray.Parse(host.Text("log2"))[0]["temperature"].Value<double>());
        }

        [Fact]
        public void TheLogIsSavedByFileUpload()
        {
            Connect();
            PickModel("thermostat1");
            var log = host.Text("log");
            // Saving the log uploads it as a blob under the device, model display name and
            // component. The blob content must equal the log text.
            host.Do("tap menu_log_save");
            host.WaitFor(() => host.Saw("Toast: Uploading Temperature Controller/thermostat1/log.json succeded."), "the upload");
            Assert.Equal(log, Encoding.UTF8.GetString(hub.Blobs.Single(b => b.Key.EndsWith("/phone1/Temperature Controller/thermostat1/log.json")).Value));
        }

        [Fact]
        public void ItemsAreRemovedAndCleared()
        {
            Connect();
            // Two calls with a short timeout are left unawaited. Both arrive as children 0 and 1
            // of group 0.
            hub.InvokeMethodAsync("phone1", "reboot", "{}", 1);
            hub.InvokeMethodAsync("phone1", "reboot", "{}", 1);
            host.Do("tap navigation_methods");
            host.Do("tap listView 0");
            host.Do("tap listView 0 1");
            host.Do("tap navigation_methods");
            // Removing the selected child 1 leaves child 0. The clear actions then empty the list
            // and the log.
            host.Do("tap menu_events_commands_removeselected");
            Assert.Contains("0 0:", host.Text("listView"));
            Assert.DoesNotContain("0 1:", host.Text("listView"));
            host.Do("tap listView 0");
            host.Do("tap navigation_methods");
            host.Do("tap menu_events_all_clear");
            host.Do("tap listView 0");
            Assert.Contains("v 0:", host.Text("listView"));
            Assert.DoesNotContain("0 0:", host.Text("listView"));
            host.Do("tap menu_events_commands_clear");
            Assert.Equal("(empty list)", host.Text("listView"));
            host.Do("tap navigation_log_model");
            host.Do("tap menu_log_clear");
            Assert.Equal("", host.Text("log"));
        }

        [Fact]
        public void AboutShowsTheVersion()
        {
            host.Do("tap menu_about");
            Assert.Contains("Dialog: About\n  IoTPnP version 1.0 is a simple mobile app/device", host.Shown.Last());
        }

        [Fact]
        public void StateIsKeptAcrossStopAndRestartAndANewStart()
        {
            // A stop and restart of the same Host reconnects by itself and restores the log and
            // subtitle. A method call then times out with 504, yet it is still listed, and no
            // extra connect toast appears. A new Host on the same directory restores the log,
            // title and model menu.
            Connect();
            PickModel("thermostat1");
            var log = host.Text("log");
            host.Stop();
            host.Restart();
            host.WaitFor(() => Count("Toast: Device is connected.") >= 2, "the connection at the restart");
            Assert.Equal(log, host.Text("log"));
            Assert.Equal("Model: Temperature Controller, Component: thermostat1", host.Text("toolbarSubtitle"));
            Assert.Equal(504, hub.InvokeMethodAsync("phone1", "reboot", "{}", 1).Result.Status);
            host.Do("tap navigation_methods");
            host.Do("tap listView 1");
            Assert.Contains("1 0:", host.Text("listView"));
            Assert.Equal(2, Count("Toast: Device is connected."));
            host.Stop();
            host = Launch();
            Assert.Equal(log, host.Text("log"));
            Assert.Contains("\"IoTPnP/phone1\"", host.Screen());
            Assert.Contains("menu_log_model \"Model\"", host.Screen());
        }

        [Fact]
        public void TheSendButtonRefusesAnEmptyTopicAndJsonThatIsNotValid()
        {
            Connect();
            host.Do("tap navigation_iot_telemetry");
            host.Do("tap T3Telemetry");
            host.Do("long pubTopic");
            // Typing with no text leaves the topic empty, which the send button refuses. Truncated
            // JSON in the twin editor is refused too.
            host.Do("type dialog");
            host.Do("tap dialog OK");
            host.Do("tap fab");
            host.WaitFor(() => host.Saw("Snackbar: Topic is empty."), "the empty topic");

            host.Do("tap navigation_twin");
            host.Do("tap listView 1");
            host.Do("tap T1Subscriber");
            host.Do("long etJSON");
            host.Do("tap telemetryD2CEdit");
            host.Do("type etJSON {\"dominantColor\":");
            host.Do("tap navigation_twin");
            host.Do("tap fab");
            host.WaitFor(() => host.Saw("Snackbar: Not valid json data."), "the invalid json");
        }

        [Fact]
        public void TextsThatGiveNoConnectionAndNoConnectionString()
        {
            // Without a stored connection string, the toolbar long press only shows a toast.
            host.Do("long toolbar");
            Assert.Equal("Toast: Missing a device connectionString.", host.Shown.Last());
            Connect();
            host.Do("tap menu_ioth2c_connect");
            host.Do("tap dialog Cancel");
            // Text that is neither a connection string nor DPS JSON is refused. Sending telemetry
            // then reports that the device is not connected.
            Scan("hello");
            host.WaitFor(() => host.Saw("Toast: Can't create a connection string"), "the refused text");
            host.Do("tap navigation_iot_telemetry");
            host.Do("tap fab");
            host.WaitFor(() => host.Saw("Snackbar: Device is not connected."), "the missing connection string");

            host.Do("tap navigation_log_model");
            host.Do("tap menu_ioth2c_connect");
            host.Do("tap dialog Cancel");
            // A device id with uppercase letters or an underscore is refused before registration.
            Scan(Dps("Phone_7", HubFixture.GroupKey));
            host.WaitFor(() => host.Saw("Toast: Invalid format: DeviceID must be alphanumeric, lowercase"), "the refused device id");
        }

        [Fact]
        public void ApiTokensThatAreNotValid()
        {
            Connect();
            host.Do("tap menu_model_default");
            // Backing out of the scanner reports an unrecognised code. Tokens lacking a signature,
            // or carrying an empty skn and a repeated sr, are refused with a dialog.
            host.Do("back");
            host.WaitFor(() => host.Saw("Toast: QR code is not recognized"), "the cancelled scan");
            host.Do("tap menu_model_default");
            host.Do("scan SharedAccessSignature sr=app6-central&skn=operator");
            host.WaitFor(() => host.Saw("Dialog: Not Valid ApiToken"), "the refused token");
            host.Do("tap dialog Cancel");
            host.Do("tap menu_model_default");
            host.Do("scan SharedAccessSignature sr=app6-central&skn&sr=other");
            host.WaitFor(() => host.Shown.Count(s => s.StartsWith("Dialog: Not Valid ApiToken")) == 2, "the malformed token refused");
        }

        [Fact]
        public void ModelIdsThatAreNotValid()
        {
            host.Do("tap menu_model_adddevicetemplate");
            host.Do("tap dialog Add");
            host.Do("type dialog dtmi:not a model id");
            // A malformed id disables OK, and Host throws HostException when asked to tap it. The
            // timeout is shortened so this fails fast, then restored.
            host.Timeout = TimeSpan.FromSeconds(1);
            Assert.Equal("The button OK is disabled.", Assert.Throws<HostException>(() => host.Do("tap dialog OK")).Message);
            host.Timeout = TimeSpan.FromSeconds(15);
            // A well-formed id that the repository lacks is logged and is not added to the model
            // list.
            host.Do("type dialog dtmi:com:example:Missing;1");
            host.Do("tap dialog OK");
            host.WaitFor(() => host.Text("log").Contains("ModelId:\ndtmi:com:example:Missing;1"), "the refused model");
            host.Do("tap menu_model_adddevicetemplate");
            Assert.Contains("dtmi:com:example:TemperatureController;2", host.Shown.Last());
            Assert.DoesNotContain("Missing", host.Shown.Last());
        }
    }
}
