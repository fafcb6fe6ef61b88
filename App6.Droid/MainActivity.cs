/*
 * Launcher activity that initialises the Facebook client, Xamarin.Essentials and Xamarin.Forms,
 * loads App, then starts the DataSource service. On destruction it stops that service and ends the
 * process. Activity and permission results are forwarded to the plugins.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using App6.MainPage;
using System.Diagnostics;
using Xamarin.Forms;

namespace App6.Droid
{
    /// <summary>
    /// Listing these configuration changes keeps rotation and resizing from recreating the
    /// activity, so OnCreate and the service start do not rerun on them.
    /// </summary>
    [Activity(Label = "@string/app_name", Icon = "@mipmap/icon", Theme = "@style/MainTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize)]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Plugin.FacebookClient.FacebookClientManager.Initialize(this);
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            // Forms.Init must run before LoadApplication and before any DependencyService lookup.
            Forms.Init(this, savedInstanceState);
            LoadApplication(new App());
            // Runs after Forms.Init so that the Dependency attribute registering
            // AndroidServiceHelper is picked up.
            DependencyService.Get<IAndroidService>().StartService();
        }

        protected override void OnDestroy()
        {     
            DependencyService.Get<IAndroidService>().StopService();
            base.OnDestroy();
            // Ends the whole process right after the activity is destroyed, so anything else
            // running in it ends too.
            Process.GetCurrentProcess().Kill();
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent intent)
        {
            base.OnActivityResult(requestCode, resultCode, intent);
            Plugin.FacebookClient.FacebookClientManager.OnActivityResult(requestCode, resultCode, intent);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Permission[] grantResults)
        {
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

    }
}
