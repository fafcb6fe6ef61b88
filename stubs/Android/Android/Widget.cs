// Stand-in for Mono.Android's Android.Widget: text views, layouts, the flipper, lists with their expandable adapter, toasts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using AndroidHost;

namespace Android.Widget
{
    public class TextView : View
    {
        string text = "";
        internal int[] Drawables = new int[4];
        internal Color TextColor, LinkTextColor;
        internal float TextSize;
        internal int MinWidth, Height;
        internal bool SingleLine;
        internal TypefaceStyle Style;

        public TextView(Context context) : base(context) { }

        public string Text
        {
            get => text;
            set
            {
                text = value ?? "";
                TextChanged?.Invoke(this, new TextChangedEventArgs(text));
            }
        }

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public InputTypes InputType { get; set; }
        public GravityFlags Gravity { get; set; }
        public IMovementMethod MovementMethod { get; set; }

        public void SetRawInputType(InputTypes type) => InputType = type;
        public void SetSingleLine(bool singleLine) => SingleLine = singleLine;
        public void SetMinWidth(int minPixels) => MinWidth = minPixels;
        public void SetHeight(int pixels) => Height = pixels;
        /// <summary>
        /// The typeface argument is ignored and only the style is kept, unlike Android, which
        /// switches the text to that typeface.
        /// </summary>
        public void SetTypeface(Typeface tf, TypefaceStyle style) => Style = style;
        public void SetTextColor(Color color) => TextColor = color;
        public void SetLinkTextColor(Color color) => LinkTextColor = color;
        /// <summary>
        /// The unit is ignored and the size is stored as given, unlike Android, which converts the
        /// size by its unit before using it.
        /// </summary>
        public void SetTextSize(ComplexUnitType unit, float size) => TextSize = size;
        /// <summary>
        /// Any spans are lost because only the plain string is kept, unlike Android, which keeps
        /// the styling and links of the spanned text.
        /// </summary>
        public void SetText(ISpanned text, BufferType type) => Text = text.ToString();
        public void SetCompoundDrawablesWithIntrinsicBounds(int left, int top, int right, int bottom) => Drawables = new[] { left, top, right, bottom };

        internal override void Apply(XElement xml, Resources resources)
        {
            base.Apply(xml, resources);
            text = resources.Text(xml.Attr("text")) ?? "";
        }

        internal override string Describe() => (Drawables[0] != 0 ? $"[{Host.Art(Context.Resources, Drawables[0])}] " : "") + Host.Short(Text)
            + (Drawables[2] != 0 ? $" [{Host.Art(Context.Resources, Drawables[2])}]" : "") + (Selected ? " *selected*" : "") + (Enabled ? "" : " (disabled)");

        public enum BufferType { Normal, Spannable, Editable }
    }

    public class EditText : TextView
    {
        internal int SelectionStart;

        public EditText(Context context) : base(context) { InputType = InputTypes.ClassText; }

        public void SetSelection(int index) => SelectionStart = index;

        internal override string Describe() => base.Describe() + (InputType == InputTypes.Null ? "" : " (editable)");
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }

