// Stand-in for Mono.Android's services, intents and pending intents (Android.App, Android.Content, Android.OS): a started service is really created and run on the host's main thread.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using AndroidHost;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceAttribute : Attribute
    {
    }

    public enum StartCommandResult { Sticky = 1 }

    public enum StartCommandFlags { }

    public enum Result { }

    public class Application : Context
    {
        static readonly Application app = new Application();
        Host host;
        Assembly assembly;

        public static Context Context => app;

        internal static void Attach(Host host, Assembly assembly) => (app.host, app.assembly) = (host, assembly);

        internal override Host Host => host;

        public override Resources Resources => Resources.For(assembly);
    }

    public abstract class Service : ContextWrapper
    {
        protected Service() : base(Application.Context) { }

        public abstract IBinder OnBind(Intent intent);

        public virtual void OnCreate() { }

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;

        public virtual void OnDestroy() { }

        public void StartForeground(int id, Notification notification)
        {
            var device = Device.Of(Host);
            device.Foreground[GetType()] = id;
            NotificationManager.Post(this, id, notification);
        }
    }

    [Flags]
    public enum PendingIntentFlags { Immutable = 67108864 }

    public class PendingIntent : Java.Lang.Object
    {
        readonly Context context;
        readonly Intent intent;
        readonly bool service;

        PendingIntent(Context context, Intent intent, bool service) => (this.context, this.intent, this.service) = (context, intent, service);

        /// <summary>
        /// The request code and flags are ignored in this stub, unlike Android, which uses them to
        /// tell pending intents apart and to decide whether an existing one is reused or updated.
        /// </summary>
        public static PendingIntent GetService(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(context, intent, true);

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(context, intent, false);

        internal void Send()
        {
            if (service)
                context.StartService(intent);
            else
                context.StartActivity(intent);
        }
    }
}

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 1, FromBackground = 4, IncludeStoppedPackages = 32, GrantPrefixUriPermission = 128, RequireNonBrowser = 1024,
        MatchExternal = 2048, LaunchAdjacent = 4096, RetainInRecents = 8192, ClearTop = 67108864, SingleTop = 536870912
    }

    public class Intent : Java.Lang.Object
    {
        public Intent(Context packageContext, Type type) { Component = type; }

        internal Type Component { get; }
        public ActivityFlags Flags { get; set; }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        /// <summary>
        /// The extra is dropped and the same intent is returned, unlike Android, which stores the
        /// value so the receiving component can read it.
        /// </summary>
        public Intent PutExtra(string name, string value) => this;

        public override string ToString() => $"Intent {{ cmp={Component.FullName}{(Flags != 0 ? $" flg=0x{(int)Flags:x}" : "")} }}";
    }

    public abstract partial class Context
    {
        public const string NotificationService = "notification";

        public ComponentName StartService(Intent service) => Start(service);

        /// <summary>
        /// Behaves exactly like StartService in this stub, unlike Android, which stops a service
        /// started this way if it does not call StartForeground within a few seconds.
        /// </summary>
        public ComponentName StartForegroundService(Intent service) => Start(service);

        ComponentName Start(Intent intent)
        {
            var host = Host;
            if (!Declared(host, "service", intent))
                return null;
            host.RunOnUiThread(() =>
            {
                var device = Device.Of(host);
                if (!device.Services.TryGetValue(intent.Component, out var service))
                {
                    device.Services[intent.Component] = service = (Service)Activator.CreateInstance(intent.Component, true);
                    host.Say($"(service {intent.Component.FullName} created)");
                    service.OnCreate();
                }
                service.OnStartCommand(intent, 0, ++device.StartId);
            });
            return new ComponentName(intent.Component);
        }

        public bool StopService(Intent name)
        {
            var host = Host;
            var device = Device.Of(host);
            if (!device.Services.Remove(name.Component, out var service))
                return false;
            if (device.Foreground.Remove(name.Component, out var id))
                NotificationManager.Cancel(host, id);
            host.Say($"(service {name.Component.FullName} stopped)");
            service.OnDestroy();
            return true;
        }

        public void StartActivity(Intent intent)
        {
            if (!Declared(Host, "activity", intent))
                throw new ActivityNotFoundException($"Unable to find explicit activity class {{{intent.Component.FullName}}}; have you declared this activity in your AndroidManifest.xml?");
            if (Host.Activity?.GetType() == intent.Component && intent.Flags.HasFlag(ActivityFlags.SingleTop))
                Host.Say($"({intent.Component.FullName} is on top)");
            else
                Host.Start(intent.Component.FullName);
        }

        static bool Declared(Host host, string kind, Intent intent)
        {
            XNamespace android = "http://schemas.android.com/apk/res/android";
            if (host.Manifest?.Descendants(kind).Any(e => (string)e.Attribute(android + "name") == intent.Component.FullName) == true)
                return true;
            host.Say($"W/ActivityManager: Unable to start {kind} {intent}: not found");
            return false;
        }
    }

    public class ComponentName : Java.Lang.Object
    {
        internal ComponentName(Type type) { ClassName = type.FullName; }

        public string ClassName { get; }
    }

    public class ActivityNotFoundException : Exception
    {
        public ActivityNotFoundException(string message) : base(message) { }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { Orientation = 128, ScreenLayout = 256, UiMode = 512, ScreenSize = 1024, SmallestScreenSize = 2048 }
}

namespace Android.OS
{
    public enum BuildVersionCodes { O = 26, R = 30 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Always reports API level 30 in this stub, unlike Android, which reports the running
            /// device's API level.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.R;
        }
    }
}
