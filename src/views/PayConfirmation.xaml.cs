/*
 * Confirms payment for the stored cart through the web API, then lets the user either start a new
 * cart or cancel the order. The methods share state only through Preferences keys: "cartno",
 * "paytotal", "phone" and "username" are read, and cart keys are reset after a new cart is made.
 * The checkout button runs CompleteCheckout until a completed response relabels it, after which a
 * click creates a new cart and pops to the root page. Cancel runs CancelOrder and creates a new
 * cart only when that returns true.
 */
using Plugin.StoreInfo;
using System;
using System.Net;
using lanvodor.Libraries;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Essentials;

using Acr.UserDialogs;
using ImageCircle.Forms.Plugin.Abstractions;

namespace lanvodor.views
{    
    public partial class PayConfirmation : ContentPage
    {      
        /// <summary>
        /// One client instance serves every request this page makes.
        /// </summary>
        HttpClient _client = new HttpClient();

        public PayConfirmation()
        {
            InitializeComponent();
        }

        private async void cmdCheckOut_Clicked(object sender, EventArgs e)
        {
            // The button has two modes, chosen by its text; only CompleteCheckout changes it to
            // "Back to Home", so the first click always runs checkout.
            if (cmdCheckOut.Text.Contains("Back"))
            {
                try
                {
                    Random random = new Random();
                    // The upper bound of Next is exclusive, so this gives 10000 to 99998.
                    string xcart_no = random.Next(10000, 99999).ToString();
                    // When no "username" is stored, the random cart number itself is sent as the
                    // username.
                    string url_createcart = MobileConfig.GetWebAddress() + string.Format("mobile_api.aspx?data=CreateCart&cartNo={0}&username={1}", xcart_no, Preferences.Get("username",xcart_no));
                    string response_createcart = await _client.GetStringAsync(url_createcart);

                    // The server's reply, not xcart_no, becomes the stored cart number.
                    Xamarin.Essentials.Preferences.Set("cartno", response_createcart);
                    Xamarin.Essentials.Preferences.Set("cartItems", "0");                
                    Xamarin.Essentials.Preferences.Set("PendingPayment", "N");
                    Xamarin.Essentials.Preferences.Set("paytotal", "0");

                    Acr.UserDialogs.UserDialogs.Instance.Toast("New Cart Created. No: " + response_createcart);

                    // This mode returns within the existing navigation stack, while cancelling
                    // replaces the whole main page.
                    await Navigation.PopToRootAsync();
                }
                catch (Exception ex)
                {
                    UserDialogs.Instance.Alert("Error! " + ex.Message);
                }
            }
            else
            {
                await CompleteCheckout();
            }
        }

        protected override async void OnAppearing()
        {
            // Nothing inside is awaited, so the loading dialog closes as soon as the labels are
            // set.
            using (UserDialogs.Instance.Loading("Confirming Order..."))
            {
                lbl_comment.Text = "Please Click \nCONFIRM ORDER\n to proceed.";
                lbl_comment.TextColor = Color.White;
                img_confirm.Source = "icon_success.png";
            }

            base.OnAppearing();
        }

        protected async Task CompleteCheckout()
        {
            using (UserDialogs.Instance.Loading("Confirming Order..."))
            {
                // Without internet access no request is sent and only an alert is shown.
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    try
                    {
                        // The values go into the query string as stored, with "0" for any missing
                        // key.
                        string url = MobileConfig.GetWebAddress() + string.Format("mobile_api.aspx?data=ConfirmPay&payphone={0}&cartNo={1}&totalamount={2}",
                             Xamarin.Essentials.Preferences.Get("phone", "0"),
                             Xamarin.Essentials.Preferences.Get("cartno", "0"),
                             Xamarin.Essentials.Preferences.Get("paytotal", "0"));


                        string response = await _client.GetStringAsync(url);

                        // Success is a substring match: any reply without "completed", such as an
                        // error message, takes the failed branch.
                        if (response.Contains("completed"))
                        {
                            img_confirm.Source = "icon_success.png";
                            lbl_comment.TextColor = Color.White;
                            cmdCheckOut.Text = "Back to Home";
                            // Hiding cancel stops a completed order from being cancelled from this
                            // page.
                            cmdCancel.IsVisible = false;
                        }
                        else
                        {
                            img_confirm.Source = "icon_failed.png";
                            lbl_comment.TextColor = Color.Black;
                        }

                        // The raw reply is shown in both cases, so the server's text is what the
                        // user reads.
                        lbl_comment.Text = response;
                    }
                    catch (Exception ex)
                    {
                        UserDialogs.Instance.Alert("Error! " + ex.Message);
                    }
                }
                else
                {
                    UserDialogs.Instance.Alert("Sorry! No Internet Connection");
                }
            }
        }

        private async void cmdCancel_Clicked(object sender, EventArgs e)
        {
            // A false result means no network or a failed request; the current cart is then kept.
            if (!await CancelOrder())
            {
                return;
            }

            try
            {
                Random random = new Random();
                string xcart_no = random.Next(10000, 99999).ToString();
                string url_createcart = MobileConfig.GetWebAddress() + string.Format("mobile_api.aspx?data=CreateCart&cartNo={0}&username={1}", xcart_no, Preferences.Get("username", xcart_no));
                string response_createcart = await _client.GetStringAsync(url_createcart);

                Xamarin.Essentials.Preferences.Set("cartno", response_createcart);
                Xamarin.Essentials.Preferences.Set("cartItems", "0");
                Xamarin.Essentials.Preferences.Set("PendingPayment", "N");
                Xamarin.Essentials.Preferences.Set("paytotal", "0");

                Acr.UserDialogs.UserDialogs.Instance.Toast("New Cart Created. No: " + response_createcart);

                // A fresh navigation stack rooted at ClientMain replaces the current one, so this
                // page cannot be returned to.
                Application.Current.MainPage = new NavigationPage(new ClientMain());
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.Alert("Error! " + ex.Message);
            }
        }

        /// <summary>Cancels the order in the stored cart; false when the request could not be made.</summary>
        protected async Task<bool> CancelOrder()
        {
            using (UserDialogs.Instance.Loading("Cancelling Order..."))
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    try
                    {
                        string url = MobileConfig.GetWebAddress() + string.Format("mobile_api.aspx?data=CancelOrder&cartNo={0}",
                             Xamarin.Essentials.Preferences.Get("cartno", "0"));
                       
                        string response = await _client.GetStringAsync(url);

                        UserDialogs.Instance.Alert(response);
                        // True is returned for any reply the server sends; only a thrown exception
                        // or no network gives false.
                        return true;
                    }
                    catch (Exception ex)
                    {
                        UserDialogs.Instance.Alert("Error! " + ex.Message);
                    }
                }
                else
                {
                    UserDialogs.Instance.Alert("Sorry! No Internet Connection");
                }
            }
            // Reached from both the catch and the no-internet branch.
            return false;
        }
    }
}
