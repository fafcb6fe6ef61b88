using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Google.Android.Material;
using Google.Android.Material.BottomNavigation;
using Google.Android.Material.Snackbar;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.Preference;
using ZXing.Mobile;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Android.Graphics;
using Android.Text;
using uPLibrary.Networking.M2Mqtt;
using uPLibrary.Networking.M2Mqtt.Messages;
using AndroidX.Core.Text;
using Android.Text.Method;
using AlertDialog = Android.App.AlertDialog;
using Color = Android.Graphics.Color;
using Environment = Android.OS.Environment;

namespace App6
{
    /// <summary>
    /// MainLauncher makes this the entry activity. AdjustResize shrinks the window when the soft
    /// keyboard opens, so the JSON editors stay reachable. The activity implements the
    /// bottom-navigation and expandable-list listener interfaces itself, which is why OnCreate
    /// passes this to each of the three Set...Listener calls.
    /// </summary>
    [Activity(Label = "@string/app_name", Theme = "@style/AppTheme.NoActionBar", WindowSoftInputMode = SoftInput.AdjustResize, MainLauncher = true)]
    public class MainActivity : AppCompatActivity, BottomNavigationView.IOnNavigationItemSelectedListener, ExpandableListView.IOnChildClickListener, ExpandableListView.IOnGroupClickListener
    {
        /// <summary>
        /// Static one-shot gate used by two flows. GetIoTConnection resets it, shows a Device Id
        /// dialog and blocks its worker until the dialog's DismissEvent sets it.
        /// QueryTelemetryData2 resets it when a device is picked and sets it on both its success
        /// and error paths before its finally waits. Because the field is static, every instance of
        /// the activity shares the same event.
        /// </summary>
        private static readonly ManualResetEvent resetEvent = new ManualResetEvent(false);
        /// <summary>
        /// Abort flag for SendTelemetryDataBatches. It is reset when a batch starts and set by the
        /// confirmation in Downcounter_Click. After each event is sent, it is polled with
        /// WaitOne(0), which reports the current state without blocking.
        /// </summary>
        private static readonly ManualResetEvent downcounterEvent = new ManualResetEvent(false);
        /// <summary>
        /// Upper bound used in two places. SendTelemetryDataBatches rejects arrays with more items
        /// than this, and QueryTelemetryData2 asks for at most this many rows with SELECT TOP, so a
        /// downloaded result can be replayed as one batch. With 1000, an array of 1001 objects
        /// fails before anything is sent.
        /// </summary>
        private readonly int batchingLimit = 1000; // Limited message batching size
        /// <summary>
        /// Fallback model list, used when neither the bundle nor the preferences hold a "Models"
        /// entry. The "none" entry is the unplug choice: selecting it in the template dialog
        /// removes the current model, and a long press on it refuses removal.
        /// </summary>
        private readonly List<string> listOfModelsDebug = new List<string>
          {
            "none",
            "dtmi:azureiot:PhoneAsADevice;2",
            "dtmi:azure:PhoneAsIoTDevice:Application;1",
            "dtmi:com:example:TemperatureController;2"
          };
        /// <summary>
        /// Default telemetry topic, where {0} receives the device id. The property bag after the
        /// path sets content type and encoding, and $.sub is left empty here. GetDeviceTemplate and
        /// GetIoTConnection build the same string with a component name appended. Example: id
        /// "dev1" gives
        /// "devices/dev1/messages/events/$.ct=application%2Fjson&amp;$.ce=utf-8&amp;$.sub=".
        /// </summary>
        private readonly string formatTelemetryTopic = "devices/{0}/messages/events/$.ct=application%2Fjson&$.ce=utf-8&$.sub=";
        private EditText log = null; //@+id/log
        /// <summary>
        /// Model ids offered by the device-template dialog. The dialog adds and removes entries in
        /// this same list, and the list is persisted as one newline-separated string.
        /// </summary>
        private List<string> ListOfModels = null;
        /// <summary>
        /// Central device state: connection string, id, ApiToken, last connection scan and the
        /// assigned ModelInfo. Whenever this object is replaced by deserialization,
        /// subscribers.Device has to be pointed at the new instance, as OnCreate and
        /// OnRestoreInstanceState do.
        /// </summary>
        private Device DeviceInfo = new Device();
        private ExpandableListView expandableList = null;
        /// <summary>
        /// Holds the Methods, Twin and Messages groups that the list adapter shows and that
        /// ForwardMessage fills from incoming messages. It is persisted as a JSON string under the
        /// "Subscribers" key.
        /// </summary>
        private Subscribers subscribers = new Subscribers();
        private AndroidX.AppCompat.Widget.Toolbar toolbar = null; //@+id/toolbar
        private Google.Android.Material.FloatingActionButton.FloatingActionButton fab = null; //@+id/fab {hide/show}
        /// <summary>
        /// Assigned in OnCreateOptionsMenu, so it is null for any navigation handled before the
        /// options menu exists. OnNavigationItemSelected therefore reaches it only through ?. or a
        /// null check.
        /// </summary>
        private IMenu optionsmenu = null;
        private ProgressBar progressBar = null;
        private TextView downcounter = null;
        private BottomNavigationView navigation = null; //@+id/navigation
        /// <summary>
        /// Editor holding the payload the telemetry view sends, as opposed to telemetryD2C below,
        /// which collects each payload after SendTelemetryData has published it.
        /// </summary>
        private EditText telemetryPub = null; //@+id/log2 
        private EditText telemetryD2C = null; //@+id/log3  (IoTHub D2C)
        private TextView telemetryPubTopic = null;
        /// <summary>
        /// Indented JSON shown on the telemetry page when no model id is assigned;
        /// UpdateState(ModelState.None) restores it.
        /// </summary>
        private string sampleTelemetryData = null;
        private string sampleTwinData = null;
        /// <summary>
        /// Instance used only to open connections. Publishing, twin requests, IsConnected and the
        /// connection events are all reached as static members of MqttConnection.
        /// </summary>
        private MqttConnection mqttConnection = null;
        /// <summary>
        /// The delegates are stored so that OnDestroy can remove exactly these handlers from the
        /// static events. Otherwise a static event would keep referencing this activity after it is
        /// destroyed and keep posting UI work to it.
        /// </summary>
        private EventHandler<MqttClient> onConnected, onDisconnected;
        private EventHandler<MqttMsgPublishEventArgs> onMessageReceived;
        private EventHandler<MqttMsgPublishedEventArgs> onPublishedReceived;
        private EventHandler<MqttMsgSubscribedEventArgs> onSubscribedReceived;
        private EventHandler<MqttMsgUnsubscribedEventArgs> onUnsubscribedReceived;
        private EventHandler<Exception> onErrorAtSending, onErrorAtCreateConnection;

        /// <summary>
        /// Platform initialisation runs before SetContentView, and every FindViewById runs after
        /// it, because the views exist only once the layout is inflated. Restored state is read
        /// before the floating button, toolbar and MQTT connection are configured, since all three
        /// depend on DeviceInfo.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Xamarin.Essentials has to be initialised with the activity before the vibration in
            // QRScanner and the permission forwarding in OnRequestPermissionsResult can work.
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Xamarin.Forms.Forms.Init(this, savedInstanceState);
            SetContentView(Resource.Layout.activity_main);
            // Prepares the ZXing scanner used by QRScanner.
            ZXing.Net.Mobile.Forms.Android.Platform.Init();

            toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            navigation = FindViewById<BottomNavigationView>(Resource.Id.navigation);
            navigation.SetOnNavigationItemSelectedListener(this);
            progressBar = FindViewById<ProgressBar>(Resource.Id.progressBar);
            downcounter = FindViewById<TextView>(Resource.Id.downcounter);
            // Tapping the countdown shown during a batch opens the abort confirmation.
            downcounter.Click += Downcounter_Click;

            //@layout/content_main
            log = FindViewById<EditText>(Resource.Id.log);
            // The main log is multi-line, and the click listener is cleared so taps do nothing
            // beyond the default EditText behaviour.
            log.SetSingleLine(false);
            log.SetOnClickListener(null);
            // Screen width divided by display density; for example, 1080 pixels at density 2.625
            // gives 411. The value becomes the minimum width of the D2C log below, and
            // menu_ioth2c_clear recomputes it the same way.
            var widthPixels = (int)(Resources.DisplayMetrics.WidthPixels / Resources.DisplayMetrics.Density);

            //@layout/content_provisioning
            telemetryD2C = FindViewById<EditText>(Resource.Id.log3);
            telemetryD2C.SetSingleLine(false);
            telemetryD2C.SetOnClickListener(null);
            telemetryD2C.SetMinWidth(widthPixels);
            // RequestLayout makes the new minimum width take effect.
            telemetryD2C.RequestLayout();

            //@layout/content_provisioning_dps
            telemetryPubTopic = FindViewById<TextView>(Resource.Id.pubTopic);
            // InputTypes.Null keeps the soft keyboard from editing the topic; it changes only
            // through the long-press dialog in TelemetryTopic_Click.
            telemetryPubTopic.SetRawInputType(InputTypes.Null);
            telemetryPubTopic.LongClick += TelemetryTopic_Click;
            telemetryPub = FindViewById<EditText>(Resource.Id.log2);  //Publiser=Telemetry
            // The payload editor starts read-only; the telemetryD2CEdit context-menu toggle
            // switches it to ClassText.
            telemetryPub.SetRawInputType(InputTypes.Null);
            // The button is enabled only while the text passes IsJsonValid or IsJArrayValid,
            // matching the object and array shapes FabOnClick can send as telemetry. The handler
            // reads the fab field when the event fires, and fab is assigned further down in
            // OnCreate, so the text must not change before that point.
            telemetryPub.TextChanged += (sender, e) => fab.Enabled = e.Text.ToString().IsJsonValid() || e.Text.ToString().IsJArrayValid();

            //@layout/content_pubsub[+id/etJSON]
            FindViewById<EditText>(Resource.Id.etJSON).TextChanged += (sender, e) =>
            {
                // Copies each edit of etJSON into the selected child's Publisher.Body, so the list
                // item keeps the edited reply. With no adapter, no selected child or no publisher,
                // the chain yields null and nothing is stored.
                var publisher = ((ExpandableListAdapter)expandableList?.ExpandableListAdapter)?.SelectedChild?.Publisher;
                if (publisher != null)
                    publisher.Body = e.Text.ToString();
                // Only IsJsonValid is consulted here; the array check used by the telemetry editor
                // does not apply to twin and method payloads.
                fab.Enabled = e.Text.ToString().IsJsonValid();
            };

            // These four tabs switch the telemetry flipper between the publisher editor and the
            // D2C log. TelemetryTabs_Click ignores taps on tabs whose background is not the
            // expected colour.
            FindViewById<TextView>(Resource.Id.T3TelemetryD2C).Click += TelemetryTabs_Click;
            FindViewById<TextView>(Resource.Id.T3Telemetry).Click += TelemetryTabs_Click;
            FindViewById<TextView>(Resource.Id.T7ProvisioningDPS).Click += TelemetryTabs_Click;
            FindViewById<TextView>(Resource.Id.T8Provisioning).Click += TelemetryTabs_Click;

            // These tabs switch the pub/sub flipper. The labels they compare against are rewritten
            // by OnGroupClick, OnChildClick and the twin navigation case.
            FindViewById<TextView>(Resource.Id.T1Model).Click += PubSubTabs_Click;
            FindViewById<TextView>(Resource.Id.T1Subscriber).Click += PubSubTabs_Click;
            FindViewById<TextView>(Resource.Id.T2Model).Click += PubSubTabs_Click;
            FindViewById<TextView>(Resource.Id.T2Publisher).Click += PubSubTabs_Click;

            // Apart from the toolbar, only these two editors get a context menu.
            // OnCreateContextMenu builds it for an EditText only while the floating button is
            // visible.
            RegisterForContextMenu(FindViewById<EditText>(Resource.Id.etJSON));
            RegisterForContextMenu(telemetryPub);

            //Lifecycle: the system may sometimes destroy methods due to resource constraints. 
            //Make sure you can reconstruct the instance state later by using Bundle onSaveInstanceState(Bundle outState) 
            //and onCreate(Bundle) or onRestoreInstanceState(Bundle).
            var preferences = AndroidX.Preference.PreferenceManager.GetDefaultSharedPreferences(this);
            var prefEditor = preferences.Edit();

