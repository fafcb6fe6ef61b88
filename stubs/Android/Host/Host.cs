// Console host standing in for the Android device: runs an activity on its own UI thread, shows its screen as text and takes one user action a line.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.App;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Google.Android.Material.BottomNavigation;

namespace AndroidHost
{
    public class HostException : Exception
    {
        public HostException(string message) : base(message) { }
    }

    public class Host : IDisposable
    {
        public const string Help = "Actions: tap ID | tap listView GROUP [CHILD] | tap dialog BUTTON|ITEM | long ID | long dialog ITEM | type ID|dialog TEXT"
            + " | scan TEXT | back | show | text ID | wait TEXT | stop | restart | quit | tap notification [ID] | Forms pages: tap TEXT | type NAME TEXT | pick PATH | refresh";
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread ui;
        readonly List<string> shown = new List<string>();
        readonly List<Dialog> dialogs = new List<Dialog>();
        Menu contextMenu;
        TaskCompletionSource<ZXing.Result> scan;
        Type activityType;
        Bundle savedState;
        bool stopped;
        XElement manifest;
        string lastScreen;

        public Host(string dataDir, TextWriter output = null)
        {
            DataDir = dataDir;
            Out = output;
            ui = new Thread(() => { foreach (var action in queue.GetConsumingEnumerable()) Guard(action); }) { IsBackground = true, Name = "main" };
            ui.Start();
        }

        public string DataDir { get; }
        public TextWriter Out { get; }
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(15);
        public Activity Activity { get; private set; }
        public Exception Crash { get; private set; }
        internal InputMethodManager Keyboard { get; } = new InputMethodManager();
        internal XElement Manifest => manifest;
        internal string PreferencesPath => Path.Combine(DataDir, "shared_prefs", $"{manifest?.Attribute("package")?.Value ?? "app"}_preferences.xml");

        public IReadOnlyList<string> Shown { get { lock (shown) return shown.ToList(); } }

        public bool Saw(string text) { lock (shown) return shown.Any(s => s.Contains(text)); }

        public void Start(string className) => Ui(() =>
        {
            activityType = Resolve(className);
            manifest = new[] { activityType.Assembly }.Concat(activityType.Assembly.GetReferencedAssemblies().Select(Assembly.Load))
                .Where(a => a.GetManifestResourceNames().Contains("AndroidManifest.xml"))
                .Select(a => XElement.Load(a.GetManifestResourceStream("AndroidManifest.xml"))).FirstOrDefault();
            // Android throws ActivityNotFoundException with this message when the manifest does
            // not declare the activity; here it is a HostException, raised through the UI thread.
            if (manifest?.Descendants("activity").Any(a => (string)a.Attribute(android + "name") == className) != true)
                throw new HostException($"Unable to find explicit activity class {{{className}}}; have you declared this activity in your AndroidManifest.xml?");
            Launch(null);
            return 0;
        });

        public void Stop() => Ui(() =>
        {
            if (!stopped)
                savedState = Activity.Stop();
            stopped = true;
            return 0;
        });

        /// <summary>
        /// Stops, destroys and relaunches the activity with the saved bundle, as Android does when
        /// it recreates an activity.
        /// </summary>
        public void Restart() => Ui(() =>
        {
            if (!stopped)
                savedState = Activity.Stop();
            Activity.Destroy();
            Launch(savedState);
            return 0;
        });

        void Launch(Bundle state)
        {
            dialogs.Clear();
            contextMenu = null;
            stopped = false;
            Application.Attach(this, activityType.Assembly);
            Activity = (Activity)Activator.CreateInstance(activityType);
            Activity.Create(this, state);
        }

        static Type Resolve(string className)
        {
            var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(className)).FirstOrDefault(t => t != null);
            for (var name = className; type == null && name.Contains('.');)
            {
                name = name.Substring(0, name.LastIndexOf('.'));
                try { type = Assembly.Load(name).GetType(className); }
                catch (FileNotFoundException) { }
            }
            return type != null && typeof(Activity).IsAssignableFrom(type) ? type : throw new HostException($"No activity class {className}.");
        }

        public void Do(string line)
        {
            if (Crash != null)
                throw new HostException("The app has stopped: " + Crash.Message);
            var words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            var verb = words.FirstOrDefault() ?? "";
            var rest = words.Length > 1 ? words[1] : "";
            var target = rest.Split(' ', 2)[0];
            var argument = rest.Length > target.Length ? rest.Substring(target.Length + 1) : "";
            switch (verb)
            {
                case "": return;
                case "show": Out?.WriteLine(lastScreen = Screen()); return;
                case "text": Out?.WriteLine(Text(target)); return;
                case "wait": WaitFor(() => Saw(rest) || Screen().Contains(rest), rest); return;
                case "tap" or "type" or "back" or "pick" or "refresh" when target != "notification" && Activity is Xamarin.Forms.Platform.Android.FormsAppCompatActivity forms:
                    Until(() => Blocked() ?? forms.Act(verb, rest));
                    break;
                case "stop": Stop(); break;
                case "restart": Restart(); break;
                case "tap": Until(() => Tap(target, argument)); break;
                case "long": Until(() => LongClick(target, argument)); break;
                case "type": Until(() => Type(target, argument)); break;
                case "scan": Until(() => Scanned(rest)); break;
                case "back": Until(Back); break;
                default: throw new HostException($"Unknown action '{verb}'. {Help}");
            }
            Thread.Sleep(100);
            var screen = Screen();
            if (Out != null && screen != lastScreen)
                Out.WriteLine(lastScreen = screen);
        }

