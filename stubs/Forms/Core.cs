// Stand-in for Xamarin.Forms core: bindable elements, colours, sizes, images, commands, event args and DependencyService.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public class BindableObject
    {
        object bindingContext;
        bool contextSet;
        internal readonly Dictionary<string, string> Bindings = new Dictionary<string, string>();

        public object BindingContext
        {
            get => contextSet ? bindingContext : (this as Element)?.Parent?.BindingContext;
            set { bindingContext = value; contextSet = true; ApplyBindings(); }
        }

        /// <summary>
        /// Bindings are pushed only when BindingContext or Parent is set; a context that raises
        /// PropertyChanged does not update them here, unlike Xamarin.Forms.
        /// </summary>
        internal void ApplyBindings()
        {
            var context = BindingContext;
            if (context != null)
            {
                foreach (var b in Bindings)
                {
                    // A path is a single property name or "." for the context itself; a dotted or
                    // indexed path finds no property and gives null here, where Xamarin.Forms
                    // follows each step.
                    var value = b.Value == "." ? context : context.GetType().GetProperty(b.Value)?.GetValue(context);
                    Xaml.XamlLoader.Set(this, b.Key, value);
                }
            }
            if (this is Element e)
            {
                foreach (var child in e.LogicalChildren.ToList())
                {
                    if (!child.contextSet) child.ApplyBindings();
                }
            }
        }
    }

    public class Element : BindableObject
    {
        Element parent;
        public Guid Id { get; } = Guid.NewGuid();
        public string StyleId { get; set; }
        public string ClassId { get; set; }
        public Element Parent
        {
            get => parent;
            set { parent = value; ApplyBindings(); }
        }
        internal virtual IEnumerable<Element> LogicalChildren => Array.Empty<Element>();
    }

    public class VisualElement : Element
    {
        public bool IsVisible { get; set; } = true;
        public bool IsEnabled { get; set; } = true;
        public bool IsFocused { get; private set; }
        public Color BackgroundColor { get; set; } = Color.Default;
        public double WidthRequest { get; set; } = -1;
        public double HeightRequest { get; set; } = -1;
        public event EventHandler<FocusEventArgs> Focused;
        public event EventHandler<FocusEventArgs> Unfocused;

        /// <summary>
        /// Always takes focus and gives true, even when the element is disabled or already focused;
        /// in Xamarin.Forms the platform may refuse focus, and Focus then gives false.
        /// </summary>
        public bool Focus()
        {
            IsFocused = true;
            Focused?.Invoke(this, new FocusEventArgs(this, true));
            return true;
        }

        /// <summary>
        /// Raises Unfocused even when the element had no focus, which Xamarin.Forms skips.
        /// </summary>
        public void Unfocus()
        {
            IsFocused = false;
            Unfocused?.Invoke(this, new FocusEventArgs(this, false));
        }
    }

    public class View : VisualElement
    {
        internal int Row, Column, RowSpan = 1, ColumnSpan = 1;
        internal Rectangle? LayoutBounds;
        public Thickness Margin { get; set; }
        public LayoutOptions HorizontalOptions { get; set; } = LayoutOptions.Fill;
        public LayoutOptions VerticalOptions { get; set; } = LayoutOptions.Fill;
        public IList<IGestureRecognizer> GestureRecognizers { get; } = new List<IGestureRecognizer>();
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    public readonly record struct Color(double R, double G, double B, double A)
    {
        public Color(double r, double g, double b) : this(r, g, b, 1) { }

        public static readonly Color Default = new Color(-1, -1, -1, -1);
        public static readonly Color Black = FromHex("#000000");
        public static readonly Color Blue = FromHex("#0000FF");
        public static readonly Color Gainsboro = FromHex("#DCDCDC");
        public static readonly Color Gray = FromHex("#808080");
        public static readonly Color Green = FromHex("#008000");
        public static readonly Color LightGray = FromHex("#D3D3D3");
        public static readonly Color Silver = FromHex("#C0C0C0");
        public static readonly Color White = FromHex("#FFFFFF");

        public static Color FromRgb(int r, int g, int b) => new Color(r / 255.0, g / 255.0, b / 255.0);

        public static Color FromHex(string hex)
        {
            hex = hex.TrimStart('#');
            if (hex.Length == 3) hex = string.Concat(hex.Select(c => new string(c, 2)));
            var v = uint.Parse(hex, NumberStyles.HexNumber);
            var a = hex.Length == 8 ? (v >> 24) / 255.0 : 1;
            return new Color(((v >> 16) & 255) / 255.0, ((v >> 8) & 255) / 255.0, (v & 255) / 255.0, a);
        }

        /// <summary>
        /// Gives "#RRGGBB" without alpha, or "Default"; Xamarin.Forms gives a list of the A, R, G,
        /// B, hue, saturation and luminosity values instead.
        /// </summary>
        public override string ToString() =>
            this == Default ? "Default" : $"#{(int)Math.Round(R * 255):X2}{(int)Math.Round(G * 255):X2}{(int)Math.Round(B * 255):X2}";
    }

    public readonly record struct Thickness(double Left, double Top, double Right, double Bottom)
    {
        public Thickness(double uniform) : this(uniform, uniform, uniform, uniform) { }
        public Thickness(double horizontal, double vertical) : this(horizontal, vertical, horizontal, vertical) { }
    }

    public readonly record struct Rectangle(double X, double Y, double Width, double Height);

    public enum LayoutAlignment { Start, Center, End, Fill }

    public readonly record struct LayoutOptions(LayoutAlignment Alignment, bool Expands)
    {
        public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false);
        public static readonly LayoutOptions Fill = new LayoutOptions(LayoutAlignment.Fill, false);
        public static readonly LayoutOptions CenterAndExpand = new LayoutOptions(LayoutAlignment.Center, true);
        public static readonly LayoutOptions EndAndExpand = new LayoutOptions(LayoutAlignment.End, true);
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);
    }

    public enum GridUnitType { Absolute, Star, Auto }

    public readonly record struct GridLength(double Value, GridUnitType GridUnitType)
    {
        public GridLength(double value) : this(value, GridUnitType.Absolute) { }
        public static readonly GridLength Star = new GridLength(1, GridUnitType.Star);
        public static readonly GridLength Auto = new GridLength(1, GridUnitType.Auto);
    }

    public class RowDefinition
    {
        public GridLength Height { get; set; } = GridLength.Star;
    }

    public class ColumnDefinition
    {
        public GridLength Width { get; set; } = GridLength.Star;
    }

    public enum StackOrientation { Vertical, Horizontal }
    public enum TextAlignment { Start, Center, End }
    [Flags] public enum FontAttributes { None = 0, Bold = 1, Italic = 2 }
    [Flags] public enum TextDecorations { None = 0, Underline = 1, Strikethrough = 2 }
    public enum Aspect { AspectFit, AspectFill, Fill }
    public enum NamedSize { Default, Micro, Small, Medium, Large, Title, Caption }

    public class Keyboard
    {
        public static Keyboard Default { get; } = new Keyboard();
        public static Keyboard Chat { get; } = new Keyboard();
    }

    public static class Device
    {
        /// <summary>
        /// These sizes are fixed whatever the platform, and targetElementType is ignored; in
        /// Xamarin.Forms the platform supplies them.
        /// </summary>
        public static double GetNamedSize(NamedSize size, Type targetElementType) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small => 14,
            NamedSize.Medium => 17,
            NamedSize.Large => 22,
            NamedSize.Title => 24,
            NamedSize.Caption => 12,
            _ => 14
        };
    }

    public abstract class ImageSource
    {
        public static ImageSource FromFile(string file) => new FileImageSource { File = file };
        public static ImageSource FromStream(Func<Stream> stream) => new StreamImageSource { Stream = stream };
        /// <summary>
        /// Every string becomes a FileImageSource here; Xamarin.Forms makes a UriImageSource for an
        /// absolute URI that is not a file URI.
        /// </summary>
        public static implicit operator ImageSource(string file) => FromFile(file);
    }

    public class FileImageSource : ImageSource
    {
        public string File { get; set; }
        public static implicit operator FileImageSource(string file) => new FileImageSource { File = file };
        public override string ToString() => File;
    }

    public class StreamImageSource : ImageSource
    {
        public Func<Stream> Stream { get; set; }

        /// <summary>
        /// Turning the source into text calls the stream factory and reads Length, which
        /// Xamarin.Forms does not do; a stream that cannot seek throws here.
        /// </summary>
        public override string ToString()
        {
            using var s = Stream();
            return $"picture {s.Length} bytes";
        }
    }

    public class Command : ICommand
    {
        readonly Action execute;
        public Command(Action execute) { this.execute = execute; }
        public event EventHandler CanExecuteChanged;
        /// <summary>
        /// Gives true, as Xamarin.Forms does for a command made without canExecute; there is no
        /// ChangeCanExecute here, and CanExecuteChanged is never raised.
        /// </summary>
        public bool CanExecute(object parameter) => true;
        public void Execute(object parameter) => execute();
    }

    public class FocusEventArgs : EventArgs
    {
        public FocusEventArgs(VisualElement visualElement, bool isFocused) { VisualElement = visualElement; IsFocused = isFocused; }
        public VisualElement VisualElement { get; }
        public bool IsFocused { get; }
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string oldTextValue, string newTextValue) { OldTextValue = oldTextValue; NewTextValue = newTextValue; }
        public string OldTextValue { get; }
        public string NewTextValue { get; }
    }

    public class CheckedChangedEventArgs : EventArgs
    {
        public CheckedChangedEventArgs(bool value) { Value = value; }
        public bool Value { get; }
    }

    public class SelectedItemChangedEventArgs : EventArgs
    {
        public SelectedItemChangedEventArgs(object selectedItem, int selectedItemIndex) { SelectedItem = selectedItem; SelectedItemIndex = selectedItemIndex; }
        public object SelectedItem { get; }
        public int SelectedItemIndex { get; }
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object group, object item, int itemIndex) { Group = group; Item = item; ItemIndex = itemIndex; }
        public object Group { get; }
        public object Item { get; }
        public int ItemIndex { get; }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class DependencyAttribute : Attribute
    {
        public DependencyAttribute(Type implementorType) { Implementor = implementorType; }
        public Type Implementor { get; }
    }

    public static class DependencyService
    {
        static readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

        public static T Get<T>() where T : class
        {
            lock (instances)
            {
                if (instances.TryGetValue(typeof(T), out var instance)) return (T)instance;
                var type = AppDomain.CurrentDomain.GetAssemblies()
                    .SelectMany(a => a.GetCustomAttributes<DependencyAttribute>())
                    .Select(d => d.Implementor)
                    .FirstOrDefault(t => typeof(T).IsAssignableFrom(t));
                if (type == null) return null;
                return (T)(instances[typeof(T)] = Activator.CreateInstance(type, true));
            }
        }
    }
}
