// Stand-in for AndroidX (AppCompat activity, action bar and toolbar, preferences) and Google Material (bottom navigation, floating action button, snackbar).
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Views;
using AndroidHost;

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Activity
    {
        public ActionBar SupportActionBar { get; private set; }

        public void SetSupportActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar) => SupportActionBar = new ActionBar(toolbar);
    }

    public class ActionBar : Java.Lang.Object
    {
        readonly AndroidX.AppCompat.Widget.Toolbar toolbar;

        internal ActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar) { this.toolbar = toolbar; }

        public void SetIcon(int resId) => toolbar.Icon = resId;
    }
}

namespace AndroidX.AppCompat.Widget
{
    public class Toolbar : ViewGroup
    {
        internal int Icon;

        public Toolbar(Context context) : base(context) { }

        public string Title { get; set; }

        internal override string Describe() => $"\"{Title}\"" + (Icon != 0 ? $" [{Host.Art(Context.Resources, Icon)}]" : "");
    }
}

namespace AndroidX.Preference
{
    public static class PreferenceManager
    {
        public static ISharedPreferences GetDefaultSharedPreferences(Context context) => new SharedPreferences(context.Host.PreferencesPath);
    }
}

namespace Google.Android.Material.BottomNavigation
{
    public class BottomNavigationView : ViewGroup
    {
        readonly Menu menu = new Menu { SingleChoice = true };
        IOnNavigationItemSelectedListener listener;

        public BottomNavigationView(Context context) : base(context) { }

        public IMenu Menu => menu;

        public int SelectedItemId => menu.Items.FirstOrDefault(i => i.Checked)?.ItemId ?? 0;

        public void SetOnNavigationItemSelectedListener(IOnNavigationItemSelectedListener listener) => this.listener = listener;

        internal MenuItem FindShown(int id) => menu.Find(id, true);

        internal void Select(IMenuItem item)
        {
            if (listener?.OnNavigationItemSelected(item) != false)
                item.SetChecked(true);
        }

        internal override void Apply(XElement xml, Resources resources)
        {
            base.Apply(xml, resources);
            new MenuInflater(Context).Inflate(resources.Reference(xml.Attr("menu")), menu);
            menu.Items.First().SetChecked(true);
        }

        internal override string Describe() => menu.Describe(Context.Resources);

        public interface IOnNavigationItemSelectedListener
        {
            bool OnNavigationItemSelected(IMenuItem item);
        }
    }
}

namespace Google.Android.Material.FloatingActionButton
{
    public class FloatingActionButton : View
    {
        public FloatingActionButton(Context context) : base(context) { }

        internal override string Describe() => "(send button)" + (Enabled ? "" : " (disabled)");
    }
}

namespace Google.Android.Material.Snackbar
{
    public class Snackbar : Java.Lang.Object
    {
        public const int LengthShort = -1;
        readonly View view;
        readonly string text;
        string action;

        Snackbar(View view, string text)
        {
            this.view = view;
            this.text = text;
        }

        /// <summary>
        /// The duration is ignored in this stub, unlike Material, which uses it to decide how long
        /// the snackbar stays on screen.
        /// </summary>
        public static Snackbar Make(View view, string text, int duration) => new Snackbar(view, text);

        public Snackbar SetAction(string text, View.IOnClickListener listener)
        {
            action = listener == null ? null : text;
            return this;
        }

        public void Show() => view.Context.Host.Say("Snackbar: " + text + (action != null ? $" [{action}]" : ""));
    }
}
