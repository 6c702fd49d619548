/*
 * Shows the signed-in account's details from stored preferences and adapts the page's buttons to
 * the saved role. Button handlers drive login or logout, a password change posted to the auth
 * endpoint, and a status read or update against the data manager endpoint. Every server call
 * shares one HttpClient and first checks Connectivity. The logged-in identity is kept in
 * Preferences, which logout resets to "-" before ending the process.
 */
using Acr.UserDialogs;
using lanvodor.model;
using lanvodor.views;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lanvodor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyAccount : ContentPage
    {
        /// <summary>
        /// A single client instance is reused by every request made from this page.
        /// </summary>
        HttpClient _client = new HttpClient();
        public MyAccount()
        {
            InitializeComponent();
            // OnAppearing runs LoadInfo again, so this call fills the labels before first display
            // and the later call picks up preference changes made elsewhere, such as after login.
            LoadInfo();
        }
        private void LoadInfo()
        {
            lbl_header.Text = "WELCOME " + Preferences.Get("full_names", "GUEST").ToUpper();

            txt_profile_userno.Text = Preferences.Get("username", "-");
            txt_profile_phone.Text = Preferences.Get("phone", "-");
            cmdLogoutNow.Text = "Logout";

            // "-" is both the default and the value logout writes, so it means nobody is signed
            // in. Account actions are hidden and the button becomes a login button. Any role other
            // than "Client" falls to the last branch, which shows availability but not the
            // shopping profile.
            if (Preferences.Get("role", "-") == "-")
            {
                cmdChangeAvailability.IsVisible = false;
                cmdShoppingProfile.IsVisible = false;
                cmdChangePassword.IsVisible = false;
                tab_data.IsVisible = false;
                cmdLogoutNow.Text = "Login";
            }
            else if (Preferences.Get("role", "-") == "Client")
            {
                cmdChangeAvailability.IsVisible = false;
                tab_data.IsVisible = true;
                cmdChangePassword.IsVisible = true;
                cmdShoppingProfile.IsVisible = true;
            }
            else
            {
                cmdChangeAvailability.IsVisible = true;
                cmdShoppingProfile.IsVisible = false;
                tab_data.IsVisible = true;
                cmdChangePassword.IsVisible = true;
            }
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            LoadInfo();
            // Runs after LoadInfo, so with no connection a warning appears each time the page is
            // shown.
            await GetCurrentStatus();
        }
        async void cmdLogout_Clicked(object sender, EventArgs e)
        {
            // The caption set by LoadInfo selects the mode, so these literals must match the ones
            // assigned there.
            if (cmdLogoutNow.Text == "Login")
            {
                await Navigation.PushAsync(new lanvodor.views.Login("New"), true);
            }
            else
            {
                bool confirm = await UserDialogs.Instance.ConfirmAsync("Do you want to logout?", "Confirmation", "OK", "Cancel", null);
                if (confirm)
                {
                    Preferences.Set("username", "-");
                    Preferences.Set("phone", "-");
                    Preferences.Set("full_names", "-");
                    Preferences.Set("role", "-");
                    // The app ends right after the stored identity is cleared, and no navigation
                    // takes place.
                    System.Environment.Exit(0);
                }
            }
        }
        async void cmdPassword_Clicked(object sender, EventArgs e)
        {
            string currPass = await DisplayPromptAsync("Current Password", "Enter Current Password");
            // A cancelled prompt returns null, and an empty entry is treated the same way, so
            // either one ends the flow without a request.
            if (currPass != null && currPass != "")
            {
                string newPass = await DisplayPromptAsync("New Password", "Enter New Password");
                if (string.IsNullOrEmpty(newPass))
                {
                    return;
                }
                // The loading dialog is disposed only when the using block ends, after
                // PasswordChange has shown its result alert.
                using (UserDialogs.Instance.Loading("Changing Password...", null, null, true, null))
                {
                    await PasswordChange(currPass, newPass);
                }
            }
        }
        protected async Task PasswordChange(string curPass, string newPass)
        {
            var current = Connectivity.NetworkAccess;
            // Without internet, nothing is sent and no message is shown, unlike the status
            // methods.
            if (current == NetworkAccess.Internet)
            {
                string res = "-";
                try
                {
                    // The username goes in the query string, escaped, while both passwords travel
                    // in the form body.
                    string strURI = MobileConfig.AppLink + $"auth.aspx?Data=ChangePassword&username={Uri.EscapeDataString(Xamarin.Essentials.Preferences.Get("username", "-") ?? "")}";
                    var response = await _client.PostAsync(strURI, new FormUrlEncodedContent(new Dictionary<string, string> { ["password"] = curPass ?? "", ["newpassword"] = newPass ?? "" }));
                    // A non-success status throws and lands in the catch. Any reply without
                    // "Denied" counts as success, and the new password is then saved to secure
                    // storage.
                    res = await response.EnsureSuccessStatusCode().Content.ReadAsStringAsync();
                    if (!res.Contains("Denied"))
                    {
                        await SecureStorage.SetAsync("saved_ps", newPass);
                    }
                    await DisplayAlert(MobileConfig.AppName, res, "OK");
                }
                catch (Exception ce)
                {
                    await DisplayAlert("General Error!  ", ce.Message ?? "", "Ok");
                }
            }
        }
        async Task GetCurrentStatus()
        {
            var current = Connectivity.NetworkAccess;
            if (current == NetworkAccess.Internet)
            {
                try
                {
                    // user_no is read as an integer, so an unset value sends engID=0.
                    string strURI = MobileConfig.AppLink + $"DataManager.aspx?Data=CheckStatus&engID={Preferences.Get("user_no", 0)}";
                    string JsonResult = await _client.GetStringAsync(strURI);
                    // The raw response text is stored and then shown. Failures are swallowed, so
                    // the label keeps its last value.
                    Preferences.Set("engStatus", JsonResult);
                    txt_profile_status.Text = Preferences.Get("engStatus", "-");

                }
                catch (Exception)
                {
                }
            }
            else
            {
                await DisplayAlert("Warning", "No Internet Connection", "OK");
            }
        }
        async void CmdUpdateStatus_Clicked(object sender, EventArgs e)
        {
            string op = await DisplayActionSheet("Do you want to update Status?", "Cancel", "Yes");
            if (op == "Yes")
            {
                await UpdateCurrentStatus();
                // Reading the status again refreshes the label with the state the server now
                // reports.
                await GetCurrentStatus();
            }
        }
        async Task UpdateCurrentStatus()
        {
            var current = Connectivity.NetworkAccess;
            if (current == NetworkAccess.Internet)
            {
                try
                {
                    string strURI = MobileConfig.AppLink + $"DataManager.aspx?Data=UpdateStatus&engID={Preferences.Get("user_no", 0)}";
                    string JsonResult = await _client.GetStringAsync(strURI);
                    // The server's reply body is shown unchanged.
                    await DisplayAlert("Mobile Obrovel", JsonResult, "OK");

                }
                catch (Exception ex)
                {
                    await DisplayAlert("General Error!  ", ex.Message ?? "", "Ok");
                }
            }
            else
            {
                await DisplayAlert("Warning", "No Internet Connection", "OK");
            }
        }

        private void cmdShoppingProfile_Clicked(object sender, EventArgs e)
        {
            // The push is not awaited, so the handler returns immediately.
            Navigation.PushAsync(new ClientProfile());
        }
    }
}
