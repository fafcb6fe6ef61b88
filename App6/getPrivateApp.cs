/*
 * Asks the user for an app key, sends it to the server through sinc.dohvatiAsync and reports the
 * result. A nonzero result also closes the page.
 */
using System;
using System.Net.Http;
using Xamarin.Forms;
using App6.func;

namespace App6
{
    public class getPrivateApp : ContentPage
    {
        Entry tbKey = new Entry { Placeholder = "Enter APP key", TextColor = Color.Gainsboro, PlaceholderColor = Color.Gainsboro };

        public getPrivateApp()
        {
            Title = "Get APP by key";
            BackgroundColor = Color.FromHex("#39424A");
            Button btnGetApp = new Button { Text = "Get APP", BackgroundColor = Color.FromHex("#474E54"), TextColor = Color.White };
            btnGetApp.Clicked += OnbtnGetApp;
            Content = new StackLayout { Children = { tbKey, btnGetApp } };
        }

        async void OnbtnGetApp(object sender, EventArgs args)
        {
            int broj = 0;
            // The key is URL-escaped, and an empty entry sends an empty key.
            string url = _const.link_prefix + "/private?key=" + Uri.EscapeDataString(tbKey.Text ?? "");
            try
            {
                // Only HttpRequestException is handled below, and it is shown as an alert.
                broj = await sinc.dohvatiAsync(url);
            }
            catch (HttpRequestException ex)
            {
                await DisplayAlert("Warning", ex.Message, "Ok");
                return;
            }

            // A zero result is reported as no app matching the key.
            if (broj == 0)
            {
                await DisplayAlert("Warning", "There is no APP with this key!", "Ok");
            }
            else
            {
                await DisplayAlert("Message", "APP added to your private apps!", "Ok");
                await Navigation.PopAsync();
            }
        }
    }
}
