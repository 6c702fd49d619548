/*
 * Registers a new client account from the page's entry fields and shows the server's reply in a
 * dialog. Tapping the create button runs CreateNewAccount, which checks connectivity and the
 * required fields, confirms the two password entries match, then posts to an auth endpoint built
 * from MobileConfig.AppLink. ActivityDisplay turns the indicator on before the post and off after
 * the reply or in the catch block.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Xamarin.Essentials;
using Acr.UserDialogs; 

using lanvodor.model;


namespace lanvodor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewClient : ContentPage
    {
        /// <summary>
        /// One HttpClient per page instance, reused for every create-account request made from this
        /// page.
        /// </summary>
        HttpClient _client = new HttpClient();

        public NewClient()
        {
            InitializeComponent();

        }
 

        #region ********** Create New Account ******************
        /// <summary>
        /// Does nothing at all when the device lacks internet access; the field check rejects only
        /// null text, so empty entries pass.
        /// </summary>
        protected async System.Threading.Tasks.Task CreateNewAccount()
        {
            var current = Connectivity.NetworkAccess;

            if (current == NetworkAccess.Internet)
            {
                var req_url = "-";
                try
                {
                    if (txtClientName.Text != null && txtClientPhone.Text != null && txtpassword.Text != null)
                    {

                        // A mismatch returns before the indicator is switched on, so there is
                        // nothing to hide.
                        if (txtpassword.Text != txtConfirmpassword.Text)
                        {
                            await DisplayAlert("Password Error!  ", "Unmatching Passwords. Check and try again", "Ok");
                            return;
                        }


                        ActivityDisplay(true);

                        // The email field fills both login_name and u_email; each value is
                        // escaped, and a missing one becomes an empty string.
                        req_url = MobileConfig.AppLink + "auth.aspx?Data=New Client" + string.Format("&login_name={0}&u_name={1}&u_phone={2}&u_email={3}&u_address={4}",
                        Uri.EscapeDataString(txtClientEmail.Text ?? ""), Uri.EscapeDataString(txtClientName.Text ?? ""),
                        Uri.EscapeDataString(txtClientPhone.Text ?? ""), Uri.EscapeDataString(txtClientEmail.Text ?? ""), Uri.EscapeDataString(txtClientAddress.Text ?? ""));


                        // The password goes in the form-encoded body rather than the query string.
                        var response = await _client.PostAsync(req_url, new FormUrlEncodedContent(new Dictionary<string, string> { ["u_pass"] = txtpassword.Text ?? "" }));
                        // A non-success status throws here and is handled by the catch below.
                        string dt = await response.EnsureSuccessStatusCode().Content.ReadAsStringAsync();

                        await DisplayAlert("Mobile Obrovel", dt + "", "Ok");
                        ActivityDisplay(false);

                        return;
                    }

                    await DisplayAlert("Data Error!  ", "Please enter valid data", "Ok");
                }
                catch (Exception e)
                {
                    // Every exception, whether a network failure or an error status, gets the same
                    // already-exists message.
                    ActivityDisplay(false);

                    await DisplayAlert("Error", "Account Already Exists. Please change email or phone", "Ok");
                }

            }

        }
        #endregion

        private async void cmdCreateAccount_Tapped(object sender, EventArgs e)
        {
            await CreateNewAccount();

        }

        /// <summary>
        /// Visibility and spinning are set together, so the indicator shows only while a request is
        /// in flight.
        /// </summary>
        void ActivityDisplay(bool stat)
        {
            App_activity_indicator.IsVisible = stat;
            App_activity_indicator.IsRunning = stat;

        }
    }
}
