// Stand-in for Mono.Android's Android.Views (View, ViewGroup, menus and their inflater, ContextThemeWrapper, Window) and Android.Views.InputMethods.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using AndroidHost;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    [Flags]
    public enum GravityFlags { CenterHorizontal = 1, Center = 17, Bottom = 80 }

    public enum SoftInput { AdjustResize = 16 }

    public class View : Java.Lang.Object
    {
        readonly Dictionary<int, Java.Lang.Object> keyedTags = new Dictionary<int, Java.Lang.Object>();
        IOnClickListener onClick;
        IOnCreateContextMenuListener onCreateContextMenu;
        internal (int Left, int Top, int Right, int Bottom) Padding;

        public View(Context context) { Context = context; }

        public Context Context { get; }
        public int Id { get; set; }
        public ViewStates Visibility { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Selected { get; set; }
        public Java.Lang.Object Tag { get; set; }
        public Drawable Background { get; set; }
        /// <summary>
        /// Always null in this stub, unlike Android, which gives the window's token while the view
        /// is attached to a window.
        /// </summary>
        public IBinder WindowToken => null;
        internal ViewGroup Parent { get; set; }
        public bool IsShown => Visibility == ViewStates.Visible && (Parent == null || Parent.Shows(this));

        public event EventHandler Click;
        public event EventHandler<LongClickEventArgs> LongClick;

        public void SetTag(int key, Java.Lang.Object tag) => keyedTags[key] = tag;
        public Java.Lang.Object GetTag(int key) => keyedTags.TryGetValue(key, out var tag) ? tag : null;
        public void SetOnClickListener(IOnClickListener listener) => onClick = listener;
        public void SetOnCreateContextMenuListener(IOnCreateContextMenuListener listener) => onCreateContextMenu = listener;
        public void SetPadding(int left, int top, int right, int bottom) => Padding = (left, top, right, bottom);
        /// <summary>
        /// Does nothing in this stub, unlike Android, which schedules a new layout pass for the
        /// view tree.
        /// </summary>
        public void RequestLayout() { }

        /// <summary>
        /// Only reports whether the view is shown and enabled, and moves no focus, unlike Android,
        /// which also requires the view to be focusable and actually gives it focus.
        /// </summary>
        public bool RequestFocus() => IsShown && Enabled;

        internal virtual View Find(int id) => Id == id ? this : null;

        internal virtual string Describe() => null;

        internal virtual void Apply(XElement xml, Resources resources)
        {
            if (xml.Attr("id") != null) Id = resources.Reference(xml.Attr("id"));
            if (xml.Attr("background")?.StartsWith("#") == true) Background = new ColorDrawable(Color.ParseColor(xml.Attr("background")));
            Visibility = xml.Attr("visibility") == "gone" ? ViewStates.Gone : xml.Attr("visibility") == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
            Enabled = xml.Attr("enabled") != "false";
        }

        internal void PerformClick()
        {
            onClick?.OnClick(this);
            Click?.Invoke(this, EventArgs.Empty);
        }

        internal void PerformLongClick()
        {
            var args = new LongClickEventArgs();
            LongClick?.Invoke(this, args);
            if (LongClick != null || onCreateContextMenu == null)
                return;
            var menu = new Menu();
            onCreateContextMenu.OnCreateContextMenu(menu, this, null);
            Context.Host.ShowContextMenu(menu);
        }

        public interface IOnClickListener
        {
            void OnClick(View v);
        }

        public interface IOnCreateContextMenuListener
        {
            void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo);
        }

        public class LongClickEventArgs : EventArgs
        {
        }
    }

    public class ViewGroup : View
    {
        internal readonly List<View> Children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        internal void AddView(View child)
        {
            child.Parent = this;
            Children.Add(child);
        }

        internal virtual bool Shows(View child) => IsShown;

        internal override View Find(int id) => base.Find(id) ?? Children.Select(c => c.Find(id)).FirstOrDefault(v => v != null);
    }

    public interface IMenu
    {
        IMenuItem FindItem(int id);
        void SetGroupVisible(int group, bool visible);
    }

    public interface IContextMenu : IMenu
    {
    }

    public interface IContextMenuContextMenuInfo
    {
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        bool IsChecked { get; }
        View ActionView { get; }
        IMenuItem SetTitle(string title);
        IMenuItem SetEnabled(bool enabled);
        IMenuItem SetVisible(bool visible);
        IMenuItem SetChecked(bool @checked);
        IMenuItem SetIcon(int iconRes);
        IMenuItem SetActionView(View view);
    }

    class Menu : Java.Lang.Object, IContextMenu
    {
        internal readonly List<MenuItem> Items = new List<MenuItem>();
        internal bool SingleChoice;

        public IMenuItem FindItem(int id) => Find(id, false);

        internal MenuItem Find(int id, bool shownOnly) => Items.Where(i => i.Visible || !shownOnly)
            .Select(i => i.ItemId == id ? i : i.SubMenu?.Find(id, shownOnly)).FirstOrDefault(i => i != null);

        public void SetGroupVisible(int group, bool visible) => Items.Where(i => i.GroupId == group).ToList().ForEach(i => i.Visible = visible);

        internal string Describe(Resources resources) => string.Join(", ", Items.Where(i => i.Visible).Select(i => i.Describe(resources)));
    }

    class MenuItem : Java.Lang.Object, IMenuItem
    {
        internal Menu Owner, SubMenu;
        internal int GroupId, Icon;
        internal string Title;
        internal bool Enabled = true, Visible = true, Checked;

        public int ItemId { get; internal set; }
        public bool IsChecked => Checked;
        public View ActionView { get; private set; }

        public IMenuItem SetTitle(string title) { Title = title; return this; }
        public IMenuItem SetEnabled(bool enabled) { Enabled = enabled; return this; }
        public IMenuItem SetVisible(bool visible) { Visible = visible; return this; }
        public IMenuItem SetIcon(int iconRes) { Icon = iconRes; return this; }
        public IMenuItem SetActionView(View view) { ActionView = view; return this; }

        public IMenuItem SetChecked(bool @checked)
        {
            if (@checked && Owner.SingleChoice)
                Owner.Items.ForEach(i => i.Checked = false);
            Checked = @checked;
            return this;
        }

        internal string Describe(Resources resources) => $"{resources.Name("id", ItemId)} \"{Title}\"" + (Checked ? "*" : "")
            + (Icon != 0 ? $" [{Host.Art(resources, Icon)}]" : "") + (Enabled ? "" : " (disabled)")
            + (SubMenu != null ? " { " + SubMenu.Describe(resources) + " }" : "");
    }

    public class MenuInflater : Java.Lang.Object
    {
        readonly Context context;

        internal MenuInflater(Context context) { this.context = context; }

        public void Inflate(int menuRes, IMenu menu)
        {
            var resources = context.Resources;
            Fill((Menu)menu, resources.Xml("menu", resources.Name("menu", menuRes)), 0, resources);
        }

        static void Fill(Menu menu, XElement xml, int group, Resources resources)
        {
            foreach (var element in xml.Elements())
                if (element.Name.LocalName == "group")
                    Fill(menu, element, resources.Reference(element.Attr("id")), resources);
                else
                {
                    var item = new MenuItem
                    {
                        Owner = menu,
                        ItemId = resources.Reference(element.Attr("id")),
                        GroupId = group,
                        Title = resources.Text(element.Attr("title")),
                        Icon = element.Attr("icon") == null ? 0 : resources.Reference(element.Attr("icon")),
                        Visible = element.Attr("visible") != "false",
                        Enabled = element.Attr("enabled") != "false",
                        Checked = element.Attr("checked") == "true",
                    };
                    menu.Items.Add(item);
                    if (element.Elements().Any())
                        Fill(item.SubMenu = new Menu(), element.Elements().First(), 0, resources);
                }
        }
    }

    static class Inflater
    {
        static readonly Dictionary<string, Type> viewTypes = typeof(View).Assembly.GetTypes()
            .Where(t => typeof(View).IsAssignableFrom(t)).GroupBy(t => t.Name).ToDictionary(g => g.Key, g => g.First());

        internal static string Attr(this XElement xml, string name) => xml.Attributes().FirstOrDefault(a => a.Name.LocalName == name)?.Value;

        internal static View Inflate(Context context, int layoutRes) =>
            Build(context, context.Resources.Xml("layout", context.Resources.Name("layout", layoutRes)));

        static View Build(Context context, XElement xml)
        {
            var name = xml.Name.LocalName.Split('.').Last();
            var view = viewTypes.TryGetValue(name, out var type) ? (View)Activator.CreateInstance(type, context)
                : throw new InvalidOperationException($"Binary XML: Error inflating class {xml.Name.LocalName}");
            view.Apply(xml, context.Resources);
            foreach (var child in xml.Elements())
                ((ViewGroup)view).AddView(Build(context, child));
            return view;
        }
    }

    public class ContextThemeWrapper : ContextWrapper
    {
        /// <summary>
        /// The theme id is only stored in this stub, unlike Android, which applies the theme to the
        /// resources and styles seen through this context.
        /// </summary>
        public ContextThemeWrapper(Context @base, int themeResId) : base(@base) { ThemeResId = themeResId; }

        internal int ThemeResId { get; }
    }

    public class Window : Java.Lang.Object
    {
        internal GravityFlags Gravity;

        public void SetGravity(GravityFlags gravity) => Gravity = gravity;
    }
}

namespace Android.Views.InputMethods
{
    public enum ShowFlags { Forced = 2 }

    public enum HideSoftInputFlags { None = 0 }

    public class InputMethodManager : Java.Lang.Object
    {
        internal bool Shown;

        /// <summary>
        /// Both flag arguments are ignored and the stored state simply flips, unlike Android, which
        /// uses the flags to decide how the keyboard is shown or hidden.
        /// </summary>
        public void ToggleSoftInput(ShowFlags showFlags, HideSoftInputFlags hideFlags) => Shown = !Shown;

        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags)
        {
            var wasShown = Shown;
            Shown = false;
            return wasShown;
        }
    }
}
