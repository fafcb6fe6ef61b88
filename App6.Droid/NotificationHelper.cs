/*
 * Builds and updates the app's ongoing notification, a custom layout with one status text and one
 * button. ReturnNotif creates the channel on API 26+ and builds a foreground-service notification
 * around the shared RemoteViews. Nguncelle rewrites that layout for a status code and reposts it
 * under id 1, the id DataSource gives StartForeground.
 */
using Android.App;
using Android.Appwidget;
using Android.Content;
using Android.OS;
using Android.Widget;
using AndroidX.Core.App;
using App6.MainPage;
using System;
using Android.Views;
using Android.Content.Res;
using Xamarin.Forms;

[assembly: Dependency(typeof(App6.Droid.NotificationHelper))]
namespace App6.Droid
{
    class NotificationHelper : INotification
    {
        /// <summary>
        /// The same id is used by the builder and by the channel created for it, so the
        /// notification lands in that channel.
        /// </summary>
        static string foregroundChannelId = "9001";
        /// <summary>
        /// Instance state shared by both methods: Nguncelle edits it and ReturnNotif attaches it to
        /// each new notification.
        /// </summary>
        RemoteViews notificationLayout = new RemoteViews("com.companyname.okeydeyim", Resource.Layout.notification);
        static Context context = Android.App.Application.Context;

        /// <summary>
        /// Status codes: "1" sets the button to start RadioPlay, and "2" sets it to start
        /// RadioStop. "3" and any other value, including "0" and null, set it to open MainActivity,
        /// each with its own text and image.
        /// </summary>
        public void Nguncelle(string durum)
        {
            Notification notif;

            if (durum == "1")
            {
                Intent intent = new Intent(context, typeof(RadioPlay));
                intent.AddFlags(ActivityFlags.RetainInRecents | ActivityFlags.LaunchAdjacent | ActivityFlags.MatchExternal | ActivityFlags.RequireNonBrowser | ActivityFlags.GrantPrefixUriPermission | ActivityFlags.IncludeStoppedPackages | ActivityFlags.FromBackground | ActivityFlags.GrantReadUriPermission);
                // Request code 1 is shared with the RadioStop branch. The intents name different
                // services, so the system keeps them as separate PendingIntents. Android 12 and
                // later require the mutability flag.
                PendingIntent pendingIntent = PendingIntent.GetService(context, 1, intent, PendingIntentFlags.Immutable);
                              
                notificationLayout.SetTextViewText(Resource.Id.txtnotificationclock, "Radyo Çalmıyor");
                notificationLayout.SetImageViewResource(Resource.Id.PlayPaus, Resource.Drawable.perform10003);
                notificationLayout.SetOnClickPendingIntent(Resource.Id.PlayPaus, pendingIntent);
            }
            else if (durum == "2")
            {
                Intent intent = new Intent(context, typeof(RadioStop));
                intent.AddFlags(ActivityFlags.RetainInRecents | ActivityFlags.LaunchAdjacent | ActivityFlags.MatchExternal | ActivityFlags.RequireNonBrowser | ActivityFlags.GrantPrefixUriPermission | ActivityFlags.IncludeStoppedPackages | ActivityFlags.FromBackground | ActivityFlags.GrantReadUriPermission);
                PendingIntent pendingIntent = PendingIntent.GetService(context, 1, intent, PendingIntentFlags.Immutable);


                notificationLayout.SetTextViewText(Resource.Id.txtnotificationclock, "Radyo Çalıyor");
                notificationLayout.SetImageViewResource(Resource.Id.PlayPaus, Resource.Drawable.perform10001);
                notificationLayout.SetOnClickPendingIntent(Resource.Id.PlayPaus, pendingIntent);
            }
            else if (durum == "3")
            {
                Intent intent = new Intent(context, typeof(MainActivity));
                intent.AddFlags(ActivityFlags.SingleTop);
                // Same request code and intent as the default branch, so both branches resolve to
                // one PendingIntent.
                PendingIntent pendingIntent = PendingIntent.GetActivity(context, 0, intent, PendingIntentFlags.Immutable);

                notificationLayout.SetTextViewText(Resource.Id.txtnotificationclock, "Bağlantı Kesildi");
                notificationLayout.SetImageViewResource(Resource.Id.PlayPaus, Resource.Drawable.Skyonline);
                notificationLayout.SetOnClickPendingIntent(Resource.Id.PlayPaus, pendingIntent);
            }
            else
            {
                Intent intent = new Intent(context, typeof(MainActivity));
                intent.AddFlags(ActivityFlags.SingleTop);
                PendingIntent pendingIntent = PendingIntent.GetActivity(context, 0, intent, PendingIntentFlags.Immutable);

                notificationLayout.SetTextViewText(Resource.Id.txtnotificationclock, "Hoş Geldiniz");
                notificationLayout.SetImageViewResource(Resource.Id.PlayPaus, Resource.Drawable.Skyonline);
                notificationLayout.SetOnClickPendingIntent(Resource.Id.PlayPaus, pendingIntent);
            }

            // DependencyService.Get returns one shared instance by default. That instance is
            // normally this one, so the layout just edited is the one ReturnNotif attaches.
            notif = DependencyService.Get<INotification>().ReturnNotif();

            var notificationManager = NotificationManagerCompat.From(context);
            // Reusing id 1 replaces the notification DataSource posted with StartForeground
            // instead of adding a second one.
            notificationManager.Notify(1, notif);
        }

        /// <summary>
        /// Builds a new notification on every call from the current layout. Tapping its body opens
        /// MainActivity with SingleTop and ClearTop.
        /// </summary>
        public Notification ReturnNotif()
        {
            Intent serviceIntent = new Intent(context, typeof(MainActivity));
            serviceIntent.AddFlags(ActivityFlags.SingleTop | ActivityFlags.ClearTop);            
            serviceIntent.PutExtra("Title", "Message");
            PendingIntent pendingIntent = PendingIntent.GetActivity(context, 0, serviceIntent, PendingIntentFlags.Immutable);           

            var notifbuilder = new NotificationCompat.Builder(context, foregroundChannelId)
                .SetSmallIcon(Resource.Mipmap.icon)
                .SetContent(notificationLayout)
                .SetOngoing(true)
                .SetAutoCancel(false)
                .SetSilent(true)
                .SetOnlyAlertOnce(true)
                .SetCategory("service")
                .SetContentIntent(pendingIntent);
            

            // Channels exist only from API 26. Creating one again with the same id does not add a
            // second channel.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                NotificationChannel chan = new NotificationChannel(foregroundChannelId, "Title", NotificationImportance.High);
                chan.Importance = NotificationImportance.High;
                chan.EnableLights(true);
                if (context.GetSystemService(Context.NotificationService) is NotificationManager manager)
                {
                    notifbuilder.SetChannelId(foregroundChannelId);
                    manager.CreateNotificationChannel(chan);
                }
            }

            var notif = notifbuilder.Build();

            // Assignment replaces the flags Build set rather than adding to them, so only these
            // three remain on the returned notification.
            notif.Flags = NotificationFlags.ForegroundService | NotificationFlags.OngoingEvent | NotificationFlags.NoClear;
            return notif;
        }
    }
}
