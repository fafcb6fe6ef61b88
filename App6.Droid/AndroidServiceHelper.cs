/*
 * Implements IAndroidService for the Xamarin.Forms DependencyService. It starts and stops the
 * DataSource service through the application context, and forwards a status string to the
 * registered INotification's Nguncelle.
 */
using Android.App;
using Android.Content;
using Android.OS;
using App6.MainPage;
using Xamarin.Forms;     

[assembly: Dependency(typeof(App6.Droid.AndroidServiceHelper))]
namespace App6.Droid
{
    class AndroidServiceHelper : IAndroidService
    {
        static Context context = Android.App.Application.Context;
        public void StartService()
        {
            Intent serviceIntent = new Intent(context, typeof(DataSource));

            // From Android 8.0 (API 26), a service started from the app must be started as
            // foreground. DataSource then calls StartForeground itself.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                context.StartForegroundService(serviceIntent);

            }
            else
            {
                context.StartService(serviceIntent);

            }


        }

        public void StopService()
        {
            Intent serviceIntent = new Intent(context, typeof(DataSource));
            context.StopService(serviceIntent);
        }

        public void Sguncelle(string dta)
        {
            DependencyService.Get<INotification>().Nguncelle(dta);
        }
    }
}
