// Stand-in for the platform namespaces the app names: Xamarin.Forms.PlatformConfiguration and ZXing.Net.Mobile.Forms (Android).
namespace Xamarin.Forms.PlatformConfiguration
{
    public sealed class Android
    {
    }
}

namespace ZXing.Net.Mobile.Forms.Android
{
    public static class Platform
    {
        public static void Init()
        {
        }
    }
}
