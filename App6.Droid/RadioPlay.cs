/*
 * Service started by the notification button in status "1". Each start sets vsitem.Source to a
 * javascript: URL calling window.SkyRadyoCal. Sticky asks Android to restart it if killed.
 */
using Android.App;
using Android.Content;
using Android.OS;
using System;
using Xamarin.Forms;
using App6.MainPage;            

[Service]
class RadioPlay : Service
{
    public override IBinder OnBind(Intent intent)
    {
        throw new NotImplementedException();
    }

    public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
    {
        vsitem.Source = "javascript:window.SkyRadyoCal();";

        return StartCommandResult.Sticky;
    }
}
