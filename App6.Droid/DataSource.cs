/*
 * Unbound service that, when started, promotes itself to foreground with the notification from
 * INotification, then redraws it with status "0".
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using App6.MainPage;
using Xamarin.Forms;

[Service]
public class DataSource : Service
{
    public const int ServiceRunningNotifID = 9000;

    public override IBinder OnBind(Intent intent)
    {
        return null;
    }

    public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
    {
        var notif = DependencyService.Get<INotification>().ReturnNotif();
        // Id 1 matches the id Nguncelle passes to Notify, so later status updates replace this
        // foreground notification.
        StartForeground(1, notif);
        DependencyService.Get<INotification>().Nguncelle("0");

        WebView wb = new WebView();

        return StartCommandResult.Sticky;
    }



}
