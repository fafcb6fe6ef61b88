// Stand-in for Plugin.FacebookClient: the activity it signs in from; the app starts no Facebook login, so no result is ever awaited.
using Android.App;
using Android.Content;

namespace Plugin.FacebookClient
{
    public static class FacebookClientManager
    {
        public static Activity CurrentActivity { get; private set; }

        public static void Initialize(Activity activity) => CurrentActivity = activity;

        public static void OnActivityResult(int requestCode, Result resultCode, Intent intent) { }
    }
}
