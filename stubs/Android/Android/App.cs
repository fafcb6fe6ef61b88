// Stand-in for Mono.Android's Android.App (Activity and its lifecycle, AlertDialog) and Android.OS (Bundle, IBinder).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidHost;

namespace Android.App
{
    /// <summary>
    /// Only six properties exist and nothing here reads them; in Xamarin.Android the build writes
    /// such attributes into the app's manifest.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public string Icon { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public SoftInput WindowSoftInputMode { get; set; }
    }

    public class Activity : ContextThemeWrapper, View.IOnCreateContextMenuListener
    {
        Host host;

        public Activity() : base(null, 0) { }

        internal override Host Host => host;

        public override Resources Resources => Resources.For(GetType().Assembly);

        internal View ContentView { get; private set; }

        internal Menu OptionsMenu { get; } = new Menu();

        public MenuInflater MenuInflater => new MenuInflater(this);

        public void SetContentView(int layoutResID) => ContentView = Inflater.Inflate(this, layoutResID);

        public View FindViewById(int id) => ContentView?.Find(id);

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public void RunOnUiThread(Action action) => Host.RunOnUiThread(action);

        public void RegisterForContextMenu(View view) => view.SetOnCreateContextMenuListener(this);

        /// <summary>
        /// These lifecycle methods are empty, so an override that skips the base call still works
        /// here, while Android throws SuperNotCalledException when OnCreate, OnStart, OnStop or
        /// OnDestroy skip it.
        /// </summary>
        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnSaveInstanceState(Bundle outState) { }
        protected virtual void OnRestoreInstanceState(Bundle savedInstanceState) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }
        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo) { }
        public virtual bool OnContextItemSelected(IMenuItem item) => false;

        /// <summary>
        /// Runs OnCreate, OnStart and OnRestoreInstanceState, then builds the options menu once. No
        /// resume step follows, whereas Android creates the menu later and can rebuild it.
        /// </summary>
        internal void Create(Host host, Bundle savedInstanceState)
        {
            this.host = host;
            OnCreate(savedInstanceState);
            OnStart();
            if (savedInstanceState != null)
                OnRestoreInstanceState(savedInstanceState);
            OnCreateOptionsMenu(OptionsMenu);
        }

        /// <summary>
        /// Calls OnStop before OnSaveInstanceState, the order Android uses from API 28; older
        /// versions save state first.
        /// </summary>
        internal Bundle Stop()
        {
            OnStop();
            var outState = new Bundle();
            OnSaveInstanceState(outState);
            return outState;
        }

        internal void Destroy() => OnDestroy();

        internal virtual void Describe(StringBuilder screen)
        {
            if (OptionsMenu.Items.Count > 0)
                screen.AppendLine("  menu: " + OptionsMenu.Describe(Resources));
            Describe(screen, ContentView);
        }

        void Describe(StringBuilder screen, View view)
        {
            if (view == null || !view.IsShown)
                return;
            var text = view.Describe();
            if (text != null)
                screen.AppendLine($"  {(view.Id != 0 ? Resources.Name("id", view.Id) + ": " : "")}{text}");
            (view as ViewGroup)?.Children.ForEach(child => Describe(screen, child));
        }
    }

    public class Dialog : Java.Lang.Object
    {
        protected readonly Context context;

        public Dialog(Context context) { this.context = context; }

        public event EventHandler DismissEvent;

        public Window Window { get; } = new Window();

        public void Show() => context.Host.ShowDialog(this);

        public void Dismiss()
        {
            if (context.Host.RemoveDialog(this))
                DismissEvent?.Invoke(this, EventArgs.Empty);
        }

        internal virtual string Describe() => "Dialog";

        internal virtual string Answer(string what) => $"The dialog has no '{what}'.";
    }

    public class AlertDialog : Dialog
    {
        string title, message;
        View titleView, view;
        string[] items;
        EventHandler<DialogClickEventArgs> onItem;
        readonly Dictionary<int, (Button Button, EventHandler<DialogClickEventArgs> Handler)> buttons = new Dictionary<int, (Button, EventHandler<DialogClickEventArgs>)>();

        AlertDialog(Context context) : base(context)
        {
            ListView = new ListView(context);
            foreach (DialogButtonType which in new[] { DialogButtonType.Positive, DialogButtonType.Negative, DialogButtonType.Neutral })
                buttons[(int)which] = (new Button(context) { Visibility = ViewStates.Gone }, null);
        }

        public ListView ListView { get; }

        internal int Icon { get; private set; }

        internal EditText Input => view as EditText;

        /// <summary>
        /// Returns the button even before Show, and it stays Gone if it was never set; any value
        /// other than the three button codes throws KeyNotFoundException. Android returns null in
        /// both cases.
        /// </summary>
        public Button GetButton(int whichButton) => buttons[whichButton].Button;

        internal override string Describe()
        {
            var text = new StringBuilder("Dialog: " + (title ?? (titleView as TextView)?.Text));
            foreach (var line in new[] { message, (view as TextView)?.Text }.Where(t => t != null))
                text.Append("\n  " + (view is EditText && line != message ? $"[text field: \"{line}\"]" : line.Replace("\n", "\n  ")));
            for (int i = 0; i < (items?.Length ?? 0); i++)
                text.Append($"\n  ({i}) {items[i]}");
            var shown = buttons.Values.Where(b => b.Button.Visibility == ViewStates.Visible).Select(b => $"[{b.Button.Text}]" + (b.Button.Enabled ? "" : " (disabled)"));
            return (shown.Any() ? text.Append("\n  " + string.Join(" ", shown)) : text).ToString();
        }

        internal override string Answer(string what)
        {
            foreach (var (which, button) in buttons.Where(b => b.Value.Button.Visibility == ViewStates.Visible && string.Equals(b.Value.Button.Text, what, StringComparison.OrdinalIgnoreCase)))
            {
                if (!button.Button.Enabled)
                    return $"The button {what} is disabled.";
                button.Handler?.Invoke(this, new DialogClickEventArgs(which));
                Dismiss();
                return null;
            }
            var index = Array.FindIndex(items ?? new string[0], i => string.Equals(i, what, StringComparison.OrdinalIgnoreCase));
            if (index < 0 && (!int.TryParse(what, out index) || index < 0 || index >= (items?.Length ?? 0)))
                return $"The dialog has no button or item '{what}'.";
            onItem?.Invoke(this, new DialogClickEventArgs(index));
            Dismiss();
            return null;
        }

        public class Builder : Java.Lang.Object
        {
            readonly Context context;
            readonly List<Action<AlertDialog>> settings = new List<Action<AlertDialog>>();

            public Builder(Context context) { this.context = context; }

            Builder Set(Action<AlertDialog> setting)
            {
                settings.Add(setting);
                return this;
            }

            public Builder SetTitle(string title) => Set(d => d.title = title);
            public Builder SetMessage(string message) => Set(d => d.message = message);
            public Builder SetIcon(int iconId) => Set(d => d.Icon = iconId);
            public Builder SetView(View view) => Set(d => d.view = view);
            public Builder SetCustomTitle(View customTitleView) => Set(d => d.titleView = customTitleView);
            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) => Set(d => (d.items, d.onItem) = (items, handler));
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(DialogButtonType.Positive, text, handler);
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(DialogButtonType.Negative, text, handler);
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(DialogButtonType.Neutral, text, handler);

            Builder SetButton(DialogButtonType which, string text, EventHandler<DialogClickEventArgs> handler) => Set(d =>
            {
                var button = d.buttons[(int)which].Button;
                button.Text = text;
                button.Visibility = ViewStates.Visible;
                d.buttons[(int)which] = (button, handler);
            });

            public AlertDialog Create()
            {
                var dialog = new AlertDialog(context);
                settings.ForEach(setting => setting(dialog));
                return dialog;
            }

            public AlertDialog Show()
            {
                var dialog = Create();
                dialog.Show();
                return dialog;
            }
        }
    }
}

namespace Android.OS
{
    /// <summary>
    /// Holds string values only; Android's other Bundle value types are absent here.
    /// </summary>
    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        public void PutString(string key, string value) => strings[key] = value;

        public string GetString(string key) => strings.TryGetValue(key, out var value) ? value : null;

        public string GetString(string key, string defaultValue) => GetString(key) ?? defaultValue;
    }

    public interface IBinder
    {
    }

    /// <summary>
    /// Empty here, unlike Android.OS.Environment, which exposes storage directories and state.
    /// </summary>
    public static class Environment
    {
    }
}
