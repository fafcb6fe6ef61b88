// Stand-in for Mono.Android's notifications (Android.App, RemoteViews, ImageView, the Android.Appwidget namespace) and AndroidX.Core.App's NotificationCompat: posted notifications are shown by the host as text and their clickable views tapped.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidHost;

namespace Android.App
{
    [Flags]
    public enum NotificationFlags { OngoingEvent = 2, OnlyAlertOnce = 8, AutoCancel = 16, NoClear = 32, ForegroundService = 64 }

    public enum NotificationImportance { High = 4 }

    public class Notification : Java.Lang.Object
    {
        public NotificationFlags Flags { get; set; }
        internal string ChannelId, Category;
        internal int SmallIcon;
        internal bool Silent;
        internal RemoteViews ContentView;
        internal PendingIntent ContentIntent;
    }

    public class NotificationChannel : Java.Lang.Object
    {
        internal bool Lights;

        public NotificationChannel(string id, string name, NotificationImportance importance) => (Id, Name, Importance) = (id, name, importance);

        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; set; }

        public void EnableLights(bool lights) => Lights = lights;
    }

    public class NotificationManager : Java.Lang.Object
    {
        readonly Context context;

        internal NotificationManager(Context context) { this.context = context; }

        /// <summary>
        /// Only the channel ID is recorded, and name, importance and lights are dropped, while
        /// Android stores the channel's settings.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel) => Device.Of(context.Host).Channels.Add(channel.Id);

        internal static void Post(Context context, int id, Notification notification)
        {
            var host = context.Host;
            var device = Device.Of(host);
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O && !device.Channels.Contains(notification.ChannelId ?? ""))
            {
                host.Say($"E/NotificationService: No Channel found for id={id} channel={notification.ChannelId}");
                return;
            }
            var posted = new Posted { Notification = notification };
            // A notification built without SetContent throws NullReferenceException here, whereas
            // Android falls back to its standard layout.
            posted.Content = notification.ContentView.Apply(context, posted.Clicks);
            var before = device.Notifications.TryGetValue(id, out var old) ? old.Describe() : null;
            device.Notifications[id] = posted;
            if (posted.Describe() != before)
                host.Say($"Notification {id}: {posted.Describe()}");
        }

        internal static void Cancel(Host host, int id)
        {
            if (Device.Of(host).Notifications.Remove(id))
                host.Say($"(notification {id} removed)");
        }

        internal static void Shade(Host host, StringBuilder screen)
        {
            var device = Device.Of(host);
            foreach (var posted in device.Notifications)
                screen.AppendLine($"Notification {posted.Key}: {posted.Value.Describe()}");
            if (device.Services.Count > 0)
                screen.AppendLine("Services: " + string.Join(", ", device.Services.Keys.Select(t => t.FullName + (device.Foreground.ContainsKey(t) ? " (foreground)" : ""))));
        }

        internal static string Tap(Host host, string name)
        {
            foreach (var posted in Device.Of(host).Notifications.Values.Reverse())
            {
                if (name == "")
                {
                    posted.Notification.ContentIntent?.Send();
                    return null;
                }
                if (posted.Clicks.TryGetValue(Id(posted, name), out var click))
                {
                    click.Send();
                    return null;
                }
            }
            return name == "" ? "No notification is shown." : $"No notification shows a clickable {name}.";
        }

        static int Id(Posted posted, string name)
        {
            try { return posted.Content.Context.Resources.Id("id", name); }
            catch (Content.Res.Resources.NotFoundException) { return 0; }
        }
    }

    class Posted
    {
        internal Notification Notification;
        internal View Content;
        internal readonly Dictionary<int, PendingIntent> Clicks = new Dictionary<int, PendingIntent>();

        internal string Describe()
        {
            var parts = new List<string>();
            void Walk(View view)
            {
                if (!view.IsShown)
                    return;
                var text = view.Describe();
                if (text != null)
                    parts.Add((view.Id != 0 ? view.Context.Resources.Name("id", view.Id) + ": " : "") + text + (Clicks.ContainsKey(view.Id) ? " (tap)" : ""));
                (view as ViewGroup)?.Children.ForEach(Walk);
            }
            Walk(Content);
            return string.Join(" | ", parts);
        }
    }

    class Device
    {
        static readonly ConditionalWeakTable<Host, Device> all = new ConditionalWeakTable<Host, Device>();
        internal readonly Dictionary<Type, Service> Services = new Dictionary<Type, Service>();
        internal readonly Dictionary<Type, int> Foreground = new Dictionary<Type, int>();
        internal readonly HashSet<string> Channels = new HashSet<string>();
        internal readonly SortedDictionary<int, Posted> Notifications = new SortedDictionary<int, Posted>();
        internal int StartId;

        internal static Device Of(Host host) => all.GetValue(host, h => new Device());
    }
}

