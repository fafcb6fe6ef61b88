/*
 * Drives an Android ExpandableListView from a dictionary of Header keys, each with its list of
 * Command children. Group and child positions are mapped onto the dictionary by enumeration index,
 * and every row is a TextView with a left icon and a right status icon. Selection and expansion
 * live as flags on the Header and Command objects themselves, so the query members and edit
 * methods work on the same dictionary the view shows. Edits only change the data; ExpandAllOnLast
 * reapplies the stored expansion flags and calls NotifyDataSetChanged to refresh the view.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Views;
using Android.Widget;

namespace App6
{
    public class ExpandableListAdapter : BaseExpandableListAdapter
    {
        private readonly Activity context;
        private readonly Dictionary<Header, List<Command>> dictionary;
        private readonly ExpandableListView listView;

        public ExpandableListAdapter(Activity context, Dictionary<Header, List<Command>> dictionary, ExpandableListView listView)
        {
            this.context = context;
            this.dictionary = dictionary;
            this.listView = listView;
        }

        public override int GroupCount => dictionary.Count;

        /// <summary>
        /// Positions rely on Keys and Values enumerating in the same order, which Dictionary
        /// guarantees; each ElementAt call walks the collection from the start.
        /// </summary>
        public override int GetChildrenCount(int groupPosition) => dictionary.Values.ElementAt(groupPosition).Count;

        /// <summary>
        /// A new wrapper is made on each call, because the base adapter must return a
        /// Java.Lang.Object.
        /// </summary>
        public override Java.Lang.Object GetGroup(int groupPosition) => new JavaHolder(dictionary.Keys.ElementAt(groupPosition));

        public override Java.Lang.Object GetChild(int groupPosition, int childPosition) => new JavaHolder(dictionary.Values.ElementAt(groupPosition)[childPosition]);

        public override View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent)
        {
            var header = dictionary.Keys.ElementAt(groupPosition);
            return Row(convertView, header.Name, header.Image, header.ImageState, header.Selected);
        }

        public override View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent)
        {
            var command = dictionary.Values.ElementAt(groupPosition)[childPosition];
            // A child whose publisher has replied shows no right-hand icon, since a resource id of
            // 0 means no drawable.
            var imageState = command.Publisher?.Status == MsgStatus.Replied ? 0 : command.ImageState;
            return Row(convertView, command.Name, command.Image, imageState, command.Selected);
        }

        private View Row(View convertView, string name, int image, int imageState, bool selected)
        {
            // A recycled view is reused only if it is a TextView; anything else is replaced by a
            // new one.
            var row = convertView as TextView ?? new TextView(context);
            row.Text = name;
            // The arguments are the left, top, right and bottom drawables: the item icon goes on
            // the left and the state icon on the right.
            row.SetCompoundDrawablesWithIntrinsicBounds(image, 0, imageState, 0);
            row.Selected = selected;
            return row;
        }

        /// <summary>
        /// The flag is stored so that ExpandAllOnLast can restore this state after the data
        /// changes.
        /// </summary>
        public override void OnGroupExpanded(int groupPosition) => dictionary.Keys.ElementAt(groupPosition).Expanded = true;

        public override void OnGroupCollapsed(int groupPosition) => dictionary.Keys.ElementAt(groupPosition).Expanded = false;

        /// <summary>
        /// Children are searched in group order, so the first selected child found wins.
        /// </summary>
        public Command SelectedChild => dictionary.Values.SelectMany(c => c).FirstOrDefault(c => c.Selected);

        /// <summary>
        /// A group that holds a selected child comes first. If none does, the default pair has a
        /// null Key, and a header that is itself selected is used instead.
        /// </summary>
        public Header GroupOfSelectedItem => dictionary.FirstOrDefault(g => g.Value.Any(c => c.Selected)).Key ?? dictionary.Keys.FirstOrDefault(h => h.Selected);

        public bool IsNoSelect => GroupOfSelectedItem == null;

        public bool IsSelectedChild => SelectedChild != null;

        /// <summary>
        /// True when nothing is selected or when the chosen group has no children.
        /// </summary>
        public bool IsSelectedGroupEmpty => GroupOfSelectedItem == null || dictionary[GroupOfSelectedItem].Count == 0;

        public void UnselectAll()
        {
            foreach (var group in dictionary)
            {
                group.Key.Selected = false;
                group.Value.ForEach(c => c.Selected = false);
            }
        }

        /// <summary>
        /// Removes selected children in every group, but headers always remain.
        /// </summary>
        public void RemoveSelectedChild()
        {
            foreach (var children in dictionary.Values)
                children.RemoveAll(c => c.Selected);
        }

        /// <summary>
        /// Only the children are cleared; the header stays in place with its flags.
        /// </summary>
        public void ClearGroup()
        {
            if (GroupOfSelectedItem != null)
                dictionary[GroupOfSelectedItem].Clear();
        }

        /// <summary>
        /// Reapplies each header's Expanded flag to the view by position, then notifies the view so
        /// changed rows are redrawn.
        /// </summary>
        public void ExpandAllOnLast()
        {
            for (int i = 0; i < GroupCount; i++)
            {
                if (dictionary.Keys.ElementAt(i).Expanded)
                    listView.ExpandGroup(i);
                else
                    listView.CollapseGroup(i);
            }
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Wraps any .NET object so it can pass through the Java-typed adapter calls.
        /// </summary>
        private class JavaHolder : Java.Lang.Object
        {
            public JavaHolder(object obj) { Obj = obj; }

            public object Obj { get; }
        }
    }
}
