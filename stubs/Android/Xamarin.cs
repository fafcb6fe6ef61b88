// Stand-in for Xamarin.Essentials (Platform, Vibration), ZXing.Net.Mobile (the camera scanner, its result typed at the host), and Xamarin.Forms.Platform.Android's Forms.Init.
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static Activity CurrentActivity { get; private set; }

        public static void Init(Activity activity, Bundle bundle) => CurrentActivity = activity;

        /// <summary>
        /// Ignores the result in this stub, where Xamarin.Essentials hands it on to complete
        /// pending permission requests.
        /// </summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
    }

    public static class Vibration
    {
        public static void Vibrate() => Platform.CurrentActivity.Host.Vibrate();
    }
}

namespace ZXing
{
    public enum BarcodeFormat { QR_CODE = 2048 }

    public class Result
    {
        public Result(string text, BarcodeFormat format)
        {
            Text = text;
            BarcodeFormat = format;
        }

        public string Text { get; }
        public BarcodeFormat BarcodeFormat { get; }
    }
}

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public bool UseNativeScanning { get; set; }
        public bool AutoRotate { get; set; }
    }

    public class MobileBarcodeScanner
    {
        public string TopText { get; set; }
        public string BottomText { get; set; }

        public Task<Result> Scan(MobileBarcodeScanningOptions options) =>
            Xamarin.Essentials.Platform.CurrentActivity.Host.Scan($"{TopText?.Replace('\n', ' ')} ({BottomText})");
    }
}

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static Context Context { get; private set; }
        public static bool IsInitialized { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            IsInitialized = true;
        }
    }
}
