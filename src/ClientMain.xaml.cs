/*
 * Hosts the client's main screen as a tab page with three child pages: a dashboard, the jobs for
 * the stored username, and the account page. On Android the tabs sit at the bottom. Each time the
 * page appears, it sends the stored device identifier and user number to the server in a GET
 * request, and shows an alert if that fails or the device is offline. The other click handlers
 * push further pages or open the share sheet. The role stored in Preferences decides where logout
 * and the back button lead.
 */
using lanvodor.model;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;
using TabbedPage = Xamarin.Forms.TabbedPage;

namespace lanvodor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClientMain : TabbedPage
    {
        /// <summary>
        /// Created with the page and reused by every UpdateFirebaseID call, so repeated appearances
        /// share one client.
        /// </summary>
        private HttpClient _client = new HttpClient();

        public ClientMain()
        {
            InitializeComponent();
            // The On<Android>() configuration only changes rendering on Android, moving the tab
            // bar from the top to the bottom.
            Xamarin.Forms.PlatformConfiguration.AndroidSpecific.TabbedPage.SetToolbarPlacement(On<Xamarin.Forms.PlatformConfiguration.Android>(), ToolbarPlacement.Bottom);

            // Tabs appear in the order they are added: HOME, MY JOBS, MY PROFILE.
            this.Children.Add(new ClientDashBoard()
            {
                Title = "HOME",
                IconImageSource = "home_icon_1.png"
            });

            // If no username has been stored yet, the jobs page receives "-" rather than an empty
            // value.
            this.Children.Add(new ClientProjects(Preferences.Get("username", "-")) {
                Title = "MY JOBS",
                IconImageSource = "jobs_icon_1.png"
            });

            this.Children.Add(new MyAccount() {
                Title = "MY PROFILE",
                IconImageSource = "shop_icon_1.png"
            });

        }

        private async Task UpdateFirebaseID()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    // Both values come from Preferences with fallbacks, so a missing identifier or
                    // user number is sent as FirebaseID=000 and EngID=0. For example, stored
                    // values "abc" and 12 give MobileConfig.AppLink followed by
                    // datamanager.aspx?Data=UpdateFirebaseID&FirebaseID=abc&EngID=12.
                    string url = MobileConfig.AppLink + string.Format("datamanager.aspx?Data=UpdateFirebaseID&FirebaseID=" + Preferences.Get("FirebaseID", "000")
                        + "&EngID=" + Preferences.Get("user_no", 0));
                    // The response body is discarded. Only a thrown exception, such as a
                    // non-success status or a network failure, changes what the user sees.
                    await _client.GetStringAsync(url);
                }
                catch (Exception ex)
                {
                    // The exception message is shown in an alert and the method then returns
                    // normally, so OnAppearing still goes on to base.OnAppearing.
                    await DisplayAlert("Error!", "Error Occured [" + ex.Message + "]", "OK");
                }
            }
            else
            {
                // Any access level other than full Internet, including local or constrained
                // access, skips the request and shows this warning instead.
                await DisplayAlert("Warning", "No Internet Connection", "OK");
            }
        }

        /// <summary>
        /// Declared async void to match the override signature. Awaiting the update first means
        /// base.OnAppearing runs only after the request and any alert have finished. This runs on
        /// every appearance, including a return from a pushed page, so the update is sent
        /// repeatedly.
        /// </summary>
        async protected override void OnAppearing()
        {
            await UpdateFirebaseID();
            base.OnAppearing();
        }

        async private void cmdLogout_Clicked(object sender, EventArgs e)
        {
            // "-" is the fallback for a missing role preference and so stands for no stored role,
            // which leads to the login page. Any stored role opens the account page instead.
            if (Preferences.Get("role", "-") != "-")
            {
                await Navigation.PushAsync(new MyAccount());
            }
            else
            {
                await Navigation.PushAsync(new lanvodor.views.Login("Login"));
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Only for the Client role, the navigation stack is unwound to its root. The pop is
            // not awaited, so the base result is returned while the pop may still be running.
            if (Preferences.Get("role", "-") == "Client") {
                Navigation.PopToRootAsync();
            }

            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Each navigation handler builds a new page instance, so repeated taps stack duplicate
        /// pages.
        /// </summary>
        async private void cmdPayment_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new PayInstructions());
        }

        async private void cmdMyAccount_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new MyAccount());
        }

        async private void cmdAbout_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new AboutApp());
        }

        async private void cmdShare_Clicked(object sender, EventArgs e)
        {
            var link = "https://play.google.com/store/apps/details?id=mobilefundi.net";

            // The store link goes in Uri, alongside the title and text; how they are combined is
            // up to the app chosen in the share sheet.
            ShareTextRequest box = new ShareTextRequest
            {
                Uri = link,
                Title = "Share Mobile Obrovel",
                Text = "Instal the latest version of Mobile Obrovel App and experience reliable Technical Services on Mobile"
            };
            await Share.RequestAsync(box);
        }

        async private void cmdPayments_Clicked(object sender, EventArgs e)
        {
            // The "All" argument is passed to the payments list page when it is constructed.
            await Navigation.PushAsync(new PaymentsList("All"));
        }

        private async void cmdPrivacy_Clicked(object sender, EventArgs e)
        {
            // The policy is a fixed string with CRLF line breaks, so changing the shown policy
            // means editing this literal. It is passed with its title to AboutInfo for display.
            string policy = "Mobile Obrovel is a Free app. This SERVICE is provided at no subscription cost and is intended for use as is.\r\n\r\nThis page is used to inform visitors regarding our policies with the collection, use, and disclosure of Personal Information if anyone decided to use our Service.\r\n\r\nIf you choose to use our Service, then you agree to the collection and use of information in relation to this policy.The Personal Information that we collect is used for providing and improving the Service.We will not use or share your information with anyone except as described in this Privacy Policy.\r\n\r\n\r\nThe terms used in this Privacy Policy have the same meanings as in our Terms and Conditions, which is accessible at African Kitenge Ankara unless otherwise defined in this Privacy Policy.\r\n\r\n\r\nInformation Collection and Use\r\n\r\n\r\nFor a better experience, while using our Service, we may require you to provide us with certain personally identifiable information, including but not limited to Phone Contact, Email, Office Location and address. The information that we request will be retained by us and used as described in this privacy policy.\r\n\r\nThe app does use third party services that may collect information used to identify you.\r\n\r\nLink to privacy policy of third party service providers used by the app\r\n\r\nGoogle Play Services\r\n\r\nLog Data\r\n\r\nWe want to inform you that whenever you use our Service, in a case of an error in the app we collect data and information(through third party products) on your phone called Log Data. This Log Data may include information such as your device Internet Protocol(“IP”) address, device name, operating system version, the configuration of the app when utilizing our Service, the time and date of your use of the Service, and other statistics.\r\n\r\nCookies\r\n\r\nCookies are files with a small amount of data that are commonly used as anonymous unique identifiers. These are sent to your browser from the websites that you visit and are stored on your device's internal memory.\r\n\r\nThis Service does not use these “cookies” explicitly.However, the app may use third party code and libraries that use “cookies” to collect information and improve their services.You have the option to either accept or refuse these cookies and know when a cookie is being sent to your device.If you choose to refuse our cookies, you may not be able to use some portions of this Service.\r\n\r\nService Providers\r\n\r\nWe may employ third-party companies and individuals due to the following reasons:\r\n\r\nTo facilitate our Service;\r\nTo provide the Service on our behalf;\r\nTo perform Service - related services; or\r\nTo assist us in analyzing how our Service is used.\r\n\r\nWe want to inform users of this Service that these third parties have access to your Personal Information.The reason is to perform the tasks assigned to them on our behalf. However, they are obligated not to disclose or use the information for any other purpose.\r\n             \r\n\r\nSecurity\r\n             \r\n\r\nWe value your trust in providing us your Personal Information, thus we are striving to use commercially acceptable means of protecting it.But remember that no method of transmission over the internet, or method of electronic storage is 100 % secure and reliable, and we cannot guarantee its absolute security.\r\n             \r\n\r\nLinks to Other Sites\r\n             \r\n\r\nThis Service may contain links to other sites.If you click on a third - party link, you will be directed to that site.Note that these external sites are not operated by us.Therefore, we strongly advise you to review the Privacy Policy of these websites.We have no control over and assume no responsibility for the content, privacy policies, or practices of any third - party sites or services.\r\n\r\nChildren’s Privacy\r\n           \r\n\r\nThese Services do not address anyone under the age of 13.We do not knowingly collect personally identifiable information from children under 13.In the case we discover that a child under 13 has provided us with personal information, we immediately delete this from our servers.If you are a parent or guardian and you are aware that your child has provided us with personal information, please contact us so that we will be able to do necessary actions.\r\n\r\n\r\nChanges to This Privacy Policy\r\n\r\nWe may update our Privacy Policy from time to time.Thus, you are advised to review this page periodically for any changes. We will notify you of any changes by posting the new Privacy Policy on this page.These changes are effective immediately after they are posted on this page.\r\n\r\n\r\nContact Us\r\n\r\n\r\nIf you have any questions or suggestions about our Privacy Policy, do not hesitate to contact us.";
            await Navigation.PushAsync(new lanvodor.views.AboutInfo("Privacy Policy", policy));
        }

    }
}
