// Stand-in for Xamarin.Forms pages, Application and navigation; alerts wait for an answer given through FormsHost.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public class Application : Element
    {
        Page mainPage;
        internal readonly List<Page> Modals = new List<Page>();

        public Application()
        {
            Current = this;
            FormsHost.Clear();
        }

        public static Application Current { get; set; }

        public Page MainPage
        {
            get => mainPage;
            set
            {
                mainPage = value;
                Modals.Clear();
                value.Parent = this;
                value.SendAppearing();
            }
        }
    }

    public class Page : VisualElement
    {
        INavigation navigation;
        public string Title { get; set; }
        public Thickness Padding { get; set; }
        public INavigation Navigation => navigation ??= new NavigationProxy(this);

        protected virtual void OnAppearing() { }

        /// <summary>
        /// Only OnAppearing runs here: there is no Appearing event and no OnDisappearing, so a page
        /// that is covered or popped is not told.
        /// </summary>
        internal virtual void SendAppearing() => OnAppearing();

        public Task DisplayAlert(string title, string message, string cancel) =>
            FormsHost.Ask(title, message, cancel);

        public async Task<bool> DisplayAlert(string title, string message, string accept, string cancel) =>
            await FormsHost.Ask(title, message, accept, cancel) == accept;
    }

    [ContentProperty("Content")]
    public class ContentPage : Page
    {
        View content;
        public View Content
        {
            get => content;
            set { content = value; if (value != null) value.Parent = this; }
        }
        internal override IEnumerable<Element> LogicalChildren => content == null ? Array.Empty<Element>() : new Element[] { content };
    }

    [ContentProperty("Children")]
    public class CarouselPage : Page
    {
        readonly List<ContentPage> children = new List<ContentPage>();
        ContentPage currentPage;

        public CarouselPage() { Children = new PageList(this); }

        public IList<ContentPage> Children { get; }

        public ContentPage CurrentPage
        {
            get => currentPage;
            // Setting the page runs its OnAppearing; there is no CurrentPageChanged event here,
            // unlike Xamarin.Forms.
            set { currentPage = value; value.SendAppearing(); }
        }

        internal override IEnumerable<Element> LogicalChildren => Children;
        internal override void SendAppearing() { OnAppearing(); currentPage?.SendAppearing(); }

        class PageList : System.Collections.ObjectModel.Collection<ContentPage>
        {
            readonly CarouselPage owner;
            public PageList(CarouselPage owner) { this.owner = owner; }

            protected override void InsertItem(int index, ContentPage item)
            {
                base.InsertItem(index, item);
                item.Parent = owner;
                owner.currentPage ??= item;
            }
        }
    }

    public class NavigationPage : Page
    {
        internal readonly List<Page> Stack = new List<Page>();

        public NavigationPage(Page root) { Push(root); }

        public Page CurrentPage => Stack[Stack.Count - 1];
        public Page RootPage => Stack[0];
        internal override IEnumerable<Element> LogicalChildren => Stack;
        internal override void SendAppearing() { OnAppearing(); CurrentPage.SendAppearing(); }

        internal void Push(Page page)
        {
            Stack.Add(page);
            page.Parent = this;
        }
    }

    public interface INavigation
    {
        IReadOnlyList<Page> NavigationStack { get; }
        IReadOnlyList<Page> ModalStack { get; }
        Task PushAsync(Page page);
        Task<Page> PopAsync();
        Task PushModalAsync(Page page);
        Task<Page> PopModalAsync();
    }

    // A page's Navigation: pushes and pops on the NavigationPage that holds it; modal pages belong to the Application.
    class NavigationProxy : INavigation
    {
        readonly Page page;
        public NavigationProxy(Page page) { this.page = page; }

        NavigationPage Holder()
        {
            for (Element e = page; e != null; e = e.Parent)
            {
                if (e is NavigationPage n) return n;
            }
            throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");
        }

        public IReadOnlyList<Page> NavigationStack => Holder().Stack;
        public IReadOnlyList<Page> ModalStack => Application.Current.Modals;

        public Task PushAsync(Page page)
        {
            Holder().Push(page);
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync()
        {
            var holder = Holder();
            if (holder.Stack.Count < 2) return Task.FromResult<Page>(null);
            var top = holder.CurrentPage;
            holder.Stack.Remove(top);
            holder.CurrentPage.SendAppearing();
            return Task.FromResult(top);
        }

        public Task PushModalAsync(Page page)
        {
            Application.Current.Modals.Add(page);
            page.Parent = Application.Current;
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public Task<Page> PopModalAsync()
        {
            var modals = Application.Current.Modals;
            var top = modals.Last();
            modals.Remove(top);
            (modals.LastOrDefault() ?? Application.Current.MainPage).SendAppearing();
            return Task.FromResult(top);
        }
    }
}
