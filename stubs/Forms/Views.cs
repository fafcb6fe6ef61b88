// Stand-in for Xamarin.Forms layouts and views: they keep their state and raise their events; FormsHost shows and drives them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;

namespace Xamarin.Forms
{
    class ElementList<T> : ObservableCollection<T>, Grid.IGridList<T> where T : View
    {
        readonly Element owner;
        public ElementList(Element owner) { this.owner = owner; }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            item.Parent = owner;
        }

        protected override void RemoveItem(int index)
        {
            this[index].Parent = null;
            base.RemoveItem(index);
        }

        public void Add(View view, int left, int top)
        {
            view.Column = left;
            view.Row = top;
            Add((T)view);
        }
    }

    public abstract class Layout : View
    {
        public Thickness Padding { get; set; }
    }

    [ContentProperty("Children")]
    public abstract class Layout<T> : Layout where T : View
    {
        readonly ElementList<T> children;
        protected Layout() { children = new ElementList<T>(this); }
        public IList<T> Children => children;
        internal override IEnumerable<Element> LogicalChildren => children;
    }

    public class StackLayout : Layout<View>
    {
        public StackOrientation Orientation { get; set; }
    }

    public class AbsoluteLayout : Layout<View>
    {
        /// <summary>
        /// No layout pass runs in this stub, so views are never measured or placed; the bounds are
        /// only kept so that FormsHost can print them.
        /// </summary>
        public static void SetLayoutBounds(BindableObject bindable, Rectangle bounds) => ((View)bindable).LayoutBounds = bounds;
    }

    [ContentProperty("Children")]
    public class Grid : Layout
    {
        public interface IGridList<T> : IList<T> where T : View
        {
            void Add(View view, int left, int top);
        }

        readonly ElementList<View> children;
        public Grid() { children = new ElementList<View>(this); }
        public IGridList<View> Children => children;
        public IList<RowDefinition> RowDefinitions { get; set; } = new List<RowDefinition>();
        public IList<ColumnDefinition> ColumnDefinitions { get; set; } = new List<ColumnDefinition>();
        internal override IEnumerable<Element> LogicalChildren => children;

        public static void SetRow(BindableObject bindable, int value) => ((View)bindable).Row = value;
        public static void SetColumn(BindableObject bindable, int value) => ((View)bindable).Column = value;
        public static void SetRowSpan(BindableObject bindable, int value) => ((View)bindable).RowSpan = value;
        public static void SetColumnSpan(BindableObject bindable, int value) => ((View)bindable).ColumnSpan = value;
    }

    [ContentProperty("Content")]
    public class ContentView : Layout
    {
        View content;
        public View Content
        {
            get => content;
            set { content = value; if (value != null) value.Parent = this; }
        }
        internal override IEnumerable<Element> LogicalChildren => content == null ? Array.Empty<Element>() : new Element[] { content };
    }

    public class Frame : ContentView
    {
        public bool HasShadow { get; set; } = true;
        public float CornerRadius { get; set; } = -1;
    }

    public class ScrollView : ContentView
    {
    }

    public class Label : View
    {
        public string Text { get; set; }
        public Color TextColor { get; set; } = Color.Default;
        public double FontSize { get; set; } = Device.GetNamedSize(NamedSize.Default, typeof(Label));
        public FontAttributes FontAttributes { get; set; }
        public TextDecorations TextDecorations { get; set; }
        public TextAlignment HorizontalTextAlignment { get; set; }
        public TextAlignment VerticalTextAlignment { get; set; }
    }

    public class Button : View
    {
        public sealed class ButtonContentLayout
        {
            /// <summary>
            /// Only Top exists here; Xamarin.Forms also has Left, Right and Bottom.
            /// </summary>
            public enum ImagePosition { Top }
            public ButtonContentLayout(ImagePosition position, double spacing) { Position = position; Spacing = spacing; }
            public ImagePosition Position { get; }
            public double Spacing { get; }
        }

        public string Text { get; set; }
        public Color TextColor { get; set; } = Color.Default;
        public double FontSize { get; set; } = Device.GetNamedSize(NamedSize.Default, typeof(Button));
        public int CornerRadius { get; set; } = -1;
        public ImageSource ImageSource { get; set; }
        public FileImageSource Image
        {
            get => ImageSource as FileImageSource;
            set => ImageSource = value;
        }
        public ButtonContentLayout ContentLayout { get; set; }
        public event EventHandler Clicked;

        public void SendClicked() => Clicked?.Invoke(this, EventArgs.Empty);
    }

    public class InputView : View
    {
        string text;
        public string Text
        {
            get => text;
            set
            {
                var old = text;
                text = value;
                if (old != value) TextChanged?.Invoke(this, new TextChangedEventArgs(old, value));
            }
        }
        public string Placeholder { get; set; }
        public Color PlaceholderColor { get; set; } = Color.Default;
        public Color TextColor { get; set; } = Color.Default;
        public double FontSize { get; set; } = Device.GetNamedSize(NamedSize.Default, typeof(InputView));
        public Keyboard Keyboard { get; set; } = Keyboard.Default;
        public event EventHandler<TextChangedEventArgs> TextChanged;
    }

    public class Entry : InputView
    {
        public bool IsPassword { get; set; }
    }

    public class Editor : InputView
    {
    }

    public class CheckBox : View
    {
        bool isChecked;
        public bool IsChecked
        {
            get => isChecked;
            set
            {
                if (isChecked == value) return;
                isChecked = value;
                CheckedChanged?.Invoke(this, new CheckedChangedEventArgs(value));
            }
        }
        public event EventHandler<CheckedChangedEventArgs> CheckedChanged;
    }

    public class Image : View
    {
        public ImageSource Source { get; set; }
        public Aspect Aspect { get; set; }
    }

    public class ActivityIndicator : View
    {
        public bool IsRunning { get; set; }
        public Color Color { get; set; } = Color.Default;
    }

    public abstract class WebViewSource
    {
        public static implicit operator WebViewSource(string url) => new UrlWebViewSource { Url = url };
    }

    public class UrlWebViewSource : WebViewSource
    {
        public string Url { get; set; }
        public override string ToString() => Url;
    }

    public class WebView : View
    {
        public WebViewSource Source { get; set; }
    }

    public interface IGestureRecognizer
    {
    }

    public class TapGestureRecognizer : Element, IGestureRecognizer
    {
        public ICommand Command { get; set; }
        public object CommandParameter { get; set; }
        public event EventHandler Tapped;

        /// <summary>
        /// The command runs without a CanExecute check, and Tapped gets EventArgs.Empty;
        /// Xamarin.Forms runs the command only when CanExecute allows it and passes TappedEventArgs
        /// that carry the CommandParameter.
        /// </summary>
        internal void SendTapped(View sender)
        {
            Command?.Execute(CommandParameter);
            Tapped?.Invoke(sender, EventArgs.Empty);
        }
    }

    public class DataTemplate
    {
        readonly Func<object> loadTemplate;
        public DataTemplate(Func<object> loadTemplate) { this.loadTemplate = loadTemplate; }
        public object CreateContent() => loadTemplate();
    }

    public abstract class Cell : Element
    {
    }

    [ContentProperty("View")]
    public class ViewCell : Cell
    {
        View view;
        public View View
        {
            get => view;
            set { view = value; value.Parent = this; }
        }
        internal override IEnumerable<Element> LogicalChildren => view == null ? Array.Empty<Element>() : new Element[] { view };
    }

    public class ListView : View
    {
        IEnumerable itemsSource;
        DataTemplate itemTemplate;
        object selectedItem;
        internal List<Cell> Cells = new List<Cell>();

        public IEnumerable ItemsSource
        {
            get => itemsSource;
            set
            {
                if (ReferenceEquals(itemsSource, value)) return;
                if (itemsSource is INotifyCollectionChanged old) old.CollectionChanged -= OnItemsChanged;
                itemsSource = value;
                if (value is INotifyCollectionChanged now) now.CollectionChanged += OnItemsChanged;
                MakeCells();
            }
        }

        public DataTemplate ItemTemplate
        {
            get => itemTemplate;
            set { itemTemplate = value; MakeCells(); }
        }

        public object SelectedItem
        {
            get => selectedItem;
            set
            {
                if (Equals(selectedItem, value)) return;
                selectedItem = value;
                ItemSelected?.Invoke(this, new SelectedItemChangedEventArgs(value, IndexOf(value)));
            }
        }

        public bool HasUnevenRows { get; set; }
        public bool IsPullToRefreshEnabled { get; set; }
        public bool IsRefreshing { get; set; }
        public ICommand RefreshCommand { get; set; }
        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;
        public event EventHandler<ItemTappedEventArgs> ItemTapped;
        internal override IEnumerable<Element> LogicalChildren => Cells;

        void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => MakeCells();

        int IndexOf(object item) => itemsSource?.Cast<object>().ToList().IndexOf(item) ?? -1;

        /// <summary>
        /// Any change to the items, even a single added row, discards every cell and builds new
        /// ones from the template, so cells keep no state across changes; Xamarin.Forms updates
        /// only the rows that changed.
        /// </summary>
        void MakeCells()
        {
            Cells = new List<Cell>();
            if (itemsSource == null || itemTemplate == null) return;
            foreach (var item in itemsSource.Cast<object>().ToList())
            {
                var cell = (Cell)itemTemplate.CreateContent();
                cell.BindingContext = item;
                cell.Parent = this;
                Cells.Add(cell);
            }
        }

        // A tap on a row selects its item, then reports the tap, as Xamarin.Forms does.
        internal void TapItem(object item)
        {
            SelectedItem = item;
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(null, item, IndexOf(item)));
        }

        /// <summary>
        /// Only RefreshCommand runs; this stub has no Refreshing event, unlike Xamarin.Forms
        /// ListView.
        /// </summary>
        internal void PullToRefresh()
        {
            IsRefreshing = true;
            RefreshCommand?.Execute(null);
        }
    }
}
