// Stand-in for the phone's screen and touch under Xamarin.Forms (no Xamarin API): the console host and tests see the shown page as text,
// answer alerts and the photo picker, type into fields, tap views, pull a list to refresh and press back.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public class FormsHostException : Exception
    {
        public FormsHostException(string message) : base(message) { }
    }

    public static class FormsHost
    {
        public class Dialog
        {
            public string Title { get; internal set; }
            public string Message { get; internal set; }
            public string[] Buttons { get; internal set; }
            public bool IsPhotoPicker { get; internal set; }
            internal Action<string> Answer;
        }

        static readonly List<Dialog> dialogs = new List<Dialog>();

        public static IReadOnlyList<Dialog> Dialogs => dialogs;

        internal static void Clear() => dialogs.Clear();

        internal static Task<string> Ask(string title, string message, params string[] buttons)
        {
            var answer = new TaskCompletionSource<string>();
            dialogs.Add(new Dialog { Title = title, Message = message, Buttons = buttons.Where(b => b != null).ToArray(), Answer = answer.SetResult });
            return answer.Task;
        }

        internal static Task<string> AskPhoto()
        {
            var answer = new TaskCompletionSource<string>();
            dialogs.Add(new Dialog { Title = "Pick a photo", Message = "a file path", Buttons = new string[0], IsPhotoPicker = true, Answer = answer.SetResult });
            return answer.Task;
        }

        public static Page CurrentPage
        {
            get
            {
                var app = Application.Current;
                var page = app?.Modals.LastOrDefault() ?? app?.MainPage;
                while (true)
                {
                    if (page is NavigationPage n) page = n.CurrentPage;
                    else if (page is CarouselPage c) page = c.CurrentPage;
                    else return page;
                }
            }
        }

        public static void Answer(string button)
        {
            var top = dialogs.LastOrDefault();
            if (top == null || top.IsPhotoPicker || !top.Buttons.Contains(button))
                throw new FormsHostException($"no dialog with the button '{button}'");
            dialogs.Remove(top);
            top.Answer(button);
        }

        public static void Pick(string path)
        {
            var top = dialogs.LastOrDefault();
            if (top == null || !top.IsPhotoPicker) throw new FormsHostException("no photo picker is open");
            dialogs.Remove(top);
            top.Answer(path);
        }

        public static void Type(string field, string text)
        {
            var input = Find(field) as InputView ?? throw new FormsHostException($"'{field}' is no text field");
            input.Focus();
            input.Text = text;
            input.Unfocus();
        }

        public static void Tap(string target)
        {
            for (Element e = Find(target); e != null; e = e.Parent)
            {
                if (e is Button b) { b.SendClicked(); return; }
                if (e is CheckBox c) { c.IsChecked = !c.IsChecked; return; }
                if (e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer t) { t.SendTapped(v); return; }
                if (e is Cell cell && cell.Parent is ListView list) { list.TapItem(cell.BindingContext); return; }
            }
            throw new FormsHostException($"'{target}' does not answer a tap");
        }

        public static void Refresh()
        {
            Blocked();
            var list = Shown(CurrentPage).OfType<ListView>().FirstOrDefault(l => l.IsPullToRefreshEnabled)
                ?? throw new FormsHostException("no list to refresh");
            list.PullToRefresh();
        }

        public static void Back()
        {
            Blocked();
            if (Application.Current.Modals.Count > 0)
            {
                CurrentPage.Navigation.PopModalAsync();
                return;
            }
            for (Element e = CurrentPage; e != null; e = e.Parent)
            {
                if (e is NavigationPage n) { n.Navigation.PopAsync(); return; }
            }
        }

        static void Blocked()
        {
            if (dialogs.Count > 0) throw new FormsHostException($"a dialog is open: {dialogs.Last().Title}");
        }

        static View Find(string target)
        {
            Blocked();
            var found = Shown(CurrentPage).OfType<View>().FirstOrDefault(v => v.StyleId == target || Text(v) == target || (v as InputView)?.Placeholder == target)
                ?? throw new FormsHostException($"nothing shown is '{target}'");
            if (!found.IsEnabled) throw new FormsHostException($"'{target}' is disabled");
            return found;
        }

        static IEnumerable<Element> Shown(Element e)
        {
            if (e is VisualElement v && !v.IsVisible) yield break;
            yield return e;
            foreach (var child in e.LogicalChildren.SelectMany(Shown)) yield return child;
        }

        static string Text(View v) => v switch
        {
            Label l => l.Text,
            Button b => b.Text ?? b.ImageSource?.ToString(),
            InputView i => i.Text,
            Image i => i.Source?.ToString(),
            _ => null
        };

        public static string Screen()
        {
            var page = CurrentPage;
            var sb = new StringBuilder();
            if (page == null) return "(no page)\n";
            var titles = new List<string>();
            for (Element e = page; e is Page p; e = e.Parent) if (!string.IsNullOrEmpty(p.Title)) titles.Insert(0, p.Title);
            sb.AppendLine("== " + string.Join(" > ", titles) + " ==");
            foreach (var e in Shown(page))
            {
                var line = Describe(e);
                if (line == null) continue;
                var depth = 0;
                for (var p = e.Parent; p != null; p = p.Parent) if (p is Cell) depth++;
                if (e is View v && v.LayoutBounds is Rectangle r) line += $" @{r.X},{r.Y} {r.Width}x{r.Height}";
                sb.Append(new string(' ', 2 * depth)).AppendLine(line);
            }
            foreach (var d in dialogs)
            {
                sb.AppendLine(d.IsPhotoPicker ? "[photo picker: give a file path]" : $"[{d.Title}: {d.Message}] " + string.Join(" ", d.Buttons.Select(b => "<" + b + ">")));
            }
            return sb.ToString();
        }

        static string Describe(Element e)
        {
            var name = string.IsNullOrEmpty(e.StyleId) ? "" : " #" + e.StyleId;
            var off = e is VisualElement { IsEnabled: false } ? " (disabled)" : "";
            switch (e)
            {
                case Label l: return $"Label{name} \"{l.Text}\"";
                case Button b: return $"Button{name} [{b.Text}]{(b.ImageSource != null ? " " + b.ImageSource : "")}{off}";
                case InputView i:
                    var text = i is Entry { IsPassword: true } ? new string('*', i.Text?.Length ?? 0) : i.Text;
                    return $"{e.GetType().Name}{name} \"{text}\" ({i.Placeholder}){off}";
                case CheckBox c: return $"CheckBox{name} [{(c.IsChecked ? "x" : " ")}]{off}";
                case Image i: return $"Image{name} {i.Source}";
                case ActivityIndicator a: return a.IsRunning ? "(busy)" : null;
                case WebView w: return $"WebView{name} {w.Source}";
                case ListView l: return $"List{name}{(l.IsRefreshing ? " (refreshing)" : "")}";
                case Cell _: return "-";
                default: return null;
            }
        }
    }
}