            //Log
            log.Text = savedInstanceState?.GetString("Log") ?? preferences.GetString("Log", string.Empty);
            //Subscribers
            subscribers = JsonConvert.DeserializeObject<Subscribers>(savedInstanceState?.GetString("Subscribers") ?? preferences.GetString("Subscribers", JsonConvert.SerializeObject(subscribers)));
            //Models
            var ListOfModelsTmp = savedInstanceState?.GetString("Models") ?? preferences.GetString("Models", string.Join('\n', listOfModelsDebug));
            // Splitting on newlines with RemoveEmptyEntries drops blank lines; for example,
            // "none\ndtmi:a;1\n\n" becomes the two entries "none" and "dtmi:a;1".
            ListOfModels = new List<string>(ListOfModelsTmp.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
            //Device
            DeviceInfo = JsonConvert.DeserializeObject<Device>(savedInstanceState?.GetString("Device") ?? preferences.GetString("Device", "{}"));

            prefEditor.Commit();
            // Points the deserialized subscribers at the same Device object the activity later
            // mutates, since the two objects were read from separate JSON strings.
            subscribers.Device = DeviceInfo;

            // Serializing an anonymous object and reparsing it yields indented JSON. The "$double"
            // strings are passed to PnP.UpdateValues when FabOnClick sends the payload, and the
            // Fix values item is enabled only when such a "$ value is present.
            sampleTelemetryData = JToken.Parse(JsonConvert.SerializeObject(new { dataDouble = "$double", dataInteger = "$double", dataBoolean = "$double" })).ToString(Formatting.Indented);
            // Sample twin payload, prepared the same way as the telemetry sample.
            sampleTwinData = JToken.Parse(JsonConvert.SerializeObject(new { dominantColor = 123 })).ToString(Formatting.Indented);

            fab = FindViewById<Google.Android.Material.FloatingActionButton.FloatingActionButton>(Resource.Id.fab);
            // The button starts disabled when no connection string is stored.
            fab.Enabled = !string.IsNullOrEmpty(DeviceInfo.ConnectionString);
            fab.Click += FabOnClick;

            // The title is the app name followed by "/" and the device id; with no id it ends with
            // a bare slash.
            toolbar.Title = Resources.GetString(Resource.String.app_name) + "/" + DeviceInfo.Id;
            // Registers the toolbar for a context menu, so a long press opens the connect and
            // disconnect menu built in OnCreateContextMenu.
            toolbar.SetOnCreateContextMenuListener(this); //OnCreateContextMenu
            SetSupportActionBar(toolbar);
            SupportActionBar.SetIcon(Resource.Drawable.appiconmono);

            expandableList = (ExpandableListView)FindViewById(Resource.Id.listView);
            expandableList.SetOnChildClickListener(this);
            expandableList.SetOnGroupClickListener(this);

            // Event handlers are attached before any connection is opened, so an early OnConnected
            // or OnErrorAtCreateConnection is not missed.
            mqttConnection = MqttConnectionSetup();
            if (!string.IsNullOrEmpty(DeviceInfo?.ConnectionString))
            {
                var (hostname, deviceId, username, sasToken) = (SharedAccessSignatureBuilder.GetMqttInfoFromConnectionString(DeviceInfo?.ConnectionString));
                // GetAwaiter() only obtains the awaiter and does not wait. The connection attempt
                // continues in the background, and its outcome is reported through the connection
                // events.
                mqttConnection.CreateMqttConnection(hostname, deviceId, username, sasToken).GetAwaiter();
            }

            // Writes the model and component into the toolbar subtitle.
            UpdateToolbarStatus();
        }
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Forwards permission results to Xamarin.Essentials, so permission requests it started
            // can complete.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
        /// <summary>
        /// Writes the same four keys that OnCreate and OnRestoreInstanceState read. Renaming a key
        /// here has to be mirrored there and in OnStop.
        /// </summary>
        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            outState.PutString("Models", string.Join('\n', ListOfModels) ?? "");
            outState.PutString("Log", log.Text ?? "");
            outState.PutString("Device", JsonConvert.SerializeObject(DeviceInfo));
            outState.PutString("Subscribers", JsonConvert.SerializeObject(subscribers));
        }
        /// <summary>
        /// Rebuilds the log, model list, device and subscribers from the bundle and relinks
        /// subscribers.Device to the new DeviceInfo. This callback arrives on the UI thread, where
        /// RunOnUiThread runs the action at once.
        /// </summary>
        protected override void OnRestoreInstanceState(Bundle savedInstanceState)
        {
            base.OnRestoreInstanceState(savedInstanceState);
            if (savedInstanceState != null)
            {
                RunOnUiThread(() =>
                {
                    FindViewById<TextView>(Resource.Id.log).Text = savedInstanceState.GetString("Log", "");
                    // Models are split the same way as in OnCreate, so blank lines are dropped.
                    ListOfModels = new List<string>(savedInstanceState.GetString("Models").Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
                    FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar).Title = Resources.GetString(Resource.String.app_name) + "/" + DeviceInfo.Id;
                    DeviceInfo = JsonConvert.DeserializeObject<Device>(savedInstanceState?.GetString("Device", "{}"));
                    subscribers = JsonConvert.DeserializeObject<Subscribers>(savedInstanceState?.GetString("Subscribers"));
                    // The link is redone here because both objects were just replaced by new
                    // deserialized instances.
                    subscribers.Device = DeviceInfo;
                });
            }
        }
        protected override void OnStart()
        {
            base.OnStart();
        }
        /// <summary>
        /// Persists models, log, device and subscribers to the default shared preferences each time
        /// the activity stops. Commit writes synchronously, so the data is stored before OnStop
        /// returns. OnCreate falls back to these values when it gets no bundle.
        /// </summary>
        protected override void OnStop()
        {
            base.OnStop();
            var preferences = AndroidX.Preference.PreferenceManager.GetDefaultSharedPreferences(this);
            var prefEditor = preferences.Edit();
            prefEditor.PutString("Models", string.Join('\n', ListOfModels) ?? "");
            prefEditor.PutString("Log", log?.Text ?? "");
            prefEditor.PutString("Device", JsonConvert.SerializeObject(DeviceInfo));
            prefEditor.PutString("Subscribers", JsonConvert.SerializeObject(subscribers));
            prefEditor.Commit();
        }
        /// <summary>
        /// Detaches every handler that MqttConnectionSetup attached to the static MqttConnection
        /// events, using the stored delegate fields.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            MqttConnection.OnConnected -= onConnected;
            MqttConnection.OnDisconnected -= onDisconnected;
            MqttConnection.OnMessageReceived -= onMessageReceived;
            MqttConnection.OnPublishedReceived -= onPublishedReceived;
            MqttConnection.OnSubscribedReceived -= onSubscribedReceived;
            MqttConnection.OnUnsubscribedReceived -= onUnsubscribedReceived;
            MqttConnection.OnErrorAtSending -= onErrorAtSending;
            MqttConnection.OnErrorAtCreateConnection -= onErrorAtCreateConnection;
        }
        /// <summary>
        /// Re-runs the selection handler for the current bottom-navigation item, which rebuilds
        /// that view from the current state. Connect, disconnect and model changes call it.
        /// </summary>
        public void RefreshNavigationItemSelected()
        {
            OnNavigationItemSelected(navigation.Menu.FindItem(navigation.SelectedItemId));
        }

        #region Controler
        /// <summary>
        /// Marks the tapped header as the only selection and fills the editors according to the
        /// header's category. Returning false lets the list still perform its own expand or
        /// collapse.
        /// </summary>
        public bool OnGroupClick(ExpandableListView parent, View clickedView, int groupPosition, long id)
        {
            // Cast<Header>() converts the Java object returned by the adapter into the managed
            // Header type.
            var itemGroup = ((ExpandableListAdapter)parent.ExpandableListAdapter).GetGroup(groupPosition).Cast<Header>();
            ((ExpandableListAdapter)parent.ExpandableListAdapter).UnselectAll();
            itemGroup.Selected = true;
            // The button is hidden first; of the categories below, only the Twin branch shows it
            // again.
            fab.Visibility = ViewStates.Invisible;
            FindViewById<EditText>(Resource.Id.etHead).Text = string.Empty;

            // For a method header, the Model tab shows the command definition stored in
            // Header.Model. etJSON shows Header.Tag, the response template that
            // AddCommandsToSubscriberModel builds with PnP.CreateResponsePayload.
            if (itemGroup.Category == "Methods")
            {
                FindViewById<TextView>(Resource.Id.T1Model).Text = $"Model";
                FindViewById<TextView>(Resource.Id.T2Model).Text = $"Model";
                FindViewById<TextView>(Resource.Id.T1Subscriber).Text = $"Response";
                FindViewById<TextView>(Resource.Id.T2Publisher).Text = $"Response";

                FindViewById<EditText>(Resource.Id.etEditModel).Text = (itemGroup?.Model ?? "").JsonFormatting(Newtonsoft.Json.Formatting.Indented);
                FindViewById<TextView>(Resource.Id.etTopic).Text = string.Empty;
                FindViewById<EditText>(Resource.Id.etJSON).Text = (itemGroup?.Tag as string).JsonFormatting(Newtonsoft.Json.Formatting.Indented);
            }
            else if (itemGroup.Category.StartsWith("Twin"))
            {
                FindViewById<TextView>(Resource.Id.T1Model).Text = $"Subscriber";
                FindViewById<TextView>(Resource.Id.T2Model).Text = $"Subscriber";
                FindViewById<TextView>(Resource.Id.T1Subscriber).Text = $"Publisher";
                FindViewById<TextView>(Resource.Id.T2Publisher).Text = $"Publisher";


                string json = (itemGroup.Category == "Twin") ? (DeviceInfo.ModelInfo?.SelectedComponent.ReadOnlyProperties ?? "{}") : (DeviceInfo.ModelInfo?.SelectedComponent.WriteableProperties ?? "{}");
                FindViewById<EditText>(Resource.Id.etJSON).Text = json.JsonFormatting(Newtonsoft.Json.Formatting.Indented) ?? "";

                // A header selection prepares a reported-property patch with request id 1.
                FindViewById<TextView>(Resource.Id.etTopic).Text = "$iothub/twin/PATCH/properties/reported/?$rid=1";

                fab.Visibility = ViewStates.Visible;
                // The send button is usable only while connected.
                fab.Enabled = MqttConnection.IsConnected;
            }
            else if (itemGroup.Category == "Messages")
            {
                // A message header has no single body to show, so the event editors are cleared.
                FindViewById<EditText>(Resource.Id.etEditLog).Text = string.Empty;
                FindViewById<TextView>(Resource.Id.etHeadLog).Text = string.Empty;
            }
            // Redraws the rows so the changed selection highlight appears.
            parent.InvalidateViews();
            return false;
        }
        /// <summary>
        /// Handles a tap on a received item. It selects the item, fills the subscriber and
        /// publisher panes for its category, and returns true so the list takes no further action
        /// on the click.
        /// </summary>
        bool ExpandableListView.IOnChildClickListener.OnChildClick(ExpandableListView parent, View clickedView, int groupPosition, int childPosition, long id)
        {
            var item = ((ExpandableListAdapter)parent.ExpandableListAdapter).GetChild(groupPosition, childPosition).Cast<Command>();
            ((ExpandableListAdapter)parent.ExpandableListAdapter).UnselectAll();
            item.Selected = true;
            // A child always shows the Subscriber/Publisher labels, even inside a method group,
            // where OnGroupClick had set Model/Response.
            FindViewById<TextView>(Resource.Id.T1Model).Text = $"Subscriber";
            FindViewById<TextView>(Resource.Id.T2Model).Text = $"Subscriber";
            FindViewById<TextView>(Resource.Id.T1Subscriber).Text = $"Publisher";
            FindViewById<TextView>(Resource.Id.T2Publisher).Text = $"Publisher";
            FindViewById<TextView>(Resource.Id.etHead).Text = item?.Subscriber?.Header;

            if (item.Category == "Methods")
            {
                FindViewById<EditText>(Resource.Id.etEditModel).Text = (item?.Subscriber?.Body ?? "").JsonFormatting(Newtonsoft.Json.Formatting.Indented);
                FindViewById<TextView>(Resource.Id.etTopic).Text = item?.Publisher?.Topic ?? "";
                FindViewById<EditText>(Resource.Id.etJSON).Text = item?.Publisher?.Body.JsonFormatting(Newtonsoft.Json.Formatting.Indented);
                // A request whose reply has already been sent (Replied) or rejected (Aborted)
                // hides the button. Other states, including Inprocess after a 202 accept, keep it
                // visible for a follow-up send.
                fab.Visibility = (item.Publisher?.Status == MsgStatus.Replied || item.Publisher?.Status == MsgStatus.Aborted) ? ViewStates.Invisible : ViewStates.Visible;
                fab.Enabled = FindViewById<EditText>(Resource.Id.etJSON).Text.ToString().IsJsonValid();
                // Replaces the green new-message icon set by onMessageReceived with the normal
                // selected icon.
                navigation.Menu.FindItem(Resource.Id.navigation_methods).SetIcon(Resource.Drawable.male_selected2);
            }
            else if (item.Category.StartsWith("Twin"))
            {
                FindViewById<EditText>(Resource.Id.etEditModel).Text = item.Subscriber?.Body?.JsonFormatting(Newtonsoft.Json.Formatting.Indented) ?? "";
                FindViewById<EditText>(Resource.Id.etJSON).Text = item.Publisher?.Body?.JsonFormatting(Newtonsoft.Json.Formatting.Indented) ?? "";
                // Without a prepared publisher, the topic defaults to a reported patch with
                // request id 0.
                FindViewById<TextView>(Resource.Id.etTopic).Text = item.Publisher?.Topic ?? "$iothub/twin/PATCH/properties/reported/?$rid=0";
                fab.Visibility = ViewStates.Visible;
                navigation.Menu.FindItem(Resource.Id.navigation_twin).SetIcon(Resource.Drawable.twins_selected2);
            }
            else if (item.Category == "Messages")
            {
                // Events are read-only, so the body and header go to the event editors and the
                // send button is hidden.
                FindViewById<EditText>(Resource.Id.etEditLog).Text = (item?.Subscriber?.Body ?? "").JsonFormatting(Newtonsoft.Json.Formatting.Indented);
                FindViewById<TextView>(Resource.Id.etHeadLog).Text = item?.Subscriber?.Header;
                fab.Visibility = ViewStates.Invisible;
            }
            // When disconnected, the button is forced off; when connected, the value chosen above
            // is kept.
            fab.Enabled = MqttConnection.IsConnected ? fab.Enabled : false;
            parent.InvalidateViews();
            return true;
        }

        /// <summary>
        /// Reacts only when the tapped tab's background matches 0xEEE9E9. The colour channels are
        /// masked to bytes and packed into a 24-bit RGB value without alpha; for example, R=0xEE,
        /// G=0xE9, B=0xE9 gives 0xEEE9E9. The background has to be a ColorDrawable, otherwise the
        /// cast yields null and reading Color throws.
        /// </summary>
        private void TelemetryTabs_Click(object sender, EventArgs e)
        {
            Color color = ((sender as TextView).Background as ColorDrawable).Color;
            var rgbColor = (color.R & 0x0ff) << 16 | (color.G & 0x0ff) << 8 | (color.B & 0x0ff);
            if (rgbColor == 0xEEE9E9)
            {
                string sendertab = (sender as TextView).Text.ToString();
                // "Publisher" shows flipper child 1; any other label shows child 0.
                // QueryTelemetryData2 also calls this method with the T3Telemetry view.
                FindViewById<ViewFlipper>(Resource.Id.flipD2C).DisplayedChild =
                    sendertab == "Publisher" ? 1 : 0; //telemetry or telemetryD2C
            }
        }
        /// <summary>
        /// Uses the same colour test as TelemetryTabs_Click. "Model" or "Subscriber" selects side 0
        /// and anything else side 1.
        /// </summary>
        private void PubSubTabs_Click(object sender, EventArgs e)
        {
            Color color = ((sender as TextView).Background as ColorDrawable).Color;
            var rgbColor = (color.R & 0x0ff) << 16 | (color.G & 0x0ff) << 8 | (color.B & 0x0ff);
            if (rgbColor == 0xEEE9E9)
            {
                string sendertab = (sender as TextView).Text.ToString();
                var dislayedChild = (sendertab == "Model" || sendertab == "Subscriber") ? 0 : 1;
                FindViewById<ViewFlipper>(Resource.Id.flipToglePubSub).DisplayedChild = dislayedChild;
                // The side is stored as a tag on the navigation view, keyed by the current item
                // id. This lets OnNavigationItemSelected reopen twin or methods on the side last
                // used.
                navigation.SetTag(navigation.SelectedItemId, dislayedChild);

                //fab interfactions
                var expandableListAdapter = (ExpandableListAdapter)expandableList.ExpandableListAdapter;
                // The button shows only on the publisher side, while connected, and when the
                // selected reply is not marked Replied. With no selected child, the null
                // comparison is true, so the first two conditions decide.
                fab.Visibility = (sendertab == "Publisher" && MqttConnection.IsConnected && expandableListAdapter?.SelectedChild?.Publisher.Status != MsgStatus.Replied) ?
                    ViewStates.Visible : ViewStates.Invisible;
            }
        }
        /// <summary>
        /// Resets the shared UI first: it hides all three content layouts and all option groups,
        /// clears the editors, makes them read-only and closes the keyboard. It then shows only the
        /// chosen view. Returning true marks the item selected; unknown ids return false.
        /// </summary>
        public bool OnNavigationItemSelected(IMenuItem item)
        {
            // Main View
            FindViewById<RelativeLayout>(Resource.Id.content_provisioning).Visibility = ViewStates.Gone;
            FindViewById<RelativeLayout>(Resource.Id.content_main).Visibility = ViewStates.Gone;
            FindViewById<RelativeLayout>(Resource.Id.content_provisioning_dps).Visibility = ViewStates.Gone;

            // optionsmenu is null until OnCreateOptionsMenu runs, so these calls do nothing on the
            // earliest selections.
            optionsmenu?.SetGroupVisible(Resource.Id.navigation_methods_options, false);
            optionsmenu?.SetGroupVisible(Resource.Id.navigation_twin_options, false);
            optionsmenu?.SetGroupVisible(Resource.Id.navigation_events_options, false);
            optionsmenu?.SetGroupVisible(Resource.Id.navigation_log_options, false);
            optionsmenu?.SetGroupVisible(Resource.Id.navigation_ioth2c_options, false);

            FindViewById<EditText>(Resource.Id.etEditModel).Text = string.Empty;
            FindViewById<TextView>(Resource.Id.etHead).Text = string.Empty;
            FindViewById<TextView>(Resource.Id.etHeadLog).Text = string.Empty;
            // Clears the edit-mode flag that the telemetryD2CEdit toggle keeps in Tag.
            FindViewById<EditText>(Resource.Id.etJSON).Tag = null;
            telemetryPub.SetRawInputType(InputTypes.Null);
            FindViewById<EditText>(Resource.Id.etJSON)?.SetRawInputType(InputTypes.Null);
            FindViewById<EditText>(Resource.Id.log2)?.SetRawInputType(InputTypes.Null);
            // Closes any keyboard left open by an edit session in the previous view.
            HideKeyboard(FindViewById<EditText>(Resource.Id.etJSON));
            switch (item.ItemId)
            {
                // Log/model view. Option items are enabled only for features the assigned model
                // provides, and the item title reads "Model" once a model exists.
                case Resource.Id.navigation_log_model:
                    if (optionsmenu != null)
                    {
                        optionsmenu.SetGroupVisible(Resource.Id.navigation_log_options, true);
                        optionsmenu.FindItem(Resource.Id.menu_log_model).SetTitle((DeviceInfo.ModelInfo == null) ? "Log" : "Model");
                        // Clearing is offered only when the log has text.
                        optionsmenu.FindItem(Resource.Id.menu_log_clear).SetEnabled(log.Text.Length > 0);

                        //Right Model buttons which are disabled if feature is not applicable (WOT)
                        optionsmenu.FindItem(Resource.Id.menu_model_default).SetEnabled(!string.IsNullOrEmpty(DeviceInfo?.Id));
                        optionsmenu.FindItem(Resource.Id.menu_model_telemetry).SetEnabled(!string.IsNullOrEmpty(DeviceInfo.ModelInfo?.SelectedComponent.Telemetry));
                        optionsmenu.FindItem(Resource.Id.menu_model_commands).SetEnabled(!string.IsNullOrEmpty(DeviceInfo.ModelInfo?.SelectedComponent.Name));
                        optionsmenu.FindItem(Resource.Id.menu_model_properties).SetEnabled(!string.IsNullOrEmpty(DeviceInfo.ModelInfo?.SelectedComponent?.ReadOnlyProperties) ||
                            !string.IsNullOrEmpty(DeviceInfo.ModelInfo?.SelectedComponent?.WriteableProperties));
                        // The all-components item is shown only when the model lists components.
                        optionsmenu.FindItem(Resource.Id.menu_model_all)?.SetVisible(!string.IsNullOrEmpty(DeviceInfo.ModelInfo?.AllComponents ?? ""));
                        // Saving the log uploads through the device connection, so it needs a
                        // connection string.
                        optionsmenu.FindItem(Resource.Id.menu_log_save).SetEnabled(!string.IsNullOrEmpty(DeviceInfo.ConnectionString));
                    }
                    fab.Visibility = ViewStates.Invisible;
                    FindViewById<RelativeLayout>(Resource.Id.content_provisioning).Visibility = ViewStates.Visible;
                    // The connected icon needs both a device id and a live connection.
                    SupportActionBar.SetIcon(!string.IsNullOrEmpty(DeviceInfo.Id) && MqttConnection.IsConnected ?
                        Resource.Drawable.appiconmono_connected : Resource.Drawable.appiconmono);
                    return true;
                // Telemetry view. With no model id, it shows the sample payload and the default
                // topic built from formatTelemetryTopic, using "?" for a missing id. With a model,
                // it shows the selected component's telemetry and topic.
                case Resource.Id.navigation_iot_telemetry:
                    // Context menus
                    optionsmenu?.SetGroupVisible(Resource.Id.navigation_ioth2c_options, true);
                    // Right Model buttons which are disabled if feature is not applicable (WOT)
                    optionsmenu?.FindItem(Resource.Id.menu_ioth2c_clear)?.SetEnabled(telemetryD2C.Text.Length > 0);
                    // Simulated data can be queried only when the component defines telemetry.
                    optionsmenu?.FindItem(Resource.Id.menu_ioth2c_default).SetEnabled(!string.IsNullOrEmpty(DeviceInfo?.ModelInfo?.SelectedComponent?.Telemetry));

                    // Main activity relative layout        
                    fab.Visibility = MqttConnection.IsConnected ? ViewStates.Visible : ViewStates.Invisible;
                    // The send button is shown only while connected.
                    FindViewById<RelativeLayout>(Resource.Id.content_provisioning_dps).Visibility = ViewStates.Visible;
                    telemetryPub.Text = ((string.IsNullOrEmpty(DeviceInfo?.ModelInfo?.ModelId)) ? JToken.Parse(sampleTelemetryData).ToString(Formatting.Indented) : DeviceInfo.ModelInfo?.SelectedComponent.Telemetry);
                    telemetryPubTopic.Text = (string.IsNullOrEmpty(DeviceInfo?.ModelInfo?.ModelId)) ? string.Format(formatTelemetryTopic, DeviceInfo?.Id ?? "?") : DeviceInfo?.ModelInfo?.SelectedComponent?.TelemetryTopic;

                    return true;
                case Resource.Id.navigation_twin:
                    // Context menus
                    optionsmenu?.SetGroupVisible(Resource.Id.navigation_twin_options, true);
                    // Right Model buttons which are disabled if feature is not applicable (WOT)
                    optionsmenu?.FindItem(Resource.Id.menu_twin_reported_request)?.SetEnabled(!string.IsNullOrEmpty(DeviceInfo.ModelInfo?.SelectedComponent.ReadOnlyProperties));
                    // Request and send rely on the model's read-only and writeable property
                    // templates respectively.
                    optionsmenu?.FindItem(Resource.Id.menu_twin_reported_send)?.SetEnabled(!string.IsNullOrEmpty(DeviceInfo.ModelInfo?.SelectedComponent.WriteableProperties));

                    fab.Visibility = ViewStates.Visible;
                    // Twin patches can be sent only while connected.
                    fab.Enabled = MqttConnection.IsConnected; //show the Publisher button
                                                              // Main activity all sublayouts which includes expandableList adapter
                    FindViewById<ExpandableListView>(Resource.Id.listView).Visibility = ViewStates.Visible;
                    FindViewById<LinearLayout>(Resource.Id.llHead).Visibility = ViewStates.Visible;
                    FindViewById<RelativeLayout>(Resource.Id.content_main).Visibility = ViewStates.Visible;  //<include include_pub_sub
                    FindViewById<ViewFlipper>(Resource.Id.flipMaster).DisplayedChild = 0;
                    // Restores the pub/sub side saved by PubSubTabs_Click for this item; the cast
                    // expects an int tag to be present.
                    FindViewById<ViewFlipper>(Resource.Id.flipToglePubSub).DisplayedChild = (int)navigation.GetTag(Resource.Id.navigation_twin);
                    // Makeside headers for Twin pub/sub
                    FindViewById<TextView>(Resource.Id.T1Model).Text = $"Subscriber";
                    FindViewById<TextView>(Resource.Id.T2Model).Text = $"Subscriber";
                    FindViewById<TextView>(Resource.Id.T1Subscriber).Text = $"Publisher";
                    FindViewById<TextView>(Resource.Id.T2Publisher).Text = $"Publisher";

                    // A new adapter is bound to subscribers.Twin on each visit.
                    expandableList.SetAdapter(new ExpandableListAdapter(this, subscribers.Twin, expandableList));
                    var expandableListAdapterTwin = (ExpandableListAdapter)expandableList.ExpandableListAdapter;
                    // A twin GET is published with the current RequestId; the call is not awaited.
                    MqttConnection.SendMessageToGetTheDeviceTwin(subscribers.RequestId).GetAwaiter();

                    expandableListAdapterTwin.ExpandAllOnLast();
                    // With nothing selected, the topic and payload editors are cleared so the
                    // previous view's content does not remain.
                    if (expandableListAdapterTwin.IsNoSelect)
                    {
                        FindViewById<TextView>(Resource.Id.etTopic).Text = string.Empty;
                        FindViewById<EditText>(Resource.Id.etJSON).Text = string.Empty;
                    }
                    return true;

                // Methods view. It uses the same layout as twin but is bound to
                // subscribers.Methods; the tab labels set by OnGroupClick or OnChildClick are
                // kept.
                case Resource.Id.navigation_methods:
                    optionsmenu?.SetGroupVisible(Resource.Id.navigation_methods_options, true);
                    fab.Visibility = ViewStates.Visible;
                    fab.Enabled = MqttConnection.IsConnected; //show the Publisher button
                                                              // Main activity all sublayouts which includes expandableList adapter
                    FindViewById<ExpandableListView>(Resource.Id.listView).Visibility = ViewStates.Visible;
                    FindViewById<LinearLayout>(Resource.Id.llHead).Visibility = ViewStates.Visible;
                    FindViewById<RelativeLayout>(Resource.Id.content_main).Visibility = ViewStates.Visible; //<include include_pub_sub
                    FindViewById<ViewFlipper>(Resource.Id.flipMaster).DisplayedChild = 0;   //T1..4 show tab number one
                    // Restores the pub/sub side stored for the methods item by PubSubTabs_Click.
                    FindViewById<ViewFlipper>(Resource.Id.flipToglePubSub).DisplayedChild = (int)navigation.GetTag(Resource.Id.navigation_methods);

                    expandableList.SetAdapter(new ExpandableListAdapter(this, subscribers.Methods, expandableList));
                    var expandableListAdapterMethods = (ExpandableListAdapter)expandableList.ExpandableListAdapter;
                    expandableListAdapterMethods.ExpandAllOnLast();
                    if (expandableListAdapterMethods.IsNoSelect)
                    {
                        FindViewById<TextView>(Resource.Id.etTopic).Text = string.Empty;
                        FindViewById<EditText>(Resource.Id.etJSON).Text = string.Empty;
                    }

                    // Remove-selected needs a selected child, and clear-all needs a non-empty
                    // selected group. The ?? false disables both when there is no adapter.
                    optionsmenu?.FindItem(Resource.Id.menu_events_commands_removeselected)?.SetEnabled(expandableListAdapterMethods?.IsSelectedChild ?? false);
                    optionsmenu?.FindItem(Resource.Id.menu_events_all_clear)?.SetEnabled(!expandableListAdapterMethods?.IsSelectedGroupEmpty ?? false);
                    // Resets the methods icon from the green new-message variant.
                    navigation.Menu.FindItem(Resource.Id.navigation_methods).SetIcon(Resource.Drawable.male_selected2); //Command
                    return true;
                // Events view. It is read-only, so the send button is hidden, and the master
                // flipper shows the event page (child 1) bound to subscribers.Messages.
                case Resource.Id.navigation_events:
                    optionsmenu?.SetGroupVisible(Resource.Id.navigation_events_options, true);
                    fab.Visibility = ViewStates.Invisible;
                    // Main activity all sublayouts which includes expandableList adapter
                    FindViewById<ExpandableListView>(Resource.Id.listView).Visibility = ViewStates.Visible;
                    FindViewById<RelativeLayout>(Resource.Id.content_main).Visibility = ViewStates.Visible; //<include content_main
                    FindViewById<ViewFlipper>(Resource.Id.flipMaster).DisplayedChild = 1;   //E1..4 show event number one
                    expandableList.SetAdapter(new ExpandableListAdapter(this, subscribers.Messages, expandableList));
                    var expandableListAdapterMessages = (ExpandableListAdapter)expandableList.ExpandableListAdapter;
                    expandableListAdapterMessages.ExpandAllOnLast();
                    if (expandableListAdapterMessages.IsNoSelect)
                        FindViewById<EditText>(Resource.Id.etEditLog).Text = string.Empty;
                    // Same enable rules as the methods view, applied to the events menu items.
                    optionsmenu?.FindItem(Resource.Id.menu_commands_removeselected)?.SetEnabled(expandableListAdapterMessages?.IsSelectedChild ?? false);
                    optionsmenu?.FindItem(Resource.Id.menu_all_clear)?.SetEnabled(!expandableListAdapterMessages?.IsSelectedGroupEmpty ?? false);
                    navigation.Menu.FindItem(Resource.Id.navigation_events).SetIcon(Resource.Drawable.message_selected2); //Message
                    return true;
                default:
                    return false;
            }
        }
        #endregion

        #region Toolbar
        /// <summary>
        /// Each item's ActionView was set in OnCreateContextMenu to the EditText the menu was
        /// opened on, so each handler acts on that field. Every case then falls through to the base
        /// implementation.
        /// </summary>
        public override bool OnContextItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                //@layout/content_main
                case Resource.Id.telemetryD2CEdit:
                    // Flips edit mode. Checked makes the field editable as ClassText; unchecked
                    // returns it to InputTypes.Null. The state is kept in Tag so the next menu
                    // shows the right check mark.
                    item.SetChecked(!item.IsChecked);
                    var editText = item.ActionView as EditText;
                    editText?.SetRawInputType(item.IsChecked ? InputTypes.ClassText : InputTypes.Null);
                    editText.Tag = item.IsChecked;
                    ShowKeyboard(editText);
                    break;
                //@layout/content_pubsub
                case Resource.Id.commandFixValues:
                    // Fix values of json properties when sending data which will correct wrong runtime values if possible
                    var etJSON = item.ActionView as EditText;
                    // Replaces placeholder values through PnP.UpdateValues. OnCreateContextMenu
                    // enables this item only when IsJson accepts the text, which is what
                    // JToken.Parse receives here.
                    if (etJSON != null)
                        etJSON.Text = PnP.UpdateValues(JToken.Parse(etJSON.Text), null).ToString(Formatting.Indented);
                    break;
                // Accepts a method request without finishing it. It answers status 202 with an
                // Inprocess body, then turns the editor into a reported-property patch for the
                // same component so the result can be sent next.
                case Resource.Id.commandSuccess:
                    var expandableListAdapterRequest = (ExpandableListAdapter)expandableList.ExpandableListAdapter;
                    var etTopicRequest = FindViewById<TextView>(Resource.Id.etTopic);
                    var etJSONRequest = item.ActionView as EditText;
                    // A publisher topic is present only for an item that can still be answered;
                    // without one nothing happens.
                    if (etJSONRequest != null && !string.IsNullOrEmpty(expandableListAdapterRequest?.SelectedChild?.Publisher?.Topic))
                    {
                        var component = expandableListAdapterRequest.GroupOfSelectedItem?.Name;
                        etJSONRequest.Text = etJSONRequest.Text.RespondMethodToProperty(component);
                        // The 202 topic has to be derived before the next line overwrites the
                        // topic field. For example, "$iothub/methods/res/200/?$rid=7" becomes
                        // "$iothub/methods/res/202/?$rid=7".
                        string commandSuccessTopic = etTopicRequest.Text.Replace("$iothub/methods/res/200/", "$iothub/methods/res/202/");
                        // The twin patch topic carries the current subscribers.RequestId.
                        etTopicRequest.Text = $"$iothub/twin/PATCH/properties/reported/?$rid=" + subscribers.RequestId.ToString();
                        // The selected child's publisher now points at the patch topic, so
                        // reselecting the item shows it.
                        expandableListAdapterRequest.SelectedChild.Publisher.Topic = etTopicRequest.Text;
                        var isSuccess2 = "{\"status\":\"Inprocess\"}";
                        // Status Inprocess keeps the button visible in SendMethodData, so the
                        // property patch can be sent afterwards.
                        SendMethodData(commandSuccessTopic, isSuccess2, MsgStatus.Inprocess);
                        log.Text = $"[{DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss.fff")}] {component}, Accepted:\n{isSuccess2}\n\n" + log.Text;
                    }
                    break;
                // Rejects a method request. The 200 topic becomes 400 and the editor shows a Bad
                // Request body. Status Aborted makes SendMethodData hide the send button after
                // publishing.
                case Resource.Id.commandFailure:
                    var expandableListAdapterRespond = (ExpandableListAdapter)expandableList.ExpandableListAdapter;
                    var etTopicRespond = FindViewById<TextView>(Resource.Id.etTopic);
                    var etEditModelRespond = item.ActionView as EditText;
                    if (etEditModelRespond != null && !string.IsNullOrEmpty(expandableListAdapterRespond?.SelectedChild?.Publisher?.Topic))
                    {
                        var isFailure = "{\"status\":\"Bad Request\"}";
                        var component = expandableListAdapterRespond.GroupOfSelectedItem?.Name;
                        etEditModelRespond.Text = isFailure.JsonFormatting(Newtonsoft.Json.Formatting.Indented);
                        var commandFailureTopic = etTopicRespond.Text.Replace("$iothub/methods/res/200/", "$iothub/methods/res/400/");
                        etTopicRespond.Text = commandFailureTopic;
                        expandableListAdapterRespond.SelectedChild.Publisher.Topic = etTopicRespond.Text;

                        SendMethodData(commandFailureTopic, isFailure, MsgStatus.Aborted);
                        log.Text = $"[{DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss.fff")}] {component}, Aborted:\n{isFailure}\n\n" + log.Text;
                    }
                    break;
                case Resource.Id.menu_iot_connect:
                    // Opens a plain connection from the stored connection string; the attempt is
                    // not awaited.
                    if (!string.IsNullOrEmpty(DeviceInfo.ConnectionString))
                    {
                        var (hostname, deviceId, username, sasToken) = (SharedAccessSignatureBuilder.GetMqttInfoFromConnectionString(DeviceInfo?.ConnectionString));
                        mqttConnection?.CreateMqttConnection(hostname, deviceId, username, sasToken).GetAwaiter();
                    }
                    break;
                // Same as connect, but appends "&model-id=" and the assigned model id to the MQTT
                // user name when one exists.
                case Resource.Id.menu_iot_connect_modelid:
                    if (!string.IsNullOrEmpty(DeviceInfo.ConnectionString))
                    {
                        var (hostname, deviceId, username, sasToken) = (SharedAccessSignatureBuilder.GetMqttInfoFromConnectionString(DeviceInfo?.ConnectionString));
                        string usernameModelId = string.IsNullOrEmpty(DeviceInfo?.ModelInfo?.ModelId) ? username : $"{username}&model-id={DeviceInfo.ModelInfo.ModelId}";
                        mqttConnection?.CreateMqttConnection(hostname, deviceId, usernameModelId, sasToken).GetAwaiter();
                    }
                    break;
                // Runs only with a stored connection string; the publish is not awaited.
                case Resource.Id.menu_iot_disconnect:
                    if (!string.IsNullOrEmpty(DeviceInfo.ConnectionString))
                        MqttConnection.SendMessageToTopic("xxx", "User disconnected").GetAwaiter();
                    break;
            }
            return base.OnContextItemSelected(item);
        }
        /// <summary>
        /// Builds two kinds of menu. On the toolbar it offers connect and disconnect entries that
        /// depend on IsConnected, or shows a toast when no connection string exists. On an EditText
        /// it offers the edit, reply and fix entries, but only while the send button is visible.
        /// </summary>
        public override void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo)
        {
            if (v.Id == Resource.Id.toolbar)
            {
                if (string.IsNullOrEmpty(DeviceInfo.ConnectionString))
                    Toast.MakeText(this, "Missing a device connectionString.", ToastLength.Short).Show();
                else
                {
                    this.MenuInflater.Inflate(Resource.Menu.toolbar_subscription, menu);
                    menu?.FindItem(Resource.Id.menu_iot_disconnect)?.SetVisible(MqttConnection.IsConnected);
                    menu?.FindItem(Resource.Id.menu_iot_connect)?.SetVisible(!MqttConnection.IsConnected);
                    // Connecting with the model id is offered only when disconnected and a model
                    // id is assigned.
                    menu?.FindItem(Resource.Id.menu_iot_connect_modelid)?.SetVisible(!MqttConnection.IsConnected && !string.IsNullOrEmpty(DeviceInfo?.ModelInfo?.ModelId));
                }
            }
            else if (fab.Visibility == ViewStates.Visible)
            {
                // Only etJSON and the telemetry payload editor are registered, so v is one of
                // those two.
                if (v is EditText) //one of boths etJSON and telemetryD2C fields
                {
                    EditText editText = v as EditText;
                    // show context menu for etJSON field and only if clickable
                    this.MenuInflater.Inflate(Resource.Menu.context_menu_only, menu);   //e.g. etJSON
                    var telemetryD2CEdit = menu?.FindItem(Resource.Id.telemetryD2CEdit);
                    // The field is attached as ActionView, so OnContextItemSelected can read it
                    // back from the item.
                    telemetryD2CEdit.SetActionView(v);
                    // The cast requires the field's Tag to hold a bool set by the edit toggle.
                    telemetryD2CEdit.SetChecked((bool)v.Tag);

                    var topic = FindViewById<TextView>(Resource.Id.etTopic);
                    var commandSuccess = menu?.FindItem(Resource.Id.commandSuccess);
                    // Success and failure are offered only while the topic is a 200
                    // method-response topic, that is, a request not yet answered through these
                    // items.
                    commandSuccess.SetVisible(topic?.Text?.StartsWith("$iothub/methods/res/200/") ?? false);
                    commandSuccess.SetActionView(v);
                    var commandFailure = menu?.FindItem(Resource.Id.commandFailure);
                    commandFailure.SetVisible(topic?.Text?.StartsWith("$iothub/methods/res/200/") ?? false);
                    commandFailure.SetActionView(v);
                    var commandFix = menu?.FindItem(Resource.Id.commandFixValues);
                    commandFix.SetVisible(true);
                    commandFix.SetActionView(v);
                    // Fix values needs JSON containing a "$ sequence after the first character;
                    // for example, {"a":"$double"} has it at index 5.
                    commandFix.SetEnabled(editText.Text != null && editText.Text.IsJson() && editText.Text.IndexOf("\"$") > 0);
                }
            }
            base.OnCreateContextMenu(menu, v, menuInfo);
        }
        /// <summary>
        /// Keeps the menu for later visibility changes, shows only the log options, and selects the
        /// log/model item by calling OnNavigationItemSelected directly. This builds the initial
        /// view once the menu exists.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            //Context Menu - MasterView  
            this.MenuInflater.Inflate(Resource.Menu.navigation, menu);
            // Stored so that OnNavigationItemSelected can toggle option groups later.
            optionsmenu = menu;

            //Hide all which are not default
            optionsmenu?.SetGroupVisible(Resource.Id.navigation_twin_options, false);
            optionsmenu?.SetGroupVisible(Resource.Id.navigation_methods_options, false);
            optionsmenu?.SetGroupVisible(Resource.Id.navigation_events_options, false);
            optionsmenu?.SetGroupVisible(Resource.Id.navigation_ioth2c_options, false);

            optionsmenu?.FindItem(Resource.Id.menu_log_model)?.SetTitle((DeviceInfo.ModelInfo == null) ? "Log" : "Model");
            optionsmenu?.SetGroupVisible(Resource.Id.navigation_log_options, true);
            //Make log as defaul fragment 
            var NavigationItem = navigation.Menu.FindItem(Resource.Id.navigation_log_model).SetTitle((DeviceInfo.ModelInfo == null) ? "Log" : "Model").SetChecked(true);
            // The icon and the title both follow whether a model is assigned.
            NavigationItem.SetIcon((DeviceInfo.ModelInfo == null) ? Resource.Drawable.log_selected2 : Resource.Drawable.model_selected2);
            OnNavigationItemSelected(NavigationItem);

            return true;
        }
        /// <summary>
        /// Handles the toolbar options. The component label falls back to "(Default Component)" in
        /// log text. Cases that return true skip the base call; the rest fall through to it.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            var expandableListAdapter = (ExpandableListAdapter)expandableList.ExpandableListAdapter;
            // The adapter may belong to any of the list views; the list cases below act on
            // whichever adapter is currently bound.
            string component = string.IsNullOrEmpty(DeviceInfo.ModelInfo?.SelectedComponent.Name) ? "(Default Component)" : DeviceInfo.ModelInfo?.SelectedComponent.Name;
            switch (item.ItemId)
            {
                case Resource.Id.menu_settings:
                    return true;
                case Resource.Id.menu_about:
                    AboutDialog();
                    break;

                // On the telemetry view this clears the D2C log; elsewhere it clears the main log.
                case Resource.Id.menu_log_clear:
                    // Master fragment
                    if (navigation.Menu.FindItem(Resource.Id.navigation_iot_telemetry).IsChecked)
                        telemetryD2C.Text = string.Empty;
                    else
                        log.Text = string.Empty;
                    break;

                case Resource.Id.menu_model_default:
                    // Looks up the device's template in IoT Central, scanning an ApiToken first
                    // when none is stored.
                    QueryDeviceTemplate(); // query for a current model
                    break;

                case Resource.Id.menu_log_info:
                    // Log entries are prepended, so the newest is on top. This entry dumps the
                    // connection string, ApiToken, model summary and connection state.
                    log.Text = $"[{DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss.fff")}] ConnectionString:\n" + DeviceInfo.ConnectionString +
                               "\n\nApiToken:\n" + DeviceInfo.ApiToken +
                               "\n\nModel:\n" + DeviceInfo.ModelInfo?.Show +
                               $"\n\nStatus [{DeviceInfo.Id} {(MqttConnection.IsConnected ? "Connected" : "Disconnected")}]\n\n\n" + log.Text;
                    break;
                case Resource.Id.menu_model_telemetry:
                    log.Text = $"[{DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss.fff")}] {component}, TelemetryData:\n" + DeviceInfo.ModelInfo?.SelectedComponent.Telemetry + "\n\n" + log.Text;
                    break;
                case Resource.Id.menu_model_commands:
                    log.Text = $"[{DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss.fff")}] {component}\n\n" + log.Text;
                    return true;
                case Resource.Id.menu_model_properties:
                    var device = DeviceInfo.ModelInfo?.SelectedComponent;
                    log.Text = $"[{DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss.fff")}] {component}:\nReadOnlyProperties:\n" +
                        ((string.IsNullOrEmpty(device?.ReadOnlyProperties)) ? "(none)" : device?.ReadOnlyProperties) + "\n\nWriteableProperties:\n" +
                        ((string.IsNullOrEmpty(device?.WriteableProperties)) ? "(none)" : device?.WriteableProperties) + "\n\n" + log.Text;
                    return true;
                case Resource.Id.menu_log_save:
                    {
                        // Builds the upload path as the display name (or "(none)"), then the
                        // component name through IfNullOrEmptyThenDefault with "(default)", then
                        // log.json.
                        var data = $"{DeviceInfo.ModelInfo?.DisplayName ?? "(none)"}/{DeviceInfo.ModelInfo?.SelectedComponent?.Name.IfNullOrEmptyThenDefault("(default)")}/log.json";
                        // Uploads the current log text through the device connection string on a
                        // worker.
                        UploadOrDownloadData(DeviceInfo.ConnectionString, data, log.Text, true);
                    }
                    break;

                case Resource.Id.menu_ioth2c_connect:
                    // Reuses the last scanned connection text; GetIoTConnection scans a QR code
                    // when it is empty.
                    GetIoTConnection(DeviceInfo.ConnectionScan);
                    return true;

                case Resource.Id.menu_model_adddevicetemplate:
                    SelectDeviceTemplateDialog(DeviceInfo.ModelInfo?.ModelId, ListOfModels, (object s, DialogClickEventArgs a) =>
                    {
                        // The index from the dialog maps into ListOfModels, the list the dialog
                        // items were built from.
                        var model = ListOfModels[a.Which];
                        if (model == "none")
                        {
                            // "none" unplugs the model: UpdateState(None) drops ModelInfo, the
                            // subscribers are cleared and the twin groups are recreated. Any other
                            // entry is loaded by GetDeviceTemplate.
                            log.Text = $"[{DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss.fff")}] Device template unplugged:\n{DeviceInfo.ModelInfo?.ModelId}\n\n" + log.Text;
                            UpdateState(ModelState.None);//remove whole model --> all references are set to null                        
                            subscribers.Clear();
                            subscribers.InitTwin();
                        }
                        else
                        {
                            GetDeviceTemplate(model);
                        }
                    });
                    return true;
                case Resource.Id.menu_model_all:
                    // Reloading a model that has components reopens the component choice in
                    // GetDeviceTemplate.
                    if (!string.IsNullOrEmpty(DeviceInfo.ModelInfo?.ModelId))
                    {
                        if (!string.IsNullOrEmpty(DeviceInfo.ModelInfo?.AllComponents))
                            GetDeviceTemplate(DeviceInfo.ModelInfo?.ModelId);
                    }
                    break;
                case Resource.Id.menu_ioth2c_clear:
                    telemetryD2C.Text = string.Empty;
                    // Restores the minimum width computed in OnCreate, so the emptied log keeps
                    // its width.
                    telemetryD2C.SetMinWidth((int)(Resources.DisplayMetrics.WidthPixels / Resources.DisplayMetrics.Density));
                    telemetryD2C.RequestLayout();
                    break;
                case Resource.Id.menu_ioth2c_default:
                    QueryTelemetryData();
                    break;
                // Sidebar twin commands                    
                case Resource.Id.menu_twin_reported_clear:
                    // Empties each twin list but keeps the headers.
                    foreach (var item2 in subscribers.Twin.Values)
                        item2.Clear();
                    expandableListAdapter.ExpandAllOnLast();
                    // Resets the twin icon from the green new-message variant.
                    navigation.Menu.FindItem(Resource.Id.navigation_twin).SetIcon(Resource.Drawable.twins_selected2);
                    break;
                case Resource.Id.menu_twin_reported_removeselected:
                    expandableListAdapter.RemoveSelectedChild();
                    expandableListAdapter.NotifyDataSetChanged();
                    break;
                case Resource.Id.menu_twin_reported_clearall:
                    expandableListAdapter.ClearGroup();
                    expandableListAdapter.NotifyDataSetChanged();
                    break;
                case Resource.Id.menu_twin_reported_request:
                    // Prepares a reported patch on the selected child from the model's read-only
                    // properties, with request id 5. With no selected child, only the list refresh
                    // runs.
                    var itemRequest = expandableListAdapter.SelectedChild;
                    if (itemRequest != null)
                    {
                        itemRequest.Publisher = new Msg()
                        {
                            Body = DeviceInfo.ModelInfo?.SelectedComponent.ReadOnlyProperties ?? "{}",
                            Topic = "$iothub/twin/PATCH/properties/reported/?$rid=5"
                        };
                    }
                    expandableListAdapter.ExpandAllOnLast();
                    break;
                case Resource.Id.menu_twin_reported_send: //twins responce
                    // Same as the request item, but the payload comes from the writeable
                    // properties.
                    var itemSend = expandableListAdapter.SelectedChild;
                    if (itemSend != null)
                    {
                        itemSend.Publisher = new Msg()
                        {
                            Body = DeviceInfo.ModelInfo?.SelectedComponent.WriteableProperties ?? "{}",
                            Topic = $"$iothub/twin/PATCH/properties/reported/?$rid=5"
                        };
                    }
                    expandableListAdapter.ExpandAllOnLast();
                    break;

                //Sidebar Command commnands
                case Resource.Id.menu_events_commands_clear:
                    // Empties the method lists held in subscribers; the headers come from the
                    // model and are handled by subscribers.Clear.
                    subscribers.Clear(subscribers.Methods);
                    expandableListAdapter.ExpandAllOnLast();
                    break;
                case Resource.Id.menu_events_commands_removeselected:
                    expandableListAdapter.RemoveSelectedChild();
                    expandableListAdapter.NotifyDataSetChanged();
                    break;
                case Resource.Id.menu_events_all_clear:
                    expandableListAdapter.ClearGroup();
                    expandableListAdapter.NotifyDataSetChanged();
                    break;

                //Sidebar event commands - events
                case Resource.Id.menu_commands_clear:
                    // Also clears the event header and body editors, which would otherwise keep
                    // showing the removed item.
                    subscribers.Clear(subscribers.Messages);
                    FindViewById<TextView>(Resource.Id.etHeadLog).Text = string.Empty;
                    FindViewById<EditText>(Resource.Id.etEditLog).Text = string.Empty;
                    expandableListAdapter.ExpandAllOnLast();
                    break;
                case Resource.Id.menu_commands_removeselected:
                    expandableListAdapter.RemoveSelectedChild();
                    expandableListAdapter.NotifyDataSetChanged();
                    break;
                case Resource.Id.menu_all_clear:
                    expandableListAdapter.ClearGroup();
                    expandableListAdapter.NotifyDataSetChanged();
                    break;
            }
            return base.OnOptionsItemSelected(item);
        }
        /// <summary>
        /// The subtitle reads "No Model assigned" without a model, otherwise "Model: &lt;display
        /// name&gt;, Component: &lt;name&gt;", where an empty name shows "(Default)".
        /// </summary>
        private void UpdateToolbarStatus()
        {
            string selectedModelname = string.IsNullOrEmpty(DeviceInfo?.ModelInfo?.SelectedComponent.Name) ? "(Default)" : DeviceInfo.ModelInfo.SelectedComponent.Name;
            FindViewById<TextView>(Resource.Id.toolbarSubtitle).Text = (DeviceInfo.ModelInfo == null) ? "No Model assigned" : $"Model: {DeviceInfo.ModelInfo.DisplayName}, Component: {selectedModelname}";
        }
        /// <summary>
        /// None removes the model and restores the sample telemetry and default topic. Assigned
        /// refreshes the log/model title and icon. Both end by rebuilding the current view and
        /// subtitle, so callers only change DeviceInfo.ModelInfo and call this.
        /// </summary>
        private void UpdateState(ModelState state)
        {
            switch (state)
            {
                case ModelState.None:
                    DeviceInfo.ModelInfo = null;
                    // Without a model, the button follows the connection state alone.
                    FindViewById<Google.Android.Material.FloatingActionButton.FloatingActionButton>(Resource.Id.fab).Visibility = MqttConnection.IsConnected ? ViewStates.Visible : ViewStates.Invisible;
                    navigation.Menu.FindItem(Resource.Id.navigation_log_model).SetTitle("Log");
                    navigation.Menu.FindItem(Resource.Id.navigation_log_model).SetIcon(Resource.Drawable.log_selected2);
                    telemetryD2C.Text = string.Empty;
                    telemetryPub.Text = sampleTelemetryData;
                    // Same topic as formatTelemetryTopic, with "???" for a missing id.
                    telemetryPubTopic.Text = "devices/" +
                        (DeviceInfo.Id ?? "???") + "/messages/events/$.ct=application%2Fjson&$.ce=utf-8&$.sub=";
                    subscribers.Device = DeviceInfo;
                    break;
                case ModelState.Assigned:
                    telemetryD2C.Text = string.Empty;
                    navigation.Menu.FindItem(Resource.Id.navigation_log_model).SetTitle((DeviceInfo.ModelInfo == null) ? "Log" : "Model");
                    navigation.Menu.FindItem(Resource.Id.navigation_log_model).SetIcon((DeviceInfo.ModelInfo == null) ? Resource.Drawable.log_selected2 : Resource.Drawable.model_selected2);
                    subscribers.Device = DeviceInfo;
                    break;
            }
            RefreshNavigationItemSelected();
            UpdateToolbarStatus();
        }
        #endregion

        #region SubscriberDialogs
        /// <summary>
        /// Send events to the Azure IoT Hub service.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        private void FabOnClick(object sender, EventArgs eventArgs)
        {
            // Sends the editor content of the current view: telemetry, a twin patch or a method
            // reply. Invalid input throws inside the try and is shown as a Snackbar; the log/model
            // and events views send nothing.
            View view = (View)sender;

            if (string.IsNullOrEmpty(DeviceInfo.ConnectionString))
            {
                RunOnUiThread(() => Snackbar.Make(view, "Device is not connected.", Snackbar.LengthShort).SetAction("Action", (View.IOnClickListener)null).Show());
            }
            else
                try
                {
                    if (navigation.SelectedItemId == Resource.Id.navigation_iot_telemetry)
                    {
                        string telemetryDataStr = FindViewById<TextView>(Resource.Id.log2).Text;
                        string telemetryTopicStr = FindViewById<TextView>(Resource.Id.pubTopic).Text;
                        // Checks run in order: the topic must be non-empty, then the data must be
                        // a JSON object or array.
                        if (string.IsNullOrEmpty(telemetryTopicStr))
                            throw new Exception("Topic is empty.");
                        else if (!(telemetryDataStr.IsJsonValid() || telemetryDataStr.IsJArrayValid()))
                            throw new Exception("Not valid json data.");
                        else
                        {
                            // PnP.UpdateValues runs on the parsed payload before sending; an
                            // object goes out as one message.
                            JToken jsonDataResult = PnP.UpdateValues(JToken.Parse(telemetryDataStr), null);
                            if (jsonDataResult.Type == JTokenType.Object)
                                SendTelemetryData(telemetryTopicStr, jsonDataResult.ToString());
                            else if (jsonDataResult.Type == JTokenType.Array) // simple batching 
                            {
                                // An array with at least one object carrying _eventcreationtime is
                                // replayed event by event after confirmation; otherwise the whole
                                // array is sent as one message. For example, three objects, one
                                // with the field, ask to batch 3 events. A non-object element
                                // makes the lazy Cast throw during Count(), and the catch reports
                                // it.
                                var jarray = jsonDataResult as JArray;
                                var collectionEventTime = jarray.Cast<JObject>().Where(jo => jo.ContainsKey("_eventcreationtime"));
                                if (collectionEventTime == null || collectionEventTime.Count() == 0)
                                    SendTelemetryData(telemetryTopicStr, jarray.ToString());
                                else
                                    AlertDialogACK("Batching process", $"Are you sure to begin a batching of {jarray.Count} events?", (s, a) => { SendTelemetryDataBatches(jarray); }, "YES", null, "NO");
                            }
                            else
                                throw new Exception($"Json {jsonDataResult.Type} is not supported.");
                        }
                    }
                    else if (navigation.SelectedItemId == Resource.Id.navigation_twin)
                    {
                        // Twin patches go out through SendData, which does not touch the list
                        // item's status.
                        string twinDataStr = FindViewById<TextView>(Resource.Id.etJSON).Text;
                        string twinTopicStr = FindViewById<TextView>(Resource.Id.etTopic).Text;
                        if (string.IsNullOrEmpty(twinTopicStr))
                            throw new Exception("Topic is empty.");
                        else if (!twinDataStr.IsJsonValid())
                            throw new Exception("Not valid json data.");
                        else
                        {
                            twinDataStr = PnP.UpdateValues(JToken.Parse(twinDataStr), null).ToString();
                            SendData(twinTopicStr, twinDataStr);
                        }
                    }
                    else if (navigation.SelectedItemId == Resource.Id.navigation_methods)
                    {
                        // Method replies are sent with status Replied. SendMethodData stores this
                        // on the selected child and hides the button.
                        var methodDataStr = FindViewById<TextView>(Resource.Id.etJSON).Text;
                        string methodTopicStr = FindViewById<TextView>(Resource.Id.etTopic).Text;
                        if (string.IsNullOrEmpty(methodTopicStr))
                            throw new Exception("Topic is empty.");
                        else if (!methodDataStr.IsJsonValid())
                            throw new Exception("Not valid json data.");
                        methodDataStr = PnP.UpdateValues(JToken.Parse(methodDataStr), null).ToString();
                        SendMethodData(methodTopicStr, methodDataStr, MsgStatus.Replied);
                    }
                }
                catch (Exception ex)
                {
                    // Validation failures and parse errors end here as a short Snackbar carrying
                    // the exception message.
                    RunOnUiThread(() => Snackbar.Make(view, ex.Message ?? "", Snackbar.LengthShort).SetAction("Action", (View.IOnClickListener)null).Show());
                }
        }
        /// <summary>
        /// About Dialog.
        /// </summary>
        private void AboutDialog()
        {
            // Builds an HTML message from the two link resources. HtmlCompat parses it, and
            // LinkMovementMethod makes the links tappable.
            var ver = "1.0";
            var urlRepo = GetString(Resource.String.SwiftMap_Url);
            var urlIoTCentral = GetString(Resource.String.SwiftMap_IoTCentral_url);
            var msg = $"<p><b>IoTPnP</b> version {ver} is a simple mobile app/device using a <a href = \"{urlRepo}\">Plug and Play model</a> for testing an <i>Azure IoT Central App or Azure IoT Hub</i></p>" +
                $"<p>More details can be found:<a href = \"{urlIoTCentral}\"> Azure IoT Central Tester </a></p>" +
                $"<p>© 2022 by Alex Sample (<a href = \"mailto:alex.sample@mail.example\" > alex.sample@mail.example </a>)</p>";
            AlertDialog.Builder about = new AlertDialog.Builder(this);
            about.SetIcon(Resource.Mipmap.appiconmono);
            about.SetTitle("About");
            TextView msg2 = new TextView(this);
            msg2.SetText(HtmlCompat.FromHtml(msg, HtmlCompat.FromHtmlModeLegacy), TextView.BufferType.Normal);
            msg2.SetPadding(25, 25, 25, 25);
            msg2.SetLinkTextColor(Color.Blue);
            msg2.MovementMethod = LinkMovementMethod.Instance;
            about.SetView(msg2);
            about.Show();
        }
        /// <summary>
        /// Adds a positive button only when a handler is given, and a negative one only when a
        /// label is given; the default negative handler disposes the builder. Buttons exist only
        /// after Show, so colouring happens afterwards. The dialog is returned for callers that
        /// adjust it, such as Downcounter_Click.
        /// </summary>
        private AlertDialog AlertDialogACK(string title, string message, EventHandler<DialogClickEventArgs> handlerOK, string labelOK = "OK", EventHandler<DialogClickEventArgs> handlerCancel = null, string labelCancel = "Cancel")
        {

            AlertDialog.Builder alert = new AlertDialog.Builder(this);
            alert.SetTitle(title);
            alert.SetMessage(message);
            if (handlerOK != null)
                alert.SetPositiveButton(labelOK, handlerOK);
            if (!string.IsNullOrEmpty(labelCancel))
                alert.SetNegativeButton(labelCancel, (handlerCancel == null) ?
                    (senderAlert, args) => { alert.Dispose(); } : handlerCancel);
            var dialog = alert.Show();
            dialog.GetButton((int)DialogButtonType.Negative).SetTextColor(Color.Blue);
            dialog.GetButton((int)DialogButtonType.Positive).SetTextColor(Color.Blue);
            return dialog;
        }
        /// <summary>
        /// Model picker. Tapping an item runs handler; "Add" opens a Model ID input; a long press
        /// removes an item after confirmation. Entries are added to and removed from listOfItems
        /// itself, so passing ListOfModels makes the changes persist.
        /// </summary>
        private void SelectDeviceTemplateDialog(string item, List<string> listOfItems, EventHandler<DialogClickEventArgs> handler)
        {
            //Context Theme defininition is important
            ContextThemeWrapper contextThemeWrapper = new ContextThemeWrapper(this, Resource.Style.MyDialogStyle);
            // The themed context styles the dialog through MyDialogStyle.
            AlertDialog.Builder alert = new AlertDialog.Builder(contextThemeWrapper);
            TextView titleName = new TextView(this);
            titleName.SetSingleLine(true);
            titleName.SetHeight(80);
            titleName.Text = "Select device template";
            titleName.Gravity = GravityFlags.Center;
            titleName.SetTypeface(null, TypefaceStyle.Bold);
            titleName.SetTextColor(Color.Black);
            titleName.SetTextSize(Android.Util.ComplexUnitType.Dip, 18);
            alert.SetCustomTitle(titleName);
            // Items are taken from the list at this moment; later additions appear the next time
            // the dialog opens.
            alert.SetItems(listOfItems.ToArray(), handler);
            alert.SetNegativeButton("Cancel", (senderAlert, args) => { alert.Dispose(); });
            alert.SetNeutralButton("Add", (senderAlert, args) =>
            {
                Button okButton = null;
                var et = new EditText(this);
                AlertDialog.Builder builder = new AlertDialog.Builder(this);
                builder.SetTitle("Model ID");
                et.Text = "dtmi:";
                et.SetTextSize(Android.Util.ComplexUnitType.Dip, 14);
                et.InputType = InputTypes.ClassText;
                // Puts the cursor after the "dtmi:" prefix.
                et.SetSelection(et.Text.Length); //text to cursor
                builder.SetView(et);

                et.TextChanged += (sender, e) =>
                {
                    // okButton is null until the input dialog is shown, so early text changes are
                    // ignored.
                    if (okButton != null)
                        okButton.Enabled = PnP.IsValidModelId(et.Text);
                };

                builder.SetNegativeButton("Cancel", (senderCancel, argsCancel) => { alert.Dispose(); });
                builder.SetPositiveButton("OK", (senderOk, argsOk) =>
                {
                    // The OK handler rechecks the id, so OK on an invalid id does nothing.
                    if (PnP.IsValidModelId(et.Text))
                    {
                        // The new id is appended to the list and loaded immediately.
                        listOfItems.Add(et.Text);
                        GetDeviceTemplate(et.Text);
                    }
                });

                // Show the dialog
                AlertDialog alertDialog = builder.Show();
                // OK starts disabled and is re-enabled by the TextChanged handler above, which
                // sees okButton only after this assignment has run.
                okButton = alertDialog.GetButton((int)DialogButtonType.Positive);
                okButton.Enabled = false;
            });
            // Display the alert dialog on interface
            AlertDialog dialog = alert.Show();
            dialog.ListView.ItemLongClick += (sender, e) =>
            {
                // e.Position indexes listOfItems, which matches because the dialog items came from
                // the same list.
                var modelItem = listOfItems[e.Position];
                if (modelItem == "none")
                {
                    Toast.MakeText(this, $"This item is used for unplugging template.", ToastLength.Short).Show();
                }
                else
                    AlertDialogACK("Are you sure to remove it?", modelItem,
                     (senderAlert, args) => { listOfItems.Remove(modelItem); dialog.Dismiss(); }, "OK", null, "Cancel");
            };
            Button nbutton = dialog.GetButton((int)DialogButtonType.Negative);
            nbutton.SetTextColor(Color.Blue);
            Button nbutton2 = dialog.GetButton((int)DialogButtonType.Neutral);
            nbutton2.SetTextColor(Color.Blue);
        }
        /// <summary>
        /// List dialog. The negative button appears only when a label is given, and it disposes the
        /// builder unless another handler is provided.
        /// </summary>
        private AlertDialog SelectDialog(string title, string[] arrayOfText, EventHandler<DialogClickEventArgs> handler, EventHandler<DialogClickEventArgs> handlerNegative = null, string labelCancel = "Cancel")
        {
            AlertDialog.Builder alert = new AlertDialog.Builder(this);
            alert.SetTitle(title);
            alert.SetItems(arrayOfText, handler);
            if (!string.IsNullOrEmpty(labelCancel))
            {
                if (handlerNegative == null)
                    alert.SetNegativeButton(labelCancel, (senderAlert, args) => { alert.Dispose(); });
                else
                    alert.SetNegativeButton(labelCancel, handlerNegative);
            }
            var dialog = alert.Show();
            var nbutton = dialog.GetButton((int)DialogButtonType.Negative);
            nbutton.SetTextColor(Color.Blue);
            return dialog;
        }
        /// <summary>
        /// Shows the dialog and then opens the keyboard on userInput. Cancel hides the keyboard
        /// again; OK leaves keyboard handling to handlerOK.
        /// </summary>
        private AlertDialog InputDialog(string title, EditText userInput, EventHandler<DialogClickEventArgs> handlerOK)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(this);
            builder.SetTitle(title);
            builder.SetView(userInput);

            builder.SetPositiveButton("OK", handlerOK);
            builder.SetNegativeButton("Cancel", (senderAlert, args) => { HideKeyboard(userInput); });
            AlertDialog dialog = builder.Show();
            ShowKeyboard(userInput);
            return dialog;
        }
        #endregion

        #region SubscriberMethods
        /// <summary>
        /// dynamic lets any view with RequestFocus be passed. Focus is requested first so that the
        /// forced keyboard targets this field.
        /// </summary>
        private void ShowKeyboard(dynamic userInput)
        {
            if (userInput != null)
            {
                userInput.RequestFocus();
                InputMethodManager imm = (InputMethodManager)GetSystemService(Context.InputMethodService);
                imm.ToggleSoftInput(ShowFlags.Forced, HideSoftInputFlags.None);
            }
        }
        private void HideKeyboard(EditText userInput)
        {
            if (userInput != null)
            {
                InputMethodManager imm = (InputMethodManager)GetSystemService(Context.InputMethodService);
                // Hides the soft keyboard attached to the field's window; a null field is ignored.
                imm.HideSoftInputFromWindow(userInput.WindowToken, HideSoftInputFlags.None);
            }
        }
        /// <summary>
        /// Publishes on a worker thread. The payload is re-serialized without indentation, sent
        /// without waiting, and prepended to the D2C log with a timestamp and the component name.
        /// </summary>
        private void SendTelemetryData(string topic, string payload)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    if (string.IsNullOrEmpty(DeviceInfo.ConnectionString))
                        throw new Exception("Device is not connected");
                    payload = JToken.Parse(payload).ToString(Formatting.None);
                    MqttConnection.SendMessageToTopic(topic, payload).GetAwaiter();
                    RunOnUiThread(() =>
                    {
                        telemetryD2C.Text = $"[{DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss.fff")}] {DeviceInfo.ModelInfo?.SelectedComponent.Name}:\n{payload}\n\n" + telemetryD2C.Text; //at the beginnig is better than scrolling
                    });
                }
                catch (Exception ex)
                {
                    // Errors prefer the inner exception's message, the pattern used by every
                    // worker in this class.
                    RunOnUiThread(() => Toast.MakeText(this, ex.InnerException?.Message ?? ex.Message, ToastLength.Long).Show());
                }
            });
        }
        /// <summary>
        /// Publishes a method reply or status on a worker. Then, on the UI thread, it stores the
        /// status on the selected child and shows the button only for Inprocess: after a 202 accept
        /// the button stays visible, after Replied or Aborted it is hidden.
        /// </summary>
        private void SendMethodData(string topic, string payload, MsgStatus status = MsgStatus.Replied)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    if (string.IsNullOrEmpty(DeviceInfo.ConnectionString))
                        throw new Exception("Device is not connected");
                    MqttConnection.SendMessageToTopic(topic, payload).GetAwaiter();
                    RunOnUiThread(() =>
                    {
                        var expandableListAdapter = (ExpandableListAdapter)expandableList.ExpandableListAdapter;
                        expandableListAdapter.SelectedChild.Publisher.Status = status;
                        expandableListAdapter.NotifyDataSetChanged();
                        FindViewById<Google.Android.Material.FloatingActionButton.FloatingActionButton>(Resource.Id.fab).Visibility = (status == MsgStatus.Inprocess) ? ViewStates.Visible : ViewStates.Invisible;
                    });
                }
                catch (Exception ex)
                {
                    RunOnUiThread(() => Toast.MakeText(this, ex.InnerException?.Message ?? ex.Message, ToastLength.Long).Show());
                }
            });
        }
        /// <summary>
        /// Twin publish on a worker; only failures reach the UI, as a toast.
        /// </summary>
        private void SendData(string topic, string payload)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    if (string.IsNullOrEmpty(DeviceInfo.ConnectionString))
                        throw new Exception("Device is not connected");
                    MqttConnection.SendMessageToTopic(topic, payload).GetAwaiter();
                }
                catch (Exception ex)
                {
                    RunOnUiThread(() => Toast.MakeText(this, ex.InnerException?.Message ?? ex.Message, ToastLength.Long).Show());
                }
            });
        }
        /// <summary>
        /// Replays a JSON array event by event through ServiceHelper.SendTelemetryData instead of
        /// MQTT, using an address and SAS token derived from the connection string. Limits are
        /// checked before any UI change, so 1001 items fail at once. A countdown starts at the item
        /// count, and three items show 2, 1 and 0. After each send the abort event is polled; an
        /// abort or a non-JObject item ends in the catch, and finally restores the button, progress
        /// bar and counter.
        /// </summary>
        private void SendTelemetryDataBatches(JArray payload)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    if (string.IsNullOrEmpty(DeviceInfo.ConnectionString))
                        throw new Exception("Device is not connected");
                    if (payload == null)
                        throw new Exception($"The payload is null.");
                    if (batchingLimit < payload.Count) // simple batching 
                        throw new Exception($"The batch is to big for processing, items={payload.Count}");
                    RunOnUiThread(() =>
                    {
                        this.downcounter.Visibility = ViewStates.Visible;
                        fab.Visibility = ViewStates.Invisible;
                        progressBar.Visibility = ViewStates.Visible;
                    });
                    string scopeId = ServiceHelper.GetDeviceSendAddress(DeviceInfo.ConnectionString);
                    string sasToken = (SharedAccessSignatureBuilder.GetSASTokenFromConnectionString(DeviceInfo.ConnectionString));
                    // This local shadows the view field of the same name, which is why the view is
                    // reached through this.downcounter.
                    var downcounter = payload.Count();

                    // Clears any abort left from a previous batch before the loop starts polling.
                    downcounterEvent.Reset();
                    RunOnUiThread(() => log.Text = string.Format("[{0}] Batching begin:\ndowncounter = {1}\n\n{2}", DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss.fff"), downcounter, log.Text));
                    foreach (JObject item in payload)
                    {
                        ServiceHelper.SendTelemetryData(scopeId, sasToken, item, DeviceInfo?.ModelInfo?.SelectedComponent?.Name);
                        // The decrement happens inside the posted UI action, so the count the
                        // worker reads for the abort message can trail the displayed one until
                        // queued actions have run.
                        RunOnUiThread(() => this.downcounter.Text = string.Format("Downcounter = {0}", --downcounter));
                        if (downcounterEvent.WaitOne(0))
                            throw new Exception($"Batching process aborted by user at downcounter = {downcounter}.");
                    }
                    RunOnUiThread(() =>
                    {
                        // Queued UI actions run in order, so this log line sees the count after
                        // all the decrements above.
                        log.Text = string.Format("[{0}] Batching done:\ndowncounter = {1}\n\n{2}", DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss.fff"), downcounter, log.Text);
                        Toast.MakeText(this, $"Done, sent {payload.Count()} telemetry events.", ToastLength.Long).Show();
                    });
                }
                catch (Exception ex)
                {
                    string text = ex.InnerException?.Message ?? ex.Message;
                    RunOnUiThread(() => log.Text = $"[{DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss.fff")}] Batching error:\n{text}\n\n" + log.Text);
                    RunOnUiThread(() => Toast.MakeText(this, text, ToastLength.Long).Show());
                }
                finally
                {
                    RunOnUiThread(() =>
                    {
                        // The button is re-enabled only when a connection string still exists.
                        fab.Enabled = !string.IsNullOrEmpty(DeviceInfo.ConnectionString);
                        fab.Visibility = ViewStates.Visible;
                        progressBar.Visibility = ViewStates.Invisible;
                        this.downcounter.Visibility = ViewStates.Invisible;
                    });
                }
            });
        }
        private void Downcounter_Click(object sender, EventArgs e)
        {
            // Confirming sets downcounterEvent. The batch loop checks it only after the send in
            // progress, so one more event may go out.
            var alert = AlertDialogACK("Batching process", "Are you sure to abort it?", (senderAlert, args) => { downcounterEvent.Set(); }, "YES", null, "NO");
            // Moves the dialog to the bottom of the screen.
            alert.Window.SetGravity(GravityFlags.Bottom | GravityFlags.CenterHorizontal);
        }
        private void TelemetryTopic_Click(object sender, EventArgs e)
        {
            var textView = sender as TextView;
            var editView = new EditText(this);
            editView.SetSingleLine(true);
            // The trailing space added here is removed by Trim on OK, together with any other
            // surrounding whitespace.
            editView.Text = textView.Text + " ";
            InputDialog("Update Topic", editView, (senderAlert, args) =>
              {
                  textView.Text = editView.Text.Trim();
                  HideKeyboard(editView);
              });
        }
        /// <summary>
        /// Transfers data through ServiceHelper.UploadOrDownloadFile on a worker. A non-empty
        /// result is read as one JSON record per line; lines containing the will-message text or
        /// with a null "telemetry" are dropped. Each remaining telemetry object gets the record's
        /// enqueuedTime as _eventcreationtime, which makes the array eligible for batching in
        /// FabOnClick. Only a download writes the result into the telemetry editor.
        /// </summary>
        private void UploadOrDownloadData(string deviceConnectionString, string filename, string data, bool isUpload = true)
        {
            ThreadPool.QueueUserWorkItem((state) =>
            {
                try
                {
                    if (string.IsNullOrEmpty(deviceConnectionString))
                        throw new Exception("Device is not connected");
                    RunOnUiThread(() => progressBar.Visibility = ViewStates.Visible);
                    var retVal = ServiceHelper.UploadOrDownloadFile(deviceConnectionString, filename, data, isUpload);
                    if (!string.IsNullOrEmpty(retVal)) // pretty json
                    {
                        // Example: the line {"enqueuedTime":"...","telemetry":{"t":21}} yields the
                        // object {"t":21} with _eventcreationtime added from enqueuedTime.
                        var jArray = retVal.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Where(i => i.IndexOf("WillMessage from the IoT Hub tester") < 0 &&
                            !(JToken.Parse(i)["telemetry"]?.Type == JTokenType.Null)) //remove null telemetry
                        .Select(i => JToken.Parse(i)["telemetry"].Value<JObject>().AddProperty("_eventcreationtime", JToken.Parse(i)["enqueuedTime"].Value<DateTime>()));
                        // The selected objects are wrapped into one indented JSON array.
                        retVal = JToken.FromObject(jArray.ToArray()).ToString(Formatting.Indented);
                    }
                    RunOnUiThread(() =>
                    {
                        if (!isUpload && retVal != null)
                            telemetryPub.Text = retVal;
                        Toast.MakeText(this, (isUpload ? "Uploading" : "Downloading") + $" {filename} succeded.", ToastLength.Long).Show();
                    });
                }
                catch (Exception ex)
                {
                    RunOnUiThread(() => Toast.MakeText(this, ex.InnerException?.Message ?? ex.Message, ToastLength.Long).Show());
                }
                finally
                {
                    RunOnUiThread(() => progressBar.Visibility = ViewStates.Invisible);
                }
            });
        }
        /// <summary>
        /// Blocks on the scan task with .Result, so callers run it on thread-pool workers. An empty
        /// or non-QR result throws, and a successful scan vibrates before the text is returned
        /// through ConvertToString.
        /// </summary>
        private string QRScanner(string toptext = "QR Code Scan ")
        {
            // Native scanning with auto-rotation; the top and bottom texts are shown over the
            // camera view.
            var customScanningOptions = new MobileBarcodeScanningOptions { UseNativeScanning = true, AutoRotate = true };
            var scanner = new MobileBarcodeScanner()
            {
                TopText = toptext,
                BottomText = "Please Wait….."
            };

            var scanResult = scanner.Scan(customScanningOptions).Result;
            if (scanResult == null || string.IsNullOrEmpty(scanResult.Text) || scanResult.BarcodeFormat != ZXing.BarcodeFormat.QR_CODE)
                throw new Exception("QR code is not recognized");
            Xamarin.Essentials.Vibration.Vibrate();
            return scanResult.Text.ConvertToString();
        }
        /// <summary>
        /// Collects the telemetry field names of the selected component and obtains an ApiToken,
        /// then hands both to QueryTelemetryData2 after confirmation. Cancel clears the stored
        /// token.
        /// </summary>
        private void QueryTelemetryData()
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    // Names are prefixed when a component is selected; for example, {"temp":0} in
                    // component "th1" gives "th1.temp". A missing model makes the parse throw,
                    // which ends in a toast.
                    List<string> listOfTelemetryName = string.IsNullOrEmpty(DeviceInfo?.ModelInfo?.SelectedComponent?.Name) ?
                        JObject.Parse(DeviceInfo.ModelInfo.SelectedComponent.Telemetry).Properties().Select(p => p.Name).ToList() :
                        JObject.Parse(DeviceInfo.ModelInfo.SelectedComponent.Telemetry).Properties().Select(p => DeviceInfo.ModelInfo.SelectedComponent.Name + "." + p.Name).ToList();
                    if (listOfTelemetryName == null || listOfTelemetryName.Count == 0)
                        throw new Exception("There is nothing to simulate a telemetry data.");

                    var apitoken = DeviceInfo.ApiToken;
                    if (string.IsNullOrEmpty(apitoken))
                    {
                        // A missing token is scanned on this worker, which QRScanner requires.
                        apitoken = QRScanner("QR Code Scan\n(ApiToken)");
                    }
                    // IsSaSTokenValid also returns the host name used in the REST URLs.
                    var res = (apitoken.IsSaSTokenValid(out var hostname));
                    RunOnUiThread(() =>
                    {
                        if (res)
                            AlertDialogACK("ApiToken", apitoken, (senderAlert, args) =>
                            {
                                log.Text = $"[{DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss.fff")}] ApiToken scan:\n{apitoken}\n\n" + log.Text;
                                QueryTelemetryData2(hostname, apitoken, listOfTelemetryName);
                            }, "OK", (senderAlert, args) => { DeviceInfo.ApiToken = string.Empty; }, "Cancel");
                        else
                            AlertDialogACK("Not Valid ApiToken", apitoken, null, "OK", null, "Cancel");
                    });
                }
                catch (Exception ex)
                {
                    RunOnUiThread(() => Toast.MakeText(this, ex.InnerException?.Message ?? ex.Message, ToastLength.Long).Show());
                }
            });
        }
        /// <summary>
        /// Same token flow as QueryTelemetryData, except that OK stores the token before
        /// QueryDeviceTemplate2 looks up the device's template.
        /// </summary>
        private void QueryDeviceTemplate()
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    var apitoken = DeviceInfo.ApiToken;
                    if (string.IsNullOrEmpty(apitoken))
                    {
                        apitoken = QRScanner("QR Code Scan\n(ApiToken)");
                    }
                    var res = apitoken.IsSaSTokenValid(out _);
                    RunOnUiThread(() =>
                    {
                        if (res)
                            AlertDialogACK("ApiToken", apitoken, (senderAlert, args) =>
                            {
                                log.Text = $"[{DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss.fff")}] ApiToken scan:\n{apitoken}\n\n" + log.Text;
                                DeviceInfo.ApiToken = apitoken;
                                QueryDeviceTemplate2(apitoken);
                            }, "OK", (senderAlert, args) => { DeviceInfo.ApiToken = string.Empty; }, "Cancel");
                        else
                            AlertDialogACK("Not Valid ApiToken", apitoken, null, "OK", null, "Cancel");
                    });
                }
                catch (Exception ex)
                {
                    RunOnUiThread(() => Toast.MakeText(this, ex.InnerException?.Message ?? ex.Message, ToastLength.Long).Show());
                }
            });
        }
        /// <summary>
        /// Multi-step IoT Central lookup on a worker with an async lambda. It lists device
        /// templates, keeps those whose capability model id equals the assigned model id, and
        /// queries distinct device ids seen in the last 24 hours (PT24H). The user then picks a
        /// device and a time window before telemetry is queried. The pick dialogs do not block, so
        /// the outer finally runs as soon as the device list is shown.
        /// </summary>
        private void QueryTelemetryData2(string hostname, string apiToken, List<string> listOfTelemetryName)
        {
            ThreadPool.QueueUserWorkItem(async (state) =>
            {
                string retVal = string.Empty;
                // First request: the list of device templates, read from the "value" array.
                var requestUri = $"https://{hostname}.azureiotcentral.com/api/deviceTemplates/?api-version=1.1-preview";
                RunOnUiThread(() =>
                    {
                        fab.Visibility = ViewStates.Invisible;
                        progressBar.Visibility = ViewStates.Visible;
                    });
                try
                {
                    var listDT = JsonConvert.DeserializeAnonymousType(await ServiceHelper.Get(requestUri, apiToken), new { value = new JArray() })?.value;
                    if (listDT != null && listDT.Count > 0)
                    {
                        // The token is stored as soon as the API returns templates, even if later
                        // steps find nothing.
                        DeviceInfo.ApiToken = apiToken; // store apiToken
                        var listOfDeviceTemplates = listDT.Where(i => i["capabilityModel"]?["@id"]?.Value<string>() == DeviceInfo.ModelInfo.ModelId)
                                                       .Select(i => i["@id"]?.Value<string>()).ToList();
                        if (listOfDeviceTemplates != null && listOfDeviceTemplates.Count > 0)
                        {
                            requestUri = $"https://{hostname}.azureiotcentral.com/api/query/?api-version=1.1-preview";
                            // Only the first matching template is queried.
                            var querystring = $"{{\"query\":\"SELECT $id as deviceId FROM {listOfDeviceTemplates.FirstOrDefault()} WHERE WITHIN_WINDOW(PT24H)\"}}";
                            var listOfDevices = JsonConvert.DeserializeAnonymousType(await ServiceHelper.Query(requestUri, apiToken, querystring), new { results = new JArray() })?.results.Select(i => i["deviceId"]?.Value<string>()).Distinct().ToList();
                            if (listOfDevices != null && listOfDevices.Count > 0)
                            {
                                // At most 100 devices are offered. Take keeps the order, so
                                // a.Which still indexes listOfDevices.
                                RunOnUiThread(() => SelectDialog("Select device", listOfDevices.Take(100).ToArray(), (object s, DialogClickEventArgs a) =>
                                {
                                    // Resets the gate before the time-window query. The try and
                                    // the catch both set it, so the WaitOne in finally returns
                                    // without blocking.
                                    resetEvent.Reset();
                                    string selectedDevice = listOfDevices[a.Which];
                                    // ISO 8601 durations from 5 minutes to 24 hours, passed to
                                    // WITHIN_WINDOW.
                                    List<string> listOfTimeWindows = new List<string>() { "PT5M", "PT15M", "PT30M", "PT1H", "PT2H", "PT6H", "PT12H", "PT24H" };
                                    RunOnUiThread(() =>
                                    {
                                        // With no cancel label, this dialog has no negative
                                        // button; the user leaves it by picking a window or
                                        // dismissing it.
                                        SelectDialog("Select TimeWindow", listOfTimeWindows.ToArray(), (object sTime, DialogClickEventArgs aTime) =>
                                        {
                                            ThreadPool.QueueUserWorkItem(async (stateQuery) =>
                                            {
                                                string text = null;
                                                string telemetryData = string.Empty;
                                                try
                                                {
                                                    RunOnUiThread(() =>
                                                    {
                                                        fab.Visibility = ViewStates.Invisible;
                                                        progressBar.Visibility = ViewStates.Visible;
                                                    });
                                                    var selectedTimeWindows = listOfTimeWindows[aTime.Which];

                                                    // Selects up to batchingLimit rows holding the
                                                    // timestamp as _eventcreationtime plus each
                                                    // telemetry field, for the chosen device. Single
                                                    // quotes in the id are doubled so it stays one
                                                    // string literal; for example, a'b becomes 'a''b'.
                                                    querystring = $"{{\"query\":\"SELECT TOP {batchingLimit} $ts as _eventcreationtime,{string.Join(',', listOfTelemetryName)} FROM {listOfDeviceTemplates.FirstOrDefault()} WHERE $id='{selectedDevice?.Replace("'", "''")}' AND WITHIN_WINDOW({selectedTimeWindows})\"}}";
                                                    RunOnUiThread(() => log.Text = $"[{DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss.fff")}] QueryForTelemetryData[length={querystring.Length}]:\n{querystring}\n\n" + log.Text);

                                                    var retValQuery = await ServiceHelper.Query(requestUri, apiToken, querystring);
                                                    // Rows with only one property carry just a timestamp
                                                    // and are dropped.
                                                    var retValToken = JsonConvert.DeserializeAnonymousType(retValQuery, new { results = new JArray() })?.results.Where(i => i.Count() > 1);
                                                    JArray jsonArray = (retValToken != null) ? new JArray(retValToken) : null;
                                                    if (jsonArray != null && jsonArray.Count() > 0)
                                                    {
                                                        // With no component name, the prefix is only ".", so
                                                        // ordinary names are left unchanged.
                                                        string prefix = $"{DeviceInfo.ModelInfo?.SelectedComponent?.Name}.";
                                                        // Strips the component prefix so the names match the
                                                        // telemetry editor; "th1.temp" becomes "temp". Each
                                                        // iteration changes only its own object, and ToList
                                                        // copies the property list before Replace runs.
                                                        System.Threading.Tasks.Parallel.ForEach(jsonArray, jo =>
                                                        {
                                                            (jo as JObject).Properties().ToList().ForEach(jp =>
                                                            {
                                                                if (jp.Name.StartsWith(prefix))
                                                                    jp.Replace(new JProperty(jp.Name.Substring(prefix.Length), jp.Value));
                                                            });
                                                        });
                                                        telemetryData = jsonArray.ToString(Formatting.Indented);
                                                    }
                                                    resetEvent.Set();
                                                    // The summary reads "<count> events
                                                    // WITHIN_WINDOW(<window>)", or "No telemetry data."
                                                    // when nothing was kept.
                                                    text = (!string.IsNullOrEmpty(telemetryData)) ? $"{jsonArray?.Count()} events WITHIN_WINDOW({selectedTimeWindows})" : "No telemetry data.";
                                                }
                                                catch (Exception ex)
                                                {
                                                    string error = ex.InnerException?.Message ?? ex.Message ?? "";
                                                    text = $"{error}";
                                                    resetEvent.Set();
                                                }
                                                finally
                                                {
                                                    // Shows the result, switches to the publisher tab
                                                    // through TelemetryTabs_Click, and logs and toasts
                                                    // the summary.
                                                    resetEvent.WaitOne();
                                                    RunOnUiThread(() => telemetryPub.Text = telemetryData);
                                                    RunOnUiThread(() => TelemetryTabs_Click(FindViewById(Resource.Id.T3Telemetry), new EventArgs()));
                                                    RunOnUiThread(() =>
                                                    {
                                                        Toast.MakeText(this, text, ToastLength.Long).Show();
                                                        log.Text = $"[{DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss.fff")}] QueryResult:\n{text}\n\n" + log.Text;
                                                        fab.Visibility = ViewStates.Visible;
                                                        progressBar.Visibility = ViewStates.Invisible;
                                                    });
                                                }
                                            });
                                        }, null, null);
                                    });
                                }, null, "Cancel"));
                            }
                            else
                            {
                                // No device sent data within 24 hours; the confirmation logs the
                                // model id.
                                retVal = "";
                                RunOnUiThread(() => AlertDialogACK("Not found a device", $"modelId='{DeviceInfo.ModelInfo.ModelId}'", (senderAlert, args) =>
                                {
                                    log.Text = $"[{DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss.fff")}] Not found a device:\n{DeviceInfo.ModelInfo.ModelId}\n\n" + log.Text;
                                }, "OK", null, null));
                            }
                        }
                        else
                        {
                            // The assigned model id matches no template in the application.
                            retVal = "";
                            RunOnUiThread(() => AlertDialogACK("Not found", $"The modelId='{DeviceInfo.ModelInfo.ModelId}' is not used in the device templates.", (senderAlert, args) =>
                            {
                                log.Text = $"[{DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss.fff")}] Not found a device template:\n{DeviceInfo.ModelInfo.ModelId}\n\n" + log.Text;
                            }, "OK", null, null));
                        }
                    }
                    else
                    {
                        // An empty template list still stores the token, since the request itself
                        // succeeded.
                        retVal = "";
                        DeviceInfo.ApiToken = apiToken; // store apiToken
                        RunOnUiThread(() => Toast.MakeText(this, "No device connected or registered.", ToastLength.Long).Show());
                    }
                }
                catch (Exception ex)
                {
                    RunOnUiThread(() =>
                    {
                        retVal = string.Empty;
                        // The failing URL is appended to the error so the request can be
                        // identified.
                        string text = $"{ex.InnerException?.Message ?? ex.Message}\n\n{requestUri}";
                        AlertDialogACK("Error", text, (senderAlert, args) =>
                        {
                            log.Text = $"[{DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss.fff")}] DownloadSample1-Error:\n{text}\n\n" + log.Text;
                        }, "OK", null, null);
                    });
                }
                finally
                {
                    RunOnUiThread(() =>
                    {
                        // retVal is only ever empty in this method, so this clears the editor; the
                        // inner worker fills it later when a query completes.
                        telemetryPub.Text = retVal;
                        fab.Visibility = ViewStates.Visible;
                        progressBar.Visibility = ViewStates.Invisible;
                    });
                }
            });
        }
        /// <summary>
        /// Asks IoT Central for the device by DeviceInfo.Id. An assigned template leads to a second
        /// request for the template's capability model id, which is added to ListOfModels if absent
        /// and logged. The model itself is not assigned here.
        /// </summary>
        private void QueryDeviceTemplate2(string apiToken)
        {
            ThreadPool.QueueUserWorkItem(async (state) =>
            {
                var requestUri = string.Empty;
                try
                {
                    // The token is validated again here and supplies the host name.
                    if (apiToken.IsSaSTokenValid(out var hostname) == false)
                        throw new Exception("Not valid ApiToken");
                    RunOnUiThread(() => progressBar.Visibility = ViewStates.Visible);
                    requestUri = $"https://{hostname}.azureiotcentral.com/api/devices/{DeviceInfo.Id}?api-version=1.1-preview";
                    var retVal = await ServiceHelper.Get(requestUri, apiToken);
                    var deviceTemplate = JsonConvert.DeserializeAnonymousType(retVal, new { template = "", displayName = "" });
                    if (deviceTemplate != null)
                    {
                        // A device without a template only logs "(Unassigned)".
                        if (string.IsNullOrEmpty(deviceTemplate.template))
                            RunOnUiThread(() => log.Text = $"[{DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss.fff")}] Device '{DeviceInfo.Id}':\ntemplate=(Unassigned)\n\n" + log.Text);
                        else
                        {
                            requestUri = $"https://{hostname}.azureiotcentral.com/api/deviceTemplates/{deviceTemplate.template}/?api-version=1.1-preview";
                            retVal = await ServiceHelper.Get(requestUri, apiToken);
                            var capabilityModel = JsonConvert.DeserializeAnonymousType(retVal, new { capabilityModel = new JObject() });
                            var id = capabilityModel.capabilityModel["@id"].Value<string>();
                            // Adding the id only if absent keeps the picker free of duplicates.
                            if (!ListOfModels.Contains(id)) ListOfModels.Add(id);
                            RunOnUiThread(() => log.Text = $"[{DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss.fff")}] Device '{DeviceInfo.Id}':\ntemplate={deviceTemplate.template}" + $"\n@id={id}" + $"\nmodelId={DeviceInfo.ModelInfo?.ModelId}\n\n" + log.Text);
                        }
                    }
                    else
                    {
                        RunOnUiThread(() => Toast.MakeText(this, "No device connected or registered.", ToastLength.Long).Show());
                    }
                }
                catch (Exception ex)
                {
                    RunOnUiThread(() => Toast.MakeText(this, $"{ex.InnerException?.Message ?? ex.Message}\n\n{requestUri}", ToastLength.Long).Show());
                }
                finally
                {
                    RunOnUiThread(() => progressBar.Visibility = ViewStates.Invisible);
                }
            });
        }
        protected MqttConnection MqttConnectionSetup()
        {
            // Port 8883 is the standard port for MQTT over TLS. Each handler is stored in its
            // field and attached to the static event in one expression. Each handler posts its
            // work through RunOnUiThread, so views are touched on the UI thread whatever thread
            // raises the event.
            MqttConnection mqttConnection = new MqttConnection(8883);
            MqttConnection.OnConnected += onConnected = (sender, e) =>
            {
                RunOnUiThread(() =>
                {
                    SupportActionBar.SetIcon(Resource.Drawable.appiconmono_connected);
                    // The button is shown only if it was hidden; RefreshNavigationItemSelected
                    // then recomputes its state for the current view.
                    if (fab.Visibility == ViewStates.Invisible) // show fabs
                        fab.Visibility = ViewStates.Visible;
                    RefreshNavigationItemSelected();
                    Toast.MakeText(this, "Device is connected.", ToastLength.Short).Show();
                });
            };
            MqttConnection.OnDisconnected += onDisconnected = (sender, e) =>
            {
                RunOnUiThread(() =>
                {
                    SupportActionBar.SetIcon(Resource.Drawable.appiconmono);
                    if (fab.Visibility == ViewStates.Visible)  // hide fabs
                        fab.Visibility = ViewStates.Invisible;
                    RefreshNavigationItemSelected();
                    Toast.MakeText(this, "Device is disconnected.", ToastLength.Short).Show();
                });
            };
            MqttConnection.OnMessageReceived += onMessageReceived = (sender, e) =>
            {
                RunOnUiThread(() =>
                {
                    // ForwardMessage files the message with a timestamp and reports which group
                    // received it. That view's icon turns green until a later action sets the
                    // normal icon again, and the list is refreshed.
                    SubscriberType messageType = subscribers.ForwardMessage(DateTime.Now.ToString("dd-MM-yyyyTHH:mm:ss.fff") ?? "", e.Topic, e.Message, e.DupFlag, e.QosLevel, e.Retain);
                    switch (messageType)
                    {
                        case SubscriberType.Methods:
                            navigation.Menu.FindItem(Resource.Id.navigation_methods).SetIcon(Resource.Drawable.male_selected_green3);
                            break;
                        case SubscriberType.Twin:
                            navigation.Menu.FindItem(Resource.Id.navigation_twin).SetIcon(Resource.Drawable.twins_selected_green3);
                            break;
                        case SubscriberType.Messages:
                            navigation.Menu.FindItem(Resource.Id.navigation_events).SetIcon(Resource.Drawable.message_selected_green3);
                            break;
                    }
                    (expandableList.ExpandableListAdapter as ExpandableListAdapter)?.NotifyDataSetChanged();
                });
            };
            MqttConnection.OnPublishedReceived += onPublishedReceived = (sender, e) =>
            {
                RunOnUiThread(() =>
                {
                    // Reports delivery of each publish by its message id.
                    var res = (e.IsPublished) ? "published" : "failed";
                    Toast.MakeText(this, $"Message #{e.MessageId} {res}.", ToastLength.Short).Show();
                });
            };
            MqttConnection.OnSubscribedReceived += onSubscribedReceived = (sender, e) =>
            {
                RunOnUiThread(() => Toast.MakeText(this, $"Topics #{e.MessageId} subscribed.", ToastLength.Short).Show());
            };
            MqttConnection.OnUnsubscribedReceived += onUnsubscribedReceived = (sender, e) =>
            {
                RunOnUiThread(() => Toast.MakeText(this, $"Unsubscribed #{e.MessageId}", ToastLength.Short).Show());
            };
            MqttConnection.OnErrorAtSending += onErrorAtSending = (sender, e) =>
            {
                // Send and connect errors surface only as short toasts.
                RunOnUiThread(() => Toast.MakeText(this, e.InnerException?.Message ?? e.Message, ToastLength.Short).Show());
            };
            MqttConnection.OnErrorAtCreateConnection += onErrorAtCreateConnection = (sender, e) =>
            {
                RunOnUiThread(() => Toast.MakeText(this, e.InnerException?.Message ?? e.Message, ToastLength.Short).Show());
            };
            return mqttConnection;
        }
        /// <summary>
        /// Sets up the connection. A missing text is scanned as a QR code and shown for
        /// confirmation, and Cancel forgets the scan. On OK, the old connection string and id are
        /// cleared and a second worker resolves the text, either as JSON ConnectInfo for
        /// provisioning or as a connection string containing HostName and DeviceId. It then
        /// connects with the model id in the MQTT user name.
        /// </summary>
        private void GetIoTConnection(string text)
        {
            ThreadPool.QueueUserWorkItem((state) =>
            {
                try
                {
                    if (string.IsNullOrEmpty(text))
                    {
                        text = QRScanner("QR Code Scan\n(connection)");
                    }
                    RunOnUiThread(() => AlertDialogACK("Connection", text, (senderAlert, args) =>
                    {
                        // The confirmed text is kept as ConnectionScan, so menu_ioth2c_connect can
                        // reuse it without scanning.
                        DeviceInfo.ConnectionScan = text;
                        DeviceInfo.ConnectionString = null;
                        DeviceInfo.Id = null;
                        fab.Visibility = ViewStates.Invisible;
                        progressBar.Visibility = ViewStates.Visible;
                        ThreadPool.QueueUserWorkItem((stateConnect) =>
                       {
                           string modelIdDT = null;
                           try
                           {
                               // Starts from the currently assigned model id; a provisioning
                               // payload may replace it below.
                               modelIdDT = DeviceInfo?.ModelInfo?.ModelId;
                               // The log is cleared at the start of a new connection.
                               RunOnUiThread(() => log.Text = "");
                               // JSON branch: provisioning data with scope id, device id, device
                               // key and model id.
                               if (text.IsJson()) //validate json mini format {"scopeId":"","deviceId":"","deviceKey":"","modelId":""}
                               {
                                   var connectInfo = JsonConvert.DeserializeObject<ConnectInfo>(text);
                                   // A scope id without a device id asks for one, and the worker
                                   // blocks on resetEvent until the dialog is dismissed by either
                                   // button. On OK, the key is replaced by
                                   // SharedAccessSignatureBuilder.ComputeSignature of the key and
                                   // device id. On Cancel, the device id stays empty and the check
                                   // below throws.
                                   if (connectInfo != null && !string.IsNullOrEmpty(connectInfo?.ScopeId) && string.IsNullOrEmpty(connectInfo?.DeviceId))
                                   {
                                       resetEvent.Reset();
                                       RunOnUiThread(() =>
                                       {
                                           EditText userInput = new EditText(this);
                                           var dialog = InputDialog("Device Id", userInput, (senderInput, argsInput) =>
                                             {
                                                 connectInfo.DeviceId = userInput.Text;
                                                 connectInfo.DeviceKey = SharedAccessSignatureBuilder.ComputeSignature(connectInfo.DeviceKey, connectInfo.DeviceId);
                                             });
                                           dialog.DismissEvent += (sender, argsDismiss) =>
                                           {
                                               HideKeyboard(userInput);
                                               resetEvent.Set();
                                           };
                                       });
                                       resetEvent.WaitOne();
                                   }
                                   if (connectInfo != null && !string.IsNullOrEmpty(connectInfo?.ScopeId) && !string.IsNullOrEmpty(connectInfo?.DeviceId)) // try connection from Json connectInfo
                                   {
                                       // A payload without a model id keeps the currently assigned
                                       // one.
                                       if (connectInfo.ModelId == null)
                                           connectInfo.ModelId = DeviceInfo?.ModelInfo?.ModelId;
                                       // Registers through ServiceHelper.GetDeviceHubAsync,
                                       // blocking on .Result, and builds the connection string
                                       // from the assigned hub, the device id and the key. A
                                       // response without registrationState throws into the catch.
                                       JObject jsonResult = ServiceHelper.GetDeviceHubAsync(connectInfo.ScopeId, connectInfo.DeviceId, connectInfo.DeviceKey, connectInfo.ModelId, null, 10, 3).Result;
                                       var registrationState = jsonResult["registrationState"].Value<JObject>();
                                       DeviceInfo.ConnectionString = $"HostName={registrationState["assignedHub"]};DeviceId={connectInfo.DeviceId};SharedAccessKey={connectInfo.DeviceKey}";
                                       modelIdDT = connectInfo.ModelId;
                                   }
                                   else
                                       DeviceInfo.ConnectionString = null;
                               }
                               else if (text.IndexOf("HostName") >= 0 && text.IndexOf("DeviceId") >= 0) // try direct connection
                                   DeviceInfo.ConnectionString = text;
                               else
                                   DeviceInfo.ConnectionString = null;

                               // Neither branch produced a connection string.
                               if (string.IsNullOrEmpty(DeviceInfo.ConnectionString))
                                   throw new Exception("Can't create a connection string");
                               // The device id is read back from the connection string, so both
                               // branches set DeviceInfo.Id the same way.
                               DeviceInfo.Id = SharedAccessSignatureBuilder.GetPartsFromConnectionString(DeviceInfo.ConnectionString)?["DeviceId"] ?? "";
                               var (hostname, deviceId, username, sasToken) = (SharedAccessSignatureBuilder.GetMqttInfoFromConnectionString(DeviceInfo.ConnectionString));
                               // For example, user name U and model id M give "U&model-id=M".
                               string usernameModelId = string.IsNullOrEmpty(modelIdDT) ? username : $"{username}&model-id={modelIdDT}";
                               mqttConnection.CreateMqttConnection(hostname, deviceId, usernameModelId, sasToken).GetAwaiter();
                               RunOnUiThread(() =>
                               {
                                   // A model id that differs from the assigned one is added to the
                                   // list and loaded.
                                   if ((modelIdDT != null) && (modelIdDT != DeviceInfo.ModelInfo?.ModelId))
                                   {
                                       if (!ListOfModels.Contains(modelIdDT)) ListOfModels.Add(modelIdDT);
                                       Toast.MakeText(this, $"Getting a device model.", ToastLength.Short).Show();
                                       GetDeviceTemplate(modelIdDT);
                                   }
                                   // RequestId restarts at 0, and the log is replaced rather than
                                   // prepended with the new connection summary.
                                   subscribers.RequestId = 0;
                                   log.Text = $"[{DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss.fff")}] ConnectionString:\n" + DeviceInfo.ConnectionString +
                                   "\n\nAssigned Model:\n" + (DeviceInfo.ModelInfo?.Show ?? "(none)") + "\n\n";
                                   Toast.MakeText(this, $"Ready to simulate", ToastLength.Short).Show();
                               });
                           }
                           catch (Exception ex)
                           {
                               RunOnUiThread(() => Toast.MakeText(this, ex.InnerException?.Message ?? ex.Message, ToastLength.Long).Show());
                           }
                           finally
                           {
                               RunOnUiThread(() =>
                               {
                                   toolbar.Title = Resources.GetString(Resource.String.app_name) + "/" + DeviceInfo.Id;
                                   // This finally runs after success and failure alike: it updates
                                   // the title and rebuilds the component telemetry topic for the
                                   // new id.
                                   if (DeviceInfo?.ModelInfo?.SelectedComponent != null)
                                       DeviceInfo.ModelInfo.SelectedComponent.TelemetryTopic = "devices/" +
                                           (DeviceInfo.Id ?? "???") + "/messages/events/$.ct=application%2Fjson&$.ce=utf-8&$.sub=" + (DeviceInfo.ModelInfo?.SelectedComponent?.Name);
                                   fab.Enabled = !string.IsNullOrEmpty(DeviceInfo.ConnectionString);
                                   // The button stays hidden here; the connected handler shows it
                                   // once the connection is up.
                                   fab.Visibility = ViewStates.Invisible;
                                   progressBar.Visibility = ViewStates.Invisible;
                               });
                           }
                       });
                    }, "OK", (senderAlert, args) => { DeviceInfo.ConnectionScan = string.Empty; }));
                }
                catch (Exception ex)
                {
                    RunOnUiThread(() => Toast.MakeText(this, ex.InnerException?.Message ?? ex.Message, ToastLength.Long).Show());
                }
            });
        }

        /// <summary>
        /// Loads a model with PnP.GetFromModel on a worker; the default ComponentInfo uses the
        /// first entries of the property collections. With components, a dialog picks one or keeps
        /// the default through the "Default" button; without components, the default is applied at
        /// once. The dialog does not block, so the summary log and the finally run before the user
        /// chooses.
        /// </summary>
        private void GetDeviceTemplate(string modelId, string componentName = null)
        {
            ThreadPool.QueueUserWorkItem((state) =>
            {
                RunOnUiThread(() =>
                {
                    progressBar.Visibility = ViewStates.Visible;
                    fab.Visibility = ViewStates.Invisible;
                });
                try
                {
                    var telemetry = PnP.GetFromModel(modelId, out string displayName, out NameValueCollection commands, out NameValueCollection keysProps, out NameValueCollection writableProps, out Dictionary<string, List<string>> dicOfComponents, null);
                    // An empty display name counts as an invalid model; the catch then drops the
                    // id from ListOfModels and clears ModelInfo.
                    if (string.IsNullOrEmpty(displayName)) throw new Exception("Not valid model");
                    // Component names joined by commas; AllComponents keeps this string, and it is
                    // split again below.
                    var components = string.Join(",", dicOfComponents.Keys);
                    var text = $"ModelId: {modelId}\n" +
                            $"DisplayName: {displayName}\n" +
                            $"Commands:\n {string.Join(", ", commands.AllKeys).IfNullOrEmptyThenDefault(" (none)")}\n" +
                            $"Properties:\n {string.Join("\n ", keysProps.AllKeys).IfNullOrEmptyThenDefault(" (none)")}\n" +
                            $"Components:\n {string.Join("\n ", dicOfComponents.Keys).IfNullOrEmptyThenDefault(" (none)")}\n" +
                            $"Default Telemetry message:\n {telemetry.Replace("\r\n", "\r\t")}";

                    // Show holds the summary written to the log. Telemetry line breaks become
                    // "\r\t", so continuation lines start with a tab.
                    ModelInfo modelInfo = new ModelInfo() { ModelId = modelId, DisplayName = displayName, AllComponents = components, Show = text };
                    // The default component's commands are the keys without "*"; component
                    // commands are keyed "<component>*...".
                    modelInfo.SelectedComponent = new ComponentInfo()
                    {
                        Name = "",
                        Commands = string.Join(", ", commands.AllKeys.Where(k => k.IndexOf("*") < 0)),
                        ReadOnlyProperties = keysProps[0].IsJsonAndNotEmpty() ? keysProps[0] : null,
                        WriteableProperties = writableProps[0].IsJsonAndNotEmpty() ? writableProps[0]?.WritablePropertiesWrapper()?.JsonFormatting(Newtonsoft.Json.Formatting.Indented) : null,
                        Telemetry = telemetry.IsJsonAndNotEmpty() ? telemetry : null,
                        TelemetryTopic = "devices/" + (DeviceInfo.Id ?? "???") + "/messages/events/$.ct=application%2Fjson&$.ce=utf-8&$.sub="
                    };
                    RunOnUiThread(() =>
                    {
                        if (!string.IsNullOrEmpty(components))
                        {
                            var componentList = components.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                            SelectDialog("Select component", componentList, (object s, DialogClickEventArgs a) =>
                            {
                                List<string> val = null;
                                // Choosing a component clears the subscribers, recreates the twin
                                // groups and assigns the model before the component is applied.
                                subscribers.Clear();
                                subscribers.InitTwin();
                                DeviceInfo.ModelInfo = modelInfo;
                                var selectedComponentName = componentList[a.Which];
                                if (dicOfComponents.TryGetValue(selectedComponentName, out val))
                                {
                                    // For a component, the list from dicOfComponents is read by
                                    // position: index 1 is telemetry, index 2 the writeable
                                    // properties, and the last entry the read-only properties. The
                                    // property entries are passed through WrappToObject with the
                                    // component name.
                                    DeviceInfo.ModelInfo.SelectedComponent = new ComponentInfo()
                                    {
                                        Name = selectedComponentName,
                                        Commands = string.Join(", ", commands.AllKeys.Where(k => k.StartsWith(selectedComponentName + "*"))),
                                        ReadOnlyProperties = val.LastOrDefault().WrappToObject(selectedComponentName),
                                        WriteableProperties = val[2]?.WritablePropertiesWrapper()?.WrappToObject(selectedComponentName),
                                        Telemetry = val[1].IsJsonAndNotEmpty() ? val[1] : null,
                                        TelemetryTopic = "devices/" + (DeviceInfo.Id ?? "?") + "/messages/events/$.ct=application%2Fjson&$.ce=utf-8&$.sub=" + selectedComponentName
                                    };
                                    // Only commands whose key starts with "<component>*" become
                                    // headers.
                                    foreach (var key in commands.AllKeys.Where(k => k.StartsWith(selectedComponentName + "*")))
                                        AddCommandsToSubscriberModel(key, commands);
                                    // The payload editor shows the chosen component's telemetry
                                    // straight away.
                                    telemetryPub.Text = DeviceInfo.ModelInfo.SelectedComponent?.Telemetry;
                                    UpdateState(ModelState.Assigned);
                                    log.Text = $"[{DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss.fff")}] {selectedComponentName}:\n{DeviceInfo.ModelInfo?.SelectedComponent.Telemetry}\n\n" + log.Text;
                                }
                            }, (object s, DialogClickEventArgs a) =>
                            {
                                // "Default" keeps the default ComponentInfo and its commands.
                                subscribers.Clear();
                                subscribers.InitTwin();
                                DeviceInfo.ModelInfo = modelInfo;
                                foreach (var key in commands.AllKeys.Where(k => k.IndexOf("*") < 0))
                                    AddCommandsToSubscriberModel(key, commands);
                                UpdateState(ModelState.Assigned);
                                log.Text = $"[{DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss.fff")}] default:\n{DeviceInfo.ModelInfo?.SelectedComponent.Telemetry}\n\n" + log.Text;
                            }, "Default");
                        }
                        else
                        {
                            // Without components, the default is applied at once, the same way the
                            // "Default" button does it.
                            subscribers.Clear();
                            subscribers.InitTwin();
                            DeviceInfo.ModelInfo = modelInfo;
                            foreach (var key in commands.AllKeys.Where(k => k.IndexOf("*") < 0))
                                AddCommandsToSubscriberModel(key, commands);
                            UpdateState(ModelState.Assigned);
                            log.Text = $"[{DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss.fff")}] default (no components):\n{DeviceInfo.ModelInfo?.SelectedComponent.Telemetry}\n\n" + log.Text;
                        }
                        // This summary is written when the UI action runs, before any component
                        // choice, so it appears under the entry the choice adds later.
                        log.Text = $"[{DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss.fff")}] DeviceModel:\n{text}\n\n" + log.Text;
                    });
                }
                catch (Exception ex)
                {
                    RunOnUiThread(() =>
                    {
                        // Loading failed: the id is removed from the model list and the model
                        // cleared.
                        if (ListOfModels.Contains(modelId)) ListOfModels.Remove(modelId);
                        DeviceInfo.ModelInfo = null;
                        log.Text = $"[{DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss.fff")}] ModelId:\n{modelId}\n\n" + log.Text;
                        Toast.MakeText(this, ex.InnerException?.Message ?? ex.Message, ToastLength.Long).Show();
                    });
                }
                finally
                {
                    RunOnUiThread(() =>
                    {
                        progressBar.Visibility = ViewStates.Invisible;
                        // Hides the button when a model is set and shows it otherwise;
                        // UpdateState(Assigned) then refreshes the view.
                        fab.Visibility = (DeviceInfo.ModelInfo != null) ? ViewStates.Invisible : ViewStates.Visible;
                        UpdateState(ModelState.Assigned);
                    });
                }
            });
        }
        /// <summary>
        /// Turns one command definition into a subscriber header. A reply template is built from
        /// the response schema and stored in Tag. Some schema keys are then dropped from the body,
        /// and the compact remainder goes into Model.
        /// </summary>
        private void AddCommandsToSubscriberModel(string name, NameValueCollection commands)
        {
            JObject body = JObject.Parse(commands[name]);
            // The reply template is built before the keys are removed, while "response" is still
            // in the body.
            string respond = PnP.CreateResponsePayload(body["response"].Value<JObject>()).ToString(Formatting.None);
            body.RemoveIfNull("schema")
                .RemoveIfNull("request")
                .RemoveIfNull("response")
                .RemoveIfNull("@id")
                .Remove("writeable");
            Header model = new Header() { Name = name, Expanded = false, Model = body.ToString(Formatting.None), Tag = respond };
            // A command becomes a method when the body still has "response", or is synchronous and
            // not durable; for example, {"commandType":"synchronous","durable":false} without a
            // response becomes a method.
            if (body.ContainsKey("response") || (body["commandType"]?.Value<string>() == "synchronous" && body["durable"]?.Value<bool>() == false))
            {
                model.Category = "Methods";
                model.Image = Resource.Drawable.male;
                subscribers.Methods.Add(model, new List<Command>());
            }
            else
            {
                // Everything else becomes a message header; durable ones also get the all-read
                // state image.
                if (body["durable"]?.Value<bool>() == true)
                {
                    model.Category = "Messages";
                    model.Image = Resource.Drawable.message;
                    model.ImageState = Resource.Drawable.message_all_read;
                    subscribers.Messages.Add(model, new List<Command>());
                }
                else
                {
                    model.Category = "Messages";
                    model.Image = Resource.Drawable.message_read;
                    subscribers.Messages.Add(model, new List<Command>());
                }
            }
        }
        #endregion
    }
}