namespace Android.Widget
{
    public class ImageView : View
    {
        internal int Resource;

        public ImageView(Context context) : base(context) { }

        internal override string Describe() => $"[{(Resource == 0 ? "" : Host.Art(Context.Resources, Resource))}]";
    }

    public class RemoteViews : Java.Lang.Object
    {
        readonly int layoutId;
        readonly List<Action<View, Dictionary<int, PendingIntent>>> actions = new List<Action<View, Dictionary<int, PendingIntent>>>();

        /// <summary>
        /// The package name is ignored, and the layout is inflated from the posting context's
        /// resources, where Android loads it from the named package.
        /// </summary>
        public RemoteViews(string packageName, int layoutId) { this.layoutId = layoutId; }

        public void SetTextViewText(int viewId, string text) => actions.Add((root, clicks) => ((TextView)root.Find(viewId)).Text = text);

        public void SetImageViewResource(int viewId, int srcId) => actions.Add((root, clicks) => ((ImageView)root.Find(viewId)).Resource = srcId);

        public void SetOnClickPendingIntent(int viewId, PendingIntent pendingIntent) => actions.Add((root, clicks) => clicks[root.Find(viewId).Id] = pendingIntent);

        internal View Apply(Context context, Dictionary<int, PendingIntent> clicks)
        {
            var root = Inflater.Inflate(context, layoutId);
            actions.ForEach(action => action(root, clicks));
            return root;
        }
    }
}

namespace Android.Appwidget
{
    /// <summary>
    /// Empty here, unlike Android's AppWidgetManager, which finds widget instances and updates
    /// them.
    /// </summary>
    public class AppWidgetManager : Java.Lang.Object
    {
    }
}

namespace AndroidX.Core.App
{
    public class NotificationCompat
    {
        public class Builder : Java.Lang.Object
        {
            readonly List<Action<Notification>> settings = new List<Action<Notification>>();

            public Builder(Context context, string channelId) { SetChannelId(channelId); }

            Builder Set(Action<Notification> setting)
            {
                settings.Add(setting);
                return this;
            }

            Builder Flag(NotificationFlags flag, bool on) => Set(n => n.Flags = on ? n.Flags | flag : n.Flags & ~flag);

            public Builder SetSmallIcon(int icon) => Set(n => n.SmallIcon = icon);
            public Builder SetContent(RemoteViews views) => Set(n => n.ContentView = views);
            public Builder SetOngoing(bool ongoing) => Flag(NotificationFlags.OngoingEvent, ongoing);
            public Builder SetAutoCancel(bool autoCancel) => Flag(NotificationFlags.AutoCancel, autoCancel);
            public Builder SetSilent(bool silent) => Set(n => n.Silent = silent);
            public Builder SetOnlyAlertOnce(bool onlyAlertOnce) => Flag(NotificationFlags.OnlyAlertOnce, onlyAlertOnce);
            public Builder SetCategory(string category) => Set(n => n.Category = category);
            public Builder SetContentIntent(PendingIntent intent) => Set(n => n.ContentIntent = intent);
            public Builder SetChannelId(string channelId) => Set(n => n.ChannelId = channelId);

            public Notification Build()
            {
                var notification = new Notification();
                settings.ForEach(setting => setting(notification));
                return notification;
            }
        }
    }

    public class NotificationManagerCompat : Java.Lang.Object
    {
        readonly Context context;

        NotificationManagerCompat(Context context) { this.context = context; }

        public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat(context);

        public void Notify(int id, Notification notification) => NotificationManager.Post(context, id, notification);
    }
}
