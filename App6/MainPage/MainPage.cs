/*
 * Declares two platform-service interfaces and a static holder for a single shared WebView.
 */
using Android.App;
using Xamarin.Forms;

namespace App6.MainPage
{
    public interface IAndroidService
    {
        void StartService();
        void StopService();
        void Sguncelle(string dta);
    }

    public interface INotification
    {
        void Nguncelle(string durum);
        Notification ReturnNotif();
    }

    public static class vsitem
    {
        /// <summary>
        /// It is created once per process, so every reader of Source sees and changes this one
        /// view.
        /// </summary>
        public static WebView WebView = new WebView();

        public static WebViewSource Source
        {
            get { return WebView.Source; }
            set { WebView.Source = value; }
        }
    }
}
