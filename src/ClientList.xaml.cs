/*
 * Shows a list of client records parsed from a JSON string cached in the application properties
 * under "admin_client_data". Each time the page appears, it first redraws from that cache. Then,
 * if internet access is reported, it downloads a fresh list from the configured server, stores the
 * raw text back in the cache and redraws again. The activity indicator is visible while the
 * request runs.
 */
using System;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using lanvodor.model;
using Newtonsoft.Json;
using System.Collections.Generic;
using Xamarin.Essentials;
using System.Threading.Tasks;

namespace lanvodor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClientList : ContentPage
    {
        private HttpClient _client = new HttpClient();
        public ClientList()
        {
            InitializeComponent();
            RefreshClients();
        }

        /// <summary>
        /// base.OnAppearing runs only after the download has finished or failed, because it comes
        /// after the awaited loader.
        /// </summary>
        protected override async void OnAppearing()
        {
            RefreshClients();
            await ClientDataLoader();
            base.OnAppearing();
        }

        private void txtSearchText_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        private void membersList_FlowItemTapped(object sender, ItemTappedEventArgs e)
        {

        }

        protected async Task ClientDataLoader()
        {

            // Without internet access, nothing is fetched and no message is shown, so the list
            // stays as the cache left it.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                string url = "-";
                try
                {
                    ActivityDisplay(true);

                    url = MobileConfig.AppLink + string.Format
                        ("user_sms_api.aspx?act=ClientList");

                    var content = await _client.GetStringAsync(url);

                    ActivityDisplay(false);
                    // The raw response is cached before it is parsed, so later visits can show it
                    // even when offline.
                    Application.Current.Properties["admin_client_data"] = content;

                    RefreshClients();


                }
                catch (Exception ex)
                {
                    // The indicator is also hidden on failure, so it does not keep spinning behind
                    // the alert.
                    ActivityDisplay(false);
                    await DisplayAlert("General Error!  ", ex.Message ?? "", "Ok");
                }
            }
           


        }

        /// <summary>
        /// If the cache key is absent or the JSON does not parse, the exception is swallowed and
        /// the list keeps its previous items.
        /// </summary>
        private void RefreshClients()
        {
            try
            {
                List<user_model> clients =
                JsonConvert.DeserializeObject<List<user_model>>(Application.Current.Properties["admin_client_data"].ToString());

                membersList.FlowItemsSource = new List<user_model>(clients);
            }
            catch (Exception) { }
        }

        private async void cmdNewClient_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new NewClient());

        }


        private void ActivityDisplay(bool stat)
        {
            App_activity_indicator.IsVisible = stat;
            App_activity_indicator.IsRunning = stat;
        }
    }
}
