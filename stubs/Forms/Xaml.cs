// Stand-in for Xamarin.Forms.Xaml: LoadFromXaml builds a page's views from its embedded .xaml, as the generated InitializeComponent calls it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;

namespace Xamarin.Forms.Xaml
{
    /// <summary>
    /// Builds a page's view tree from the .xaml resource embedded beside its type. Each element
    /// becomes an object made by reflection. Attributes set properties, events or attached
    /// properties after a string conversion. x:Name entries go into a name table for each root, and
    /// FindByName reads that table.
    /// </summary>
    [Flags]
    public enum XamlCompilationOptions { Skip = 1, Compile = 2 }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly | AttributeTargets.Module)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions) { XamlCompilationOptions = xamlCompilationOptions; }
        public XamlCompilationOptions XamlCompilationOptions { get; set; }
    }

    public static class Extensions
    {
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            var assembly = callingType.Assembly;
            var resource = assembly.GetManifestResourceNames().Single(n => n == callingType.Name + ".xaml" || n.EndsWith("." + callingType.Name + ".xaml"));
            using var stream = assembly.GetManifestResourceStream(resource);
            new XamlLoader(view, assembly).Fill(view, XDocument.Load(stream).Root);
            return view;
        }
    }

    class XamlLoader
    {
        const string XamlNs = "http://schemas.microsoft.com/winfx/2009/xaml";
        internal static readonly ConditionalWeakTable<object, Dictionary<string, object>> NameScopes = new ConditionalWeakTable<object, Dictionary<string, object>>();
        readonly object root;
        readonly Assembly assembly;
        readonly Dictionary<string, object> names;

        public XamlLoader(object root, Assembly assembly)
        {
            this.root = root;
            this.assembly = assembly;
            names = NameScopes.GetOrCreateValue(root);
        }

        public void Fill(object target, XElement element)
        {
            foreach (var a in element.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                if (a.Name.NamespaceName == XamlNs)
                {
                    if (a.Name.LocalName == "Name")
                    {
                        names[a.Value] = target;
                        ((Element)target).StyleId = a.Value;
                    }
                }
                else
                {
                    SetAttribute(target, a.Name.LocalName, a.Value);
                }
            }
            foreach (var child in element.Elements())
            {
                var name = child.Name.LocalName;
                if (name.Contains('.'))
                {
                    var property = target.GetType().GetProperty(name.Substring(name.IndexOf('.') + 1));
                    if (property.GetValue(target) is IList list)
                    {
                        foreach (var item in child.Elements()) list.Add(Create(item));
                    }
                    else
                    {
                        Set(target, property.Name, Create(child.Elements().Single()));
                    }
                }
                else
                {
                    var content = target.GetType().GetCustomAttribute<ContentPropertyAttribute>(true).Name;
                    var property = target.GetType().GetProperty(content);
                    if (property.GetValue(target) is IList list) list.Add(Create(child));
                    else property.SetValue(target, Create(child));
                }
            }
        }

        object Create(XElement element)
        {
            switch (element.Name.LocalName)
            {
                case "OnPlatform":
                    // This stub always returns the Android attribute's string, whatever the
                    // running platform and the property's type, while Xamarin.Forms builds an
                    // OnPlatform value that is resolved for the platform it runs on.
                    return element.Attribute("Android")?.Value;
                case "DataTemplate":
                    var content = element.Elements().Single();
                    return new DataTemplate(() => Create(content));
            }
            var obj = Activator.CreateInstance(Resolve(element.Name));
            Fill(obj, element);
            return obj;
        }

        Type Resolve(XName name)
        {
            var ns = name.NamespaceName;
            if (!ns.StartsWith("clr-namespace:")) return typeof(View).Assembly.GetType("Xamarin.Forms." + name.LocalName, true);
            var parts = ns.Substring("clr-namespace:".Length).Split(';');
            var from = parts.Length > 1 ? Assembly.Load(parts[1].Substring("assembly=".Length)) : assembly;
            return from.GetType(parts[0] + "." + name.LocalName, true);
        }

        void SetAttribute(object target, string name, string value)
        {
            if (name.Contains('.'))
            {
                var parts = name.Split('.');
                var setter = Resolve(XName.Get(parts[0], "")).GetMethod("Set" + parts[1]);
                setter.Invoke(null, new[] { target, Convert(value, setter.GetParameters()[1].ParameterType, parts[1]) });
                return;
            }
            var ev = target.GetType().GetEvent(name);
            if (ev != null)
            {
                var handler = root.GetType().GetMethod(value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                ev.AddEventHandler(target, Delegate.CreateDelegate(ev.EventHandlerType, root, handler));
                return;
            }
            if (value.StartsWith("{Binding"))
            {
                // Only a path is kept here, so options such as Mode or Converter end up inside the
                // stored path, unlike Xamarin.Forms, which parses the whole Binding markup
                // extension.
                var path = value.Substring("{Binding".Length).TrimEnd('}').Trim();
                ((BindableObject)target).Bindings[name] = path.StartsWith("Path=") ? path.Substring(5) : path == "" ? "." : path;
                return;
            }
            Set(target, name, value);
        }

        internal static void Set(object target, string property, object value)
        {
            var p = target.GetType().GetProperty(property);
            p.SetValue(target, Convert(value, p.PropertyType, property));
        }

        static object Convert(object value, Type type, string property)
        {
            if (!(value is string s) || type == typeof(string) || type == typeof(object)) return value;
            var inv = CultureInfo.InvariantCulture;
            if (type == typeof(double))
            {
                return double.TryParse(s, NumberStyles.Float, inv, out var d) ? d : Device.GetNamedSize(Enum.Parse<NamedSize>(s), null);
            }
            if (type == typeof(float)) return float.Parse(s, inv);
            if (type == typeof(int)) return int.Parse(s, inv);
            if (type == typeof(bool)) return bool.Parse(s);
            if (type.IsEnum) return Enum.Parse(type, s);
            if (type == typeof(Color)) return s.StartsWith("#") ? Color.FromHex(s) : typeof(Color).GetField(s).GetValue(null);
            if (type == typeof(LayoutOptions)) return typeof(LayoutOptions).GetField(s).GetValue(null);
            if (type == typeof(ImageSource)) return ImageSource.FromFile(s);
            if (type == typeof(GridLength))
            {
                if (s == "Auto") return GridLength.Auto;
                if (s.EndsWith("*")) return new GridLength(s == "*" ? 1 : double.Parse(s.TrimEnd('*'), inv), GridUnitType.Star);
                return new GridLength(double.Parse(s, inv));
            }
            if (type == typeof(Thickness))
            {
                var n = s.Split(',').Select(x => double.Parse(x, inv)).ToArray();
                return n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1]) : new Thickness(n[0], n[1], n[2], n[3]);
            }
            throw new NotSupportedException($"XAML value '{s}' for {property} ({type.Name})");
        }
    }
}

namespace Xamarin.Forms
{
    public static class NameScopeExtensions
    {
        public static T FindByName<T>(this Element element, string name) =>
            Xaml.XamlLoader.NameScopes.TryGetValue(element, out var names) && names.TryGetValue(name, out var found) ? (T)found : default;
    }
}
