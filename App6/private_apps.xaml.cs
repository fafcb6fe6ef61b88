/*
 * Lists apps from the MainListView binding context, syncs them through sinc, toggles a per-app
 * shortcut flag in the SQLite table tblAllApps, and opens pages to run or add apps. The item last
 * selected in the list is kept in selectedItem, which the shortcut and run handlers read, so a
 * selection must be made first. A static flag set before the add page is pushed makes the next
 * OnAppearing sync and reload the list, then clears the flag.
 */
using App6.baza;
using SQLite;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static App6.func._const;

namespace App6
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class private_apps : ContentPage
    {
        /// <summary>
        /// Static, so it is shared by every instance; set in OnbtnGetPApp and cleared in
        /// OnAppearing after a reload.
        /// </summary>
        public static bool bRefreshOnAppering;

        Monkey selectedItem;

        protected override void OnAppearing()
        {
            if (bRefreshOnAppering)
            {
                sinc _sinc = new sinc();
                // Wait() blocks until the sync finishes, so LoadData below reads the synced data.
                System.Threading.Tasks.Task.Run(async () => { await _sinc.sincAllAppsAsync(""); }).Wait();

                listApps.IsRefreshing = true;
                (this.BindingContext as MainListView)?.LoadData();
                listApps.IsRefreshing = false;

                base.OnAppearing();
                bRefreshOnAppering = false;
            }
        }


        private void clickShortcut(object sender, System.EventArgs args)
        {
            var db = new SQLiteConnection(baza.baza._pathToDatabase);
            // Needs a selected item and at least one matching row, since productList[0] is read
            // without a check.
            var productList = db.Query<tblAllApps>("select * from tblAllApps WHERE IDH = ? and storno = 1", selectedItem.IDH);
            tblAllApps productA_Temp = productList[0];

            // Silver marks the shortcut as off: it is switched to "1" and green. Any other colour
            // counts as on and is switched to "0" and silver.
            if (selectedItem.shortColor == Color.Silver)
            {
                productA_Temp.shortcut = "1";
                selectedItem.shortColor = Color.Green;
            }
            else
            {
                productA_Temp.shortcut = "0";
                selectedItem.shortColor = Color.Silver;
            }

            // The row is written first; the bound list item and the shortcut call run after it.
            db.Update(productA_Temp);
            db.Close();

            (this.BindingContext as MainListView)?.UpDateProducts(selectedItem);
            home_.SetShortCut_Async();
        }

        void clickRun(object sender, System.EventArgs args)
        {
            indicator_status.IsVisible = true;
            indicator_status.IsRunning = true;

            run runAPP = new run();
            // Not awaited, so the indicator is hidden and the page pushed as soon as the call
            // returns.
            runAPP.setIDHAsync(selectedItem.IDH);

            indicator_status.IsRunning = false;
            indicator_status.IsVisible = false;

            Navigation.PushModalAsync(runAPP);    // runApp
        }


        void OnListViewItemSelected(object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
        {
            selectedItem = e.SelectedItem as Monkey;
        }

        private async void OnListViewItemTappedAsync(object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            Monkey monkey = e.Item as Monkey;
            (this.BindingContext as MainListView)?.ShoworHiddenProducts(monkey);
        }

        public async void reloadAppPrivate()
        {
        }

        public private_apps()
        {
            InitializeComponent();
            // Pull-to-refresh repeats the blocking sync and reload from OnAppearing.
            listApps.RefreshCommand = new Xamarin.Forms.Command(async () =>
            {
                sinc _sinc = new sinc();
                System.Threading.Tasks.Task.Run(async () => { await _sinc.sincAllAppsAsync(""); }).Wait();

                listApps.IsRefreshing = true;
                (this.BindingContext as MainListView)?.LoadData();
                listApps.IsRefreshing = false;
            });
        }


        async void OnbtnGetPApp(object sender, System.EventArgs args)
        {
            // Set before the push so that coming back to this page triggers the reload in
            // OnAppearing.
            bRefreshOnAppering = true;
            getPrivateApp privApp = new getPrivateApp();
            await Navigation.PushAsync(privApp);

            reloadAppPrivate();
        }

        async void OnbtnUpdatePApp(object sender, System.EventArgs args)
        {
            indicator_status.IsVisible = true;
            indicator_status.IsEnabled = true;
            indicator_status.IsRunning = true;
            MainListView data = this.BindingContext as MainListView;

            // Unlike the refresh paths, which pass an empty string, this passes sPopiPrivateApp
            // and awaits the sync.
            string ws = data.sPopiPrivateApp;
            sinc _sinc = new sinc();
            await _sinc.sincAllAppsAsync(ws);

            listApps.IsRefreshing = true;
            data?.LoadData();
            listApps.IsRefreshing = false;

            indicator_status.IsVisible = false;
            indicator_status.IsEnabled = false;
            indicator_status.IsRunning = false;
        }
    }
}