        internal override string Describe() => "(working...)";
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
    }

    public class ViewFlipper : ViewGroup
    {
        public ViewFlipper(Context context) : base(context) { }

        public int DisplayedChild { get; set; }

        internal override bool Shows(View child) => IsShown && Children.IndexOf(child) == DisplayedChild;
    }

    public class AdapterView : ViewGroup
    {
        public AdapterView(Context context) : base(context) { }

        public class ItemLongClickEventArgs : EventArgs
        {
            public ItemLongClickEventArgs(int position) { Position = position; }
            public int Position { get; }
        }
    }

    public class ListView : AdapterView
    {
        public ListView(Context context) : base(context) { }

        public event EventHandler<ItemLongClickEventArgs> ItemLongClick;

        internal bool PerformItemLongClick(int position)
        {
            ItemLongClick?.Invoke(this, new ItemLongClickEventArgs(position));
            return ItemLongClick != null;
        }
    }

    public interface IExpandableListAdapter
    {
        int GroupCount { get; }
        int GetChildrenCount(int groupPosition);
        Java.Lang.Object GetGroup(int groupPosition);
        Java.Lang.Object GetChild(int groupPosition, int childPosition);
        View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent);
        View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent);
        void OnGroupExpanded(int groupPosition);
        void OnGroupCollapsed(int groupPosition);
    }

    public abstract class BaseExpandableListAdapter : Java.Lang.Object, IExpandableListAdapter
    {
        internal event Action Changed;

        public abstract int GroupCount { get; }
        public abstract int GetChildrenCount(int groupPosition);
        public abstract Java.Lang.Object GetGroup(int groupPosition);
        public abstract Java.Lang.Object GetChild(int groupPosition, int childPosition);
        public abstract View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent);
        public abstract View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent);
        public virtual void OnGroupExpanded(int groupPosition) { }
        public virtual void OnGroupCollapsed(int groupPosition) { }

        public void NotifyDataSetChanged() => Changed?.Invoke();
    }

    public class ExpandableListView : ListView
    {
        readonly HashSet<int> expanded = new HashSet<int>();
        readonly List<(int Group, int Child, View Row)> rows = new List<(int, int, View)>();
        IOnChildClickListener onChildClick;
        IOnGroupClickListener onGroupClick;

        public ExpandableListView(Context context) : base(context) { }

        public IExpandableListAdapter ExpandableListAdapter { get; private set; }

        public void SetAdapter(IExpandableListAdapter adapter)
        {
            if (ExpandableListAdapter is BaseExpandableListAdapter old)
                old.Changed -= InvalidateViews;
            ExpandableListAdapter = adapter;
            if (adapter is BaseExpandableListAdapter changing)
                changing.Changed += InvalidateViews;
            expanded.Clear();
            InvalidateViews();
        }

        public void SetOnChildClickListener(IOnChildClickListener listener) => onChildClick = listener;
        public void SetOnGroupClickListener(IOnGroupClickListener listener) => onGroupClick = listener;
        public bool IsGroupExpanded(int groupPosition) => expanded.Contains(groupPosition);

        public bool ExpandGroup(int groupPosition)
        {
            if (!expanded.Add(groupPosition))
                return false;
            ExpandableListAdapter.OnGroupExpanded(groupPosition);
            InvalidateViews();
            return true;
        }

        public bool CollapseGroup(int groupPosition)
        {
            if (!expanded.Remove(groupPosition))
                return false;
            ExpandableListAdapter.OnGroupCollapsed(groupPosition);
            InvalidateViews();
            return true;
        }

        public void InvalidateViews()
        {
            rows.Clear();
            var adapter = ExpandableListAdapter;
            for (int g = 0; g < (adapter?.GroupCount ?? 0); g++)
            {
                rows.Add((g, -1, adapter.GetGroupView(g, IsGroupExpanded(g), null, this)));
                var count = IsGroupExpanded(g) ? adapter.GetChildrenCount(g) : 0;
                for (int c = 0; c < count; c++)
                    rows.Add((g, c, adapter.GetChildView(g, c, c == count - 1, null, this)));
            }
        }

        internal string ClickRow(string position)
        {
            var numbers = position.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(p => int.TryParse(p, out var n) ? n : -2).ToArray();
            var row = rows.FirstOrDefault(r => numbers.Length > 0 && r.Group == numbers[0] && r.Child == (numbers.Length > 1 ? numbers[1] : -1));
            if (row.Row == null)
                return $"The list shows no row '{position}' (give GROUP or GROUP CHILD).";
            // Child and group positions are passed as the ids here, unlike Android, which passes
            // the ids given by the adapter's GetChildId and GetGroupId.
            if (row.Child >= 0)
                onChildClick?.OnChildClick(this, row.Row, row.Group, row.Child, row.Child);
            else if (onGroupClick?.OnGroupClick(this, row.Row, row.Group, row.Group) != true && !CollapseGroup(row.Group))
                ExpandGroup(row.Group);
            return null;
        }

        internal override string Describe() => rows.Count == 0 ? "(empty list)" : string.Concat(rows.Select(r =>
            $"\n    {(r.Child < 0 ? (IsGroupExpanded(r.Group) ? "v " : "> ") + r.Group : "    " + r.Group + " " + r.Child)}: {r.Row.Describe()}"));

        public interface IOnChildClickListener
        {
            bool OnChildClick(ExpandableListView parent, View clickedView, int groupPosition, int childPosition, long id);
        }

        public interface IOnGroupClickListener
        {
            bool OnGroupClick(ExpandableListView parent, View clickedView, int groupPosition, long id);
        }
    }

    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast : Java.Lang.Object
    {
        readonly Context context;
        readonly string text;

        Toast(Context context, string text)
        {
            this.context = context;
            this.text = text;
        }

        /// <summary>
        /// The duration is ignored in this stub, unlike Android, which uses it to decide how long
        /// the toast stays on screen.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(context, text);

        public void Show() => context.Host.Say("Toast: " + text);
    }
}
