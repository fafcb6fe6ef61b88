// Stand-in for Mono.Android's Android.Content (Context, dialogs' click args, shared preferences in a file) and Android.Content.Res.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Android.Content.Res;
using Android.Runtime;
using Android.Util;
using AndroidHost;

namespace Android.Content
{
    public abstract partial class Context : Java.Lang.Object
    {
        public const string InputMethodService = "input_method";

        internal abstract Host Host { get; }

        public abstract Resources Resources { get; }

        public string GetString(int resId) => Resources.GetString(resId);

        /// <summary>
        /// Only the input method and notification services are known here, and any other name gives
        /// null, where Android returns the matching system service.
        /// </summary>
        public Java.Lang.Object GetSystemService(string name) => name == InputMethodService ? Host.Keyboard : name == NotificationService ? new Android.App.NotificationManager(this) : null;
    }

    public class ContextWrapper : Context
    {
        readonly Context baseContext;

        public ContextWrapper(Context @base) { baseContext = @base; }

        internal override Host Host => baseContext.Host;

        public override Resources Resources => baseContext.Resources;
    }

    public enum DialogButtonType { Positive = -1, Negative = -2, Neutral = -3 }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        bool Commit();
    }

    /// <summary>
    /// Only string values exist, and every GetString rereads the file from disk; Android keeps
    /// preferences in memory after the first load.
    /// </summary>
    class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        static readonly object fileLock = new object();
        readonly string path;

        internal SharedPreferences(string path) { this.path = path; }

        Dictionary<string, string> Load() => File.Exists(path)
            ? XElement.Load(path).Elements("string").ToDictionary(e => (string)e.Attribute("name"), e => e.Value)
            : new Dictionary<string, string>();

        public string GetString(string key, string defValue)
        {
            lock (fileLock)
                return Load().TryGetValue(key, out var value) ? value : defValue;
        }

        public ISharedPreferencesEditor Edit() => new Editor(this);

        class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            readonly SharedPreferences owner;
            readonly Dictionary<string, string> changes = new Dictionary<string, string>();

            internal Editor(SharedPreferences owner) { this.owner = owner; }

            public ISharedPreferencesEditor PutString(string key, string value)
            {
                changes[key] = value;
                return this;
            }

            public bool Commit()
            {
                // Always returns true, and a write failure throws, whereas Android's Commit
                // returns false.
                lock (fileLock)
                {
                    var all = owner.Load();
                    foreach (var change in changes)
                        all[change.Key] = change.Value;
                    Directory.CreateDirectory(Path.GetDirectoryName(owner.path));
                    new XElement("map", all.Select(kv => new XElement("string", new XAttribute("name", kv.Key), kv.Value))).Save(owner.path);
                    return true;
                }
            }
        }
    }
}

namespace Android.Content.PM
{
    /// <summary>
    /// Has no members here; Android's Permission has Granted and Denied.
    /// </summary>
    public enum Permission { }
}

namespace Android.Content.Res
{
    public class Resources
    {
        static readonly ConcurrentDictionary<Assembly, Resources> all = new ConcurrentDictionary<Assembly, Resources>();
        readonly Assembly assembly;
        readonly Dictionary<string, Dictionary<string, int>> ids = new Dictionary<string, Dictionary<string, int>>();
        Dictionary<string, string> strings;

        Resources(Assembly assembly)
        {
            this.assembly = assembly;
            var name = assembly.GetCustomAttribute<ResourceDesignerAttribute>()?.FullName;
            foreach (var type in name == null ? Type.EmptyTypes : assembly.GetType(name, true).GetNestedTypes())
                ids[type.Name.ToLowerInvariant()] = type.GetFields(BindingFlags.Public | BindingFlags.Static)
                    .Where(f => f.IsLiteral && f.FieldType == typeof(int)).ToDictionary(f => f.Name, f => (int)f.GetRawConstantValue());
        }

        internal static Resources For(Assembly assembly) => all.GetOrAdd(assembly, a => new Resources(a));

        /// <summary>
        /// Fixed at 1080 by 2280 pixels with density 2.75, while Android reports the real screen.
        /// </summary>
        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics { WidthPixels = 1080, HeightPixels = 2280, Density = 2.75f };

        public string GetString(int id)
        {
            // Strings come only from the embedded Resources/values/strings.xml, with no locale or
            // other qualifier folders for Android-style selection.
            strings ??= Xml("values", "strings").Elements("string").ToDictionary(e => (string)e.Attribute("name"), e => e.Value);
            return strings.TryGetValue(Name("string", id) ?? "", out var text) ? text : throw new NotFoundException($"String resource ID #0x{id:x}");
        }

        internal int Id(string type, string name) =>
            ids.TryGetValue(type, out var names) && names.TryGetValue(name.Replace('.', '_'), out var id) ? id : throw new NotFoundException($"No resource {type}/{name}");

        internal string Name(string type, int id) =>
            ids.TryGetValue(type, out var names) ? names.FirstOrDefault(n => n.Value == id).Key : null;

        internal int Reference(string value)
        {
            var match = Regex.Match(value, @"^@\+?(\w+)/(.+)$");
            return match.Success ? Id(match.Groups[1].Value, match.Groups[2].Value) : throw new NotFoundException($"Not a resource reference: {value}");
        }

        internal string Text(string value) => value != null && value.StartsWith("@string/") ? GetString(Reference(value)) : value;

        internal XElement Xml(string folder, string name)
        {
            var resource = assembly.GetManifestResourceNames().FirstOrDefault(n => n.Replace('\\', '/') == $"Resources/{folder}/{name}.xml")
                ?? throw new NotFoundException($"No resource file {folder}/{name}.xml in {assembly.GetName().Name}");
            using (var stream = assembly.GetManifestResourceStream(resource))
                return XElement.Load(stream);
        }

        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message) { }
        }
    }
}

namespace Android.Util
{
    public class DisplayMetrics
    {
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
        public float Density { get; set; }
    }

    public enum ComplexUnitType { Dip = 1 }
}
