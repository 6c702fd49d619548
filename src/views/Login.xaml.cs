/*
 * Drives a login page: it collects a username and password, checks them against a remote auth
 * endpoint over HTTP, and on success stores the returned user's profile in Preferences and the
 * password in SecureStorage before popping back. The same endpoint handles password resets by
 * username. Other handlers open account-creation, about, payments and privacy pages or share a
 * link. Network calls run only when Xamarin.Essentials reports internet access, and their
 * exceptions are caught and shown as alerts. A repeating timer is created each time the page
 * appears and disposed when it disappears, and the hardware back button returns to the navigation
 * root.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Timers;
using Acr.UserDialogs;
using lanvodor.model;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace lanvodor.views
{
    public partial class Login : ContentPage
    {
        /// <summary>
        /// One HttpClient is kept for the page's lifetime and shared by the login and reset
        /// requests.
        /// </summary>
        private readonly HttpClient _client = new HttpClient();
        public Timer timer;
        public Login(string cat)
        {
            InitializeComponent();

            // When opened with "Logout", the page asks the navigation stack to pop to root right
            // away; the returned task is not awaited, so construction finishes first.
            if (cat == "Logout")
            {
                Navigation.PopToRootAsync();
            }
        }

        protected override void OnDisappearing()
        {
            // Null-conditional because this can run before OnAppearing has created a timer;
            // disposing stops further Elapsed ticks.
            timer?.Dispose();
            base.OnDisappearing();
        }
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
           
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true tells Xamarin.Forms the back press is handled, so the default
            // single-page pop does not also run; instead the whole stack unwinds to root.
            Navigation.PopToRootAsync();
            return true;
        }
        protected override async void OnAppearing()
        {
            // A fresh 5000 ms auto-reset timer is made on every appearance and paired with the
            // dispose in OnDisappearing; System.Timers raises Elapsed on a thread-pool thread, not
            // the UI thread.
            timer = new Timer(TimeSpan.FromSeconds(5).TotalMilliseconds) { AutoReset = true, Enabled = true };
            timer.Elapsed += Timer_Elapsed;
            base.OnAppearing();
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            // The loading dialog stays up until the using block ends, which is after the awaited
            // Verification completes, including any alert it shows.
            using (UserDialogs.Instance.Loading("Loading...", null, null, true, MaskType.None))
            {
                // If either field is null or empty, no network call is made; only the alert is
                // shown.
                if (string.IsNullOrEmpty(txtusername.Text) || string.IsNullOrEmpty(txtpassword.Text))
                {
                    UserDialogs.Instance.Alert("");
                }
                else
                {
                    await Verification();
                }
            }
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {

        }

        protected async Task Verification()
        {
            // Only NetworkAccess.Internet passes; any other state, such as none, local or
            // constrained, goes to the connection alert.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                var Url = "-";
                try
                {
                    // The username travels in the query string, escaped so characters such as & or
                    // spaces cannot break the URL; the password goes in the form-encoded body
                    // below.
                    Url = MobileConfig.AppLink + $"auth.aspx?Data=Login&username={Uri.EscapeDataString(txtusername.Text ?? "")}";
                    var response = await _client.PostAsync(Url, new FormUrlEncodedContent(new Dictionary<string, string> { ["password"] = txtpassword.Text ?? "" }));
                    // EnsureSuccessStatusCode throws for a non-2xx response, which lands in the
                    // catch and shows the exception message.
                    var content = await response.EnsureSuccessStatusCode().Content.ReadAsStringAsync();
                    // The server answers with a JSON array, and the exact text "[]" means no
                    // match. An empty array written another way, such as "[ ]", deserializes to no
                    // users, so neither navigation nor the denied alert happens. Text that is not
                    // valid JSON throws into the catch.
                    if (content != "[]")
                    {
                        List<user_model> users = new List<user_model>(JsonConvert.DeserializeObject<List<user_model>>(content));

                        // Each returned record overwrites the same preference keys and pops one
                        // page, so with two records the second one's values remain and two pages
                        // are popped.
                        foreach (var user in users)
                        {
                            UserSettings(user.username, user.full_name, user.user_phone, user.user_role, user.ID, user.eng_rating);
                            await Navigation.PopAsync();  
                        }
                    }
                    else
                    {
                        await DisplayAlert(MobileConfig.AppName, "Permission Denied. Check and Try Again ", "OK");
                    }
                }
                catch (Exception eix)
                {
                    // Network, status and JSON failures all end here, and only the exception
                    // message is shown.
                    await DisplayAlert("General Error!  ", eix.Message, "Ok");
                }

            }
            else
            {
                await DisplayAlert(MobileConfig.AppName, "Internet Connetcion Error! Please check", "OK");
            }

        }

        protected async Task ResetPassword()
        {
            // The dialog covers the whole reset, including the awaited alerts, and closes when the
            // using block ends.
            using (UserDialogs.Instance.Loading("Resetting...", null, null, true, MaskType.None))
            {
                // Without internet access the method returns without any message; only the loading
                // dialog closes.
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    var Url = "-";
                    try
                    {
                        Url = MobileConfig.AppLink + $"auth.aspx?Data=Reset&username={Uri.EscapeDataString(txtusername.Text ?? "")}";
                        // GetStringAsync throws on a non-success status, which the catch turns
                        // into an alert; a successful body is then searched for the substring
                        // "Error".
                        var content = await _client.GetStringAsync(Url);
                        if (content.Contains("Error"))
                        {
                            await DisplayAlert(MobileConfig.AppName, "SMS not sent. Check Internet and try again", "OK");
                        }
                        else
                        {
                            // Any other body is shown to the user unchanged as the alert message.
                            await DisplayAlert(MobileConfig.AppName, content, "OK");
                        }
                    }
                    catch (Exception eix)
                    {
                        await DisplayAlert("General Error!  ", eix.Message, "Ok");
                    }

                }

            }

        }

        /// <summary>
        /// Saves the logged-in user's profile under fixed Preferences keys, with the two ints
        /// stored as ints. payment_data is reset to an empty JSON array on every login, and the
        /// password is written to SecureStorage rather than Preferences.
        /// </summary>
        private void UserSettings(string username, string fullnames, string phone, string role, int userno, int rating)
        {
            Preferences.Set("username", username);
            Preferences.Set("phone", phone);
            Preferences.Set("full_names", fullnames);
            Preferences.Set("role", role);
            Preferences.Set("user_no", userno);
            SecureStorage.SetAsync("saved_ps", txtpassword.Text);
            Preferences.Set("payment_data", "[]");
            Preferences.Set("rating", rating);
        }

        private async void cmdNewAccount_Tapped(object sender, EventArgs e)
        {
            // DisplayActionSheet returns the chosen button's text; Cancel or dismissing yields a
            // value that matches neither branch, so nothing is pushed.
            var answer = await DisplayActionSheet("New Account Type", "Cancel", null, "New Client", "New Obrovel");

            if (answer == "New Client")
            {
                await Navigation.PushAsync(new NewClient());
            }
            else if (answer == "New Obrovel")
            {
                await Navigation.PushAsync(new NewObrovel());
            }
        }

        private async void cmdReset_Tapped(object sender, EventArgs e)
        {
            // The reset runs only after Yes and uses whatever username is currently typed, which
            // may be empty.
            var answer = await DisplayAlert("Password Reset", "Do you want to reset password?", "Yes", "No");
            if (answer)
            {
                await ResetPassword();
            }
        }

        private async void cmdAbout_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new AboutApp());
        }

        private async void cmdShare_Clicked(object sender, EventArgs e)
        {
            
            var Url = "https://play.google.com/store/apps/details?id=mobilefundi.net";
            // Xamarin.Essentials opens the platform share sheet with this link, title and text.
            var request = new ShareTextRequest
            {
                Uri = Url,
                Title = "Share Mobile Obrovel"
            };
            request.Text = "Instal the latest version of Mobile Obrovel App and experience reliable Technical Services on Mobile";
            await Share.RequestAsync(request);
            
        }

        private async void cmdPayments_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new PaymentsList("All"));
        }

        private async void cmdPrivacy_Clicked(object sender, EventArgs e)
        {
            // The policy text is built in code and handed to the generic AboutInfo page together
            // with its title.
            var policy = "Mobile Obrovel is a Free app. This SERVICE is provided at no subscription cost and is intended for use as is." +
                "\n\nThis page is used to inform visitors regarding our policies with the collection" +
                ", use, and disclosure of Personal Information if anyone decided to use our Service." +
                "\n\nIf you choose to use our Service, then you agree to the collection and use of information in relation to this policy." +
                "The Personal Information that we collect is used for providing and improving the Service." +
                "We will not use or share your information with anyone except as described in this Privacy Policy." +
                "\n\n\nThe terms used in this Privacy Policy have the same meanings as in our Terms and Conditions, which is accessible" +
                " at Example Textiles Store unless otherwise defined in this Privacy Policy.\n\n\n" +

                "Information Collection and Use\n\n\n" +

                "For a better experience, while using our Service, we may require you to provide us with certain personally" +
                " identifiable information, including but not limited to Phone Contact, Email, Office Location and address. The information that we" +
                " request will be retained by us and used as described in this privacy policy." +

                "\n\nThe app does use third party services that may collect information used to identify you.\n\n" +
                "Link to privacy policy of third party service providers used by the app\n\n" +
                "Google Play Services\n\n" +
                "Log Data\n\n" +
                "We want to inform you that whenever you use our Service, in a case of an error in the app we collect" +
                " data and information(through third party products) on your phone called Log Data. This Log Data may include information" +
                " such as your device Internet Protocol(“IP”) address, device name, operating system version, the configuration of the app" +
                " when utilizing our Service, the time and date of your use of the Service, and other statistics." +

                "\n\nCookies\n\n" +
                "Cookies are files with a small amount of data that are commonly used as anonymous unique identifiers." +
                " These are sent to your browser from the websites that you visit and are stored on your device\'s internal memory." +

                "\n\nThis Service does not use these “cookies” explicitly.However, the app may use third party code and libraries that" +
                " use “cookies” to collect information and improve their services.You have the option to either accept or refuse these cookies" +
                " and know when a cookie is being sent to your device.If you choose to refuse our cookies, you may not be able to use some" +
                " portions of this Service.\n\nService Providers\n\n" +
                "We may employ third-party companies and individuals due to the following reasons:\n\n" +
                "To facilitate our Service;\n" +
                "To provide the Service on our behalf;\n" +
                "To perform Service - related services; or\n" +
                "To assist us in analyzing how our Service is used.\n" +

                "\nWe want to inform users of this Service that these third parties have access to" +
                " your Personal Information.The reason is to perform the tasks assigned to them on our behalf." +
                " However, they are obligated not to disclose or use the information for any other purpose.\n" +
                "             \n\nSecurity\n" +
                "             \n\nWe value your trust in providing us your Personal Information, thus we are striving" +
                " to use commercially acceptable means of protecting it." +
                "But remember that no method of transmission over the internet, or method of electronic storage is 100 % secure" +
                " and reliable, and we cannot guarantee its absolute security." +
                "\n             \n\nLinks to Other Sites\n" +
                "             \n\nThis Service may contain links to other sites." +
                "If you click on a third - party link, you will be directed to that site." +
                "Note that these external sites are not operated by us." +
                "Therefore, we strongly advise you to review the Privacy Policy of these websites." +
                "We have no control over and assume no responsibility for the content, privacy policies," +
                " or practices of any third - party sites or services.\n" +

                "\nChildren’s Privacy\n" +
                "           \n\nThese Services do not address anyone under the age of 13." +
                "We do not knowingly collect personally identifiable information from children under 13." +
                "In the case we discover that a child under 13 has provided us with personal information," +
                " we immediately delete this from our servers." +
                "If you are a parent or guardian and you are aware that your child has provided us with personal information," +
                " please contact us so that we will be able to do necessary actions." +

                "\n\n\nChanges to This Privacy Policy\n\nWe may update our Privacy Policy from time to time." +
                "Thus, you are advised to review this page periodically for any changes." +
                " We will notify you of any changes by posting the new Privacy Policy on this page." +
                "These changes are effective immediately after they are posted on this page." +

                "\n\n\nContact Us\n\n\nIf you have any questions or suggestions about our Privacy Policy, do not hesitate to contact us.";
            await Navigation.PushAsync(new AboutInfo("Privacy Policy", policy));
        }
    }
}
