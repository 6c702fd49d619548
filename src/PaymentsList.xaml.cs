/*
 * A page that lists payment receipts, keeping the last server reply as JSON in the "payment_data"
 * preference. The constructor draws the list from that cache at once. Each time the page appears,
 * it downloads fresh data when online, stores it, and redraws. RefreshPayments only reads the
 * cache and never touches the network.
 */
using DLToolkit.Forms.Controls;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using System.Collections.Generic;
using lanvodor.model;
using System.Net;
using Acr.UserDialogs;

namespace lanvodor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentsList : ContentPage
    {
        HttpClient _client = new HttpClient();
        string pay_type = "All";

        public PaymentsList(string typ)
        {
            InitializeComponent();
            pay_type = typ;
            // Shows cached data before any download; with no cache the list starts empty from
            // "[]".
            RefreshPayments();
        }
        void txtSearchText_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {

        }
        async void cmdNewPayment_Tapped(object sender, EventArgs e)
        {
           

        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            await PaymentDataLoader();

            // Also runs when offline or when the download failed, so the last cached list stays
            // visible.
            RefreshPayments();
        }

        protected async Task PaymentDataLoader()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                string url = "-";

                try
                {
                    // Any role other than "Client", including the "-" default when unset, fetches
                    // the ObrovelReceipts list.
                    if (Xamarin.Essentials.Preferences.Get("role", "-") == "Client")
                    {
                        // An unset user_no becomes 0, giving "...ClientReceipts&client_id=0".
                        url = MobileConfig.AppLink + string.Format("DataManager.aspx?Data=ClientReceipts&client_id={0}", Xamarin.Essentials.Preferences.Get("user_no", 0));
                    }
                    else
                    {
                        url = MobileConfig.AppLink + string.Format("DataManager.aspx?Data=ObrovelReceipts&obrovel_id={0}", Xamarin.Essentials.Preferences.Get("user_no", 0));
                    }

                    

                    // The raw reply is cached before it is parsed, so a reply that isn't JSON is
                    // stored anyway and then fails inside RefreshPayments.
                    Preferences.Set("payment_data", await _client.GetStringAsync(url));
                    RefreshPayments();

                }
                catch (Exception ex)
                {
                    // A failed request leaves the earlier cache in place.
                    await DisplayAlert("General Error!  ", ex.Message ?? "", "Ok");
                }
            }

        }
        void RefreshPayments()
        {
            try
            {

                var mData = Preferences.Get("payment_data", "[]");
                var decodedData = JsonConvert.DeserializeObject<List<PaymentModel>>(mData);

                // A cached "null" makes decodedData null, so this constructor throws and the catch
                // below reports it.
                var payments = new List<PaymentModel>(decodedData);

                paymentsList.FlowItemsSource = payments;
            }
            catch (Exception ex)
            {
                // Not awaited because this method is synchronous.
                _ = DisplayAlert("Mobile Obrovel", ex.Message ?? "", "Ok");
            }
        }
    }
}
