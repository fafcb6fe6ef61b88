/*
 * Start page with buttons that push the wizard and private-apps pages, plus a list of shortcut
 * buttons built from tblAllApps rows. The page stores itself in _const.home_, and its constructor
 * builds the shortcut list once.
 */
using System;
using System.IO;
using SQLite;
using Xamarin.Forms;
using App6.baza;
using App6.func;

namespace App6
{
    public class home : ContentPage
    {
        StackLayout stackShortcut = new StackLayout();

        public home()
        {
            _const.home_ = this;
            Title = "Plus app builder";
            BackgroundColor = Color.FromHex("#39424A");

            Button btnWizard = new Button { Text = "Build app wizard", BackgroundColor = Color.FromHex("#474E54"), TextColor = Color.White };
            btnWizard.Clicked += async (s, e) => await Navigation.PushAsync(new build_app_wizard());
            Button btnPrivateApps = new Button { Text = "My private apps", BackgroundColor = Color.FromHex("#474E54"), TextColor = Color.White };
            btnPrivateApps.Clicked += async (s, e) => await Navigation.PushAsync(new private_apps());

            Content = new ScrollView
            {
                Content = new StackLayout
                {
                    Children =
                    {
                        btnWizard,
                        btnPrivateApps,
                        new Label { Text = "Shortcuts", TextColor = Color.White },
                        stackShortcut
                    }
                }
            };
            SetShortCut_Async();
        }

        /// <summary>
        /// Runs synchronously: it reads the matching rows and rebuilds every shortcut button from
        /// scratch.
        /// </summary>
        public void SetShortCut_Async()
        {
            var db = new SQLiteConnection(baza.baza._pathToDatabase);
            // Only rows with shortcut '1' and storno 1 are shown, and ID DESC puts the highest ids
            // first.
            var lista = db.Query<tblAllApps>("select * from tblAllApps WHERE shortcut = '1' and storno = 1 ORDER BY ID DESC");
            db.Close();

            // Clearing first means a repeated call replaces the buttons instead of adding copies.
            stackShortcut.Children.Clear();
            foreach (tblAllApps row in lista)
            {
                // An empty Icon falls back to the default icon.
                byte[] icon = Convert.FromBase64String(row.Icon == "" ? _const.default_icon : row.Icon);
                Button btnApp = new Button
                {
                    Text = row.Projekt,
                    ImageSource = ImageSource.FromStream(() => new MemoryStream(icon)),
                    TextColor = Color.White
                };
                // Each iteration's row is captured separately, so every button opens its own app.
                // A new run page gets the row's IDH before it is shown modally.
                btnApp.Clicked += async (s, e) =>
                {
                    run runAPP = new run();
                    await runAPP.setIDHAsync(row.IDH);
                    await Navigation.PushModalAsync(runAPP);
                };
                stackShortcut.Children.Add(btnApp);
            }
        }
    }
}