        void Until(Func<string> attempt)
        {
            for (var end = DateTime.UtcNow + Timeout; ; Thread.Sleep(50))
            {
                var error = Ui(attempt);
                if (error == null)
                    return;
                if (DateTime.UtcNow > end)
                    throw new HostException(error);
            }
        }

        public void WaitFor(Func<bool> condition, string what)
        {
            for (var end = DateTime.UtcNow + Timeout; !Ui(condition); Thread.Sleep(50))
                if (DateTime.UtcNow > end || Crash != null)
                    throw new HostException($"Waited in vain for {what}.\n{Crash}\n{string.Join("\n", Shown)}\n{Screen()}");
        }

        string Blocked() => stopped ? "The activity is stopped: 'restart' brings it back."
            : scan != null ? "The camera is open: give what it sees with 'scan TEXT' (or 'back')." : null;

        View Target(string name, out string error)
        {
            var id = Id(name);
            var view = Activity.FindViewById(id) ?? throw new HostException($"This screen has no {name}.");
            error = !view.IsShown ? $"{name} is not shown." : !view.Enabled ? $"{name} is disabled." : null;
            return view;
        }

        int Id(string name)
        {
            try { return Activity.Resources.Id("id", name); }
            catch (Resources.NotFoundException) { throw new HostException($"No id '{name}'. {Help}"); }
        }

        string Tap(string name, string argument)
        {
            if (name == "notification")
                return NotificationManager.Tap(this, argument);
            if (Blocked() != null)
                return Blocked();
            if (name == "dialog")
                return dialogs.Count == 0 ? "No dialog is open." : dialogs.Last().Answer(argument);
            if (dialogs.Count > 0)
                return "A dialog is open: answer it with 'tap dialog BUTTON|ITEM' (or 'back').";
            if (contextMenu != null)
            {
                var choice = contextMenu.Find(Id(name), true);
                if (choice == null || !choice.Enabled)
                    return $"The open context menu has no enabled {name} ('back' closes it).";
                contextMenu = null;
                Activity.OnContextItemSelected(choice);
                return null;
            }
            if (Activity.OptionsMenu.Find(Id(name), false) != null)
            {
                var option = Activity.OptionsMenu.Find(Id(name), true);
                if (option == null || !option.Enabled)
                    return $"The menu item {name} is not shown or disabled.";
                Activity.OnOptionsItemSelected(option);
                return null;
            }
            var navigation = Tree(Activity.ContentView).OfType<BottomNavigationView>().FirstOrDefault(n => n.Menu.FindItem(Id(name)) != null);
            if (navigation != null)
            {
                var item = navigation.FindShown(Id(name));
                if (item == null || !navigation.IsShown)
                    return $"The navigation item {name} is not shown.";
                navigation.Select(item);
                return null;
            }
            var view = Target(name, out var error);
            if (error != null)
                return error;
            if (view is ExpandableListView list)
                return list.ClickRow(argument);
            view.PerformClick();
            return null;
        }

        string LongClick(string name, string argument)
        {
            if (Blocked() != null)
                return Blocked();
            if (name == "dialog")
                return (dialogs.LastOrDefault() as AlertDialog)?.ListView.PerformItemLongClick(int.TryParse(argument, out var position) ? position : -1) == true
                    ? null : "No dialog list to long click.";
            if (dialogs.Count > 0 || contextMenu != null)
                return "A dialog or menu is open: answer it first (or 'back').";
            var view = Target(name, out var error);
            if (error != null)
                return error;
            view.PerformLongClick();
            return null;
        }

        string Type(string name, string text)
        {
            if (Blocked() != null)
                return Blocked();
            var field = name == "dialog" ? (dialogs.LastOrDefault() as AlertDialog)?.Input : null;
            if (name == "dialog" && field == null)
                return "No dialog with a text field is open.";
            if (field == null)
            {
                if (dialogs.Count > 0 || contextMenu != null)
                    return "A dialog or menu is open: answer it first (or 'back').";
                var view = Target(name, out var error);
                if (error != null)
                    return error;
                field = view as EditText;
                if (field == null || field.InputType == Android.Text.InputTypes.Null)
                    return $"{name} is not editable.";
            }
            field.Text = text;
            return null;
        }

        string Scanned(string text)
        {
            if (scan == null)
                return "The camera is not open.";
            var pending = scan;
            scan = null;
            // Every scan is reported as a QR code, whatever the text was. Back completes the scan
            // with null, as ZXing.Net.Mobile's scanner does when the user cancels.
            pending.SetResult(new ZXing.Result(text, ZXing.BarcodeFormat.QR_CODE));
            return null;
        }

