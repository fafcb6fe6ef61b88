// Stand-in for the platform namespaces the app names: Xamarin.Forms.PlatformConfiguration and ZXing.Net.Mobile.Forms (Android).
namespace Xamarin.Forms.PlatformConfiguration
{
    // The marker type of the Android platform configuration.
    public sealed class Android
    {
    }
}

namespace ZXing.Net.Mobile.Forms.Android
{
    public static class Platform
    {
        // ZXing registers its Android renderers here; this stand-in has no renderers to register.
        public static void Init()
        {
        }
    }
}
