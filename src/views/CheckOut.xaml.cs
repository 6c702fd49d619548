/*
 * Shows the amount to pay at checkout and sends the user on to the payment confirmation page. The
 * amount comes from the stored "paytotal" preference. A stored "PendingPayment" flag decides
 * whether the page goes straight to confirmation the first time it appears. PayInitiator requests
 * a payment from the web API, sets that flag, and opens confirmation, so later visits skip ahead.
 */
using Acr.UserDialogs;
using lanvodor.Libraries;
using Newtonsoft.Json;
using Plugin.Geolocator.Abstractions;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lanvodor.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CheckOut : ContentPage
    {
        HttpClient _client = new HttpClient();
        bool appeared;
        public CheckOut()
        {
            InitializeComponent();
            // The stored total is parsed as a double and shown with thousands separators, so
            // 1500000 displays as "UGX 1,500,000"; a non-numeric stored value makes the
            // constructor throw.
            lbl_amount.Text = "AMOUNT PAYABLE:\n UGX " + double.Parse(Preferences.Get("paytotal", "0")).ToString("0,0");
        }

        protected override void OnAppearing()
        {
            // While a payment is pending, the first appearance of this page pushes the
            // confirmation page; a return from it stays here.
            if (Preferences.Get("PendingPayment", "N") == "Y" && !appeared)
            {
                Navigation.PushAsync(new PayConfirmation());
            }
            appeared = true;

            base.OnAppearing();
        }

        private async void cmdPayment_Clicked(object sender, EventArgs e)
        {
            try
            {
                await Navigation.PushAsync(new PayConfirmation());
            }
            catch (Exception)
            {
                UserDialogs.Instance.Alert("Invalid Phone No. Please follow format: 2567XXXXXXXX");
            }
        }

        protected async Task PayInitiator()
        {
            // The loading dialog closes when the using block ends, whether the request succeeds,
            // fails, or is skipped for lack of internet.
            using (UserDialogs.Instance.Loading("Initiating Payment...", null, null, true))
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    try
                    {
                        var url = MobileConfig.GetWebAddress() + string.Format("mobile_api.aspx?data=PayLeoPayment");
                        var response = await _client.GetStringAsync(url);
                        UserDialogs.Instance.Alert(response);

                        //payment req was success
                        Preferences.Set("PendingPayment", "Y");
                        // The pending flag above is set only after the request returns without an
                        // exception, so a failed call leaves OnAppearing's automatic forwarding
                        // off.
                        cmdPayment.Text = "COMPLETE CHECKOUT";

                        await Navigation.PushAsync(new PayConfirmation());


                    }
                    catch (Exception eez)
                    {
                        UserDialogs.Instance.Alert("Error! " + eez.Message);
                    }
                }
                else
                {
                    UserDialogs.Instance.Alert("Sorry! No Internet Connection");
                }
            }
        }

    }
}