        string Back()
        {
            if (scan != null)
            {
                var pending = scan;
                scan = null;
                pending.SetResult(null);
            }
            else if (contextMenu != null)
                contextMenu = null;
            else if (dialogs.Count > 0)
                dialogs.Last().Dismiss();
            else
                return "Nothing to go back from.";
            return null;
        }

        public string Text(string name) => Ui(() => Activity.FindViewById(Id(name)) is View view ? (view as TextView)?.Text ?? view.Describe() : throw new HostException($"This screen has no {name}."));

        public string Screen() => Ui(() =>
        {
            if (Activity == null || stopped)
                return stopped ? "(stopped: 'restart' brings it back)" : "(no activity)";
            var screen = new StringBuilder($"== {Activity.GetType().FullName}\n");
            Activity.Describe(screen);
            NotificationManager.Shade(this, screen);
            if (Keyboard.Shown)
                screen.AppendLine("  (keyboard shown)");
            if (contextMenu != null)
                screen.AppendLine("Context menu: " + contextMenu.Describe(Activity.Resources));
            dialogs.ForEach(d => screen.AppendLine(d.Describe()));
            if (scan != null)
                screen.AppendLine("(the camera is open: scan TEXT)");
            return screen.ToString();
        });

        internal static string Short(string text)
        {
            var lines = text.Split('\n');
            var first = lines[0].Length > 100 ? lines[0].Substring(0, 100) + "..." : lines[0];
            return $"\"{first}\"" + (lines.Length > 1 ? $" (+{lines.Length - 1} lines)" : "");
        }

        internal static string Art(Resources resources, int id) => resources.Name("drawable", id) ?? resources.Name("mipmap", id) ?? $"#{id:x}";

        static IEnumerable<View> Tree(View view) =>
            view == null ? Enumerable.Empty<View>() : new[] { view }.Concat((view as ViewGroup)?.Children.SelectMany(Tree) ?? Enumerable.Empty<View>());

        internal void Say(string text)
        {
            lock (shown)
                shown.Add(text);
            if (Out != null)
                lock (Out)
                    Out.WriteLine(text);
        }

        internal void ShowDialog(Dialog dialog)
        {
            dialogs.Add(dialog);
            Say(dialog.Describe());
        }

        internal bool RemoveDialog(Dialog dialog) => dialogs.Remove(dialog);

        internal void ShowContextMenu(IMenu menu)
        {
            var items = (Menu)menu;
            if (items.Items.Any(i => i.Visible))
                Say("Context menu: " + (contextMenu = items).Describe(Activity.Resources));
        }

        internal Task<ZXing.Result> Scan(string prompt)
        {
            var pending = new TaskCompletionSource<ZXing.Result>(TaskCreationOptions.RunContinuationsAsynchronously);
            RunOnUiThread(() =>
            {
                scan = pending;
                Say($"Camera: {prompt} (give what it sees: scan TEXT)");
            });
            return pending.Task;
        }

        /// <summary>
        /// Xamarin.Essentials throws its PermissionException, a subclass of
        /// UnauthorizedAccessException, with this message when the permission is not declared; this
        /// host throws the base type instead.
        /// </summary>
        internal void Vibrate()
        {
            if (manifest?.Elements("uses-permission").Any(p => (string)p.Attribute(android + "name") == "android.permission.VIBRATE") != true)
                throw new UnauthorizedAccessException("You need to declare using the permission: `android.permission.VIBRATE` in your AndroidManifest.xml");
            Say("(the phone vibrates)");
        }

        internal void RunOnUiThread(Action action)
        {
            if (Thread.CurrentThread == ui)
                action();
            else if (!queue.IsAddingCompleted)
                try { queue.Add(action); }
                catch (InvalidOperationException) { }
        }

        /// <summary>
        /// An uncaught exception is kept and printed like a logcat crash, and the thread goes on
        /// taking actions. On Android the same exception ends the app's process. Do then refuses
        /// any further action.
        /// </summary>
        void Guard(Action action)
        {
            try { action(); }
            catch (Exception e) { Crashed(e); }
        }

        void Crashed(Exception e)
        {
            Crash ??= e;
            Say($"FATAL EXCEPTION: main\n{e}");
        }

        T Ui<T>(Func<T> function)
        {
            if (Thread.CurrentThread == ui)
                return function();
            if (queue.IsAddingCompleted)
                throw new HostException("The host has stopped.");
            T result = default;
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                RunOnUiThread(() =>
                {
                    try { result = function(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                if (!done.Wait(TimeSpan.FromSeconds(60)))
                    throw new HostException("The UI thread did not answer for 60 s.");
            }
            if (error is HostException)
                throw error;
            if (error != null)
            {
                Crashed(error);
                throw new HostException("The app has stopped: " + error);
            }
            return result;
        }

        public void Dispose()
        {
            queue.CompleteAdding();
            scan?.TrySetResult(null);
        }
    }
}
