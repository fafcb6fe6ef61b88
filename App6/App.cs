/*
 * Creates the local SQLite table first, then shows the home page inside a navigation stack.
 */
using Xamarin.Forms;

namespace App6
{
    public class App : Application
    {
        public App()
        {
            baza.baza.kreiraj();
            MainPage = new NavigationPage(new home());
        }
    }
}
