/*
 * Code-behind for a client profile page built on Xamarin.Forms. Each time the page appears, and on
 * pull-to-refresh, it downloads the signed-in user's profile JSON into Preferences and then
 * rebuilds a one-column flow list of menu entries. Tapping an entry is dispatched by its label
 * text to navigation, a static text page, a logout confirmation, or a two-step password change.
 * Every server call builds its URL from MobileConfig.GetWebAddress() plus a data selector and the
 * escaped username stored in Preferences, and shares one HttpClient. Connectivity is checked
 * before each call, and failures are reported through UserDialogs alerts.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using Acr.UserDialogs;
using Xamarin.Essentials;

namespace lanvodor.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClientProfile : ContentPage
    {
        /// <summary>
        /// One HttpClient is created per page instance and reused by the profile fetch, password
        /// check and password change requests.
        /// </summary>
        HttpClient _client = new HttpClient();

        public ClientProfile()
        {
            InitializeComponent();
        }


        /// <summary>
        /// The method is async void, so callers do not wait for it. The fetch finishes and the list
        /// is rebuilt while the loading overlay is shown. The overlay is disposed before
        /// base.OnAppearing runs.
        /// </summary>
        protected override async void OnAppearing()
        {
            // Disposing the object returned by Loading hides the overlay, so the using block
            // scopes it to the fetch and the rebuild.
            using (UserDialogs.Instance.Loading("Loading...")) {

                await GetClientData();
                DisplayProfile();
            }
            base.OnAppearing();
        }


        /// <summary>
        /// Branches are checked top to bottom, and the first match wins. "My Orders" must match
        /// exactly. The other branches only test whether the label contains a substring, so "Terms
        /// &amp; Conditions" reaches the Terms branch.
        /// </summary>
        private async void lv_menuList_FlowItemTapped(object sender, ItemTappedEventArgs e)
        {
            MenuItemModel model = (MenuItemModel)e.Item;

            if (model.menu_label == "My Orders")
            {
                await this.Navigation.PushAsync(new MyOrders());

            }
            else if (model.menu_label.Contains("Terms"))
            {
                ShowTerms();

            }
            else if (model.menu_label.Contains("Wish"))
            {

            }
            else if (model.menu_label.Contains("Logout"))
            {
                // ConfirmAsync returns true only for the "Yes" button. Cancel leaves the session
                // untouched.
                Boolean Cf = await UserDialogs.Instance.ConfirmAsync("Do you want to logout?", "Logout", "Yes", "Cancel");
                if (Cf)
                {
                    // Logout writes "-", which is the same fallback Preferences.Get uses when the
                    // key is missing. Later requests therefore send "-" as the username.
                    Preferences.Set("username", "-");
                    await Navigation.PopToRootAsync();
                }
            }
            else if (model.menu_label.Contains("Change"))
            {
                // If the prompt is cancelled, result is null. PasswordCheck turns that into an
                // empty string before posting.
                string result = await DisplayPromptAsync("Password Change", "Enter your current password...");
                await PasswordCheck(result);

            }
        }

        /// <summary>
        /// Posts the entered current password to the server for verification. On any reply other
        /// than "Denied", it asks for a new password and hands it to PasswordChange.
        /// </summary>
        protected async Task PasswordCheck(string CurrPass)
        {
            using (UserDialogs.Instance.Loading("Verifying Current Password..."))
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    try
                    {
                        // The username is percent-escaped so characters such as & or spaces cannot
                        // break the query string. A null value is replaced by an empty string
                        // first.
                        string api_url = lanvodor.Libraries.MobileConfig.GetWebAddress() + $"mobile_api.aspx?data=PasswordCheck&username={Uri.EscapeDataString(Preferences.Get("username", "-") ?? "")}";

                        // The password travels in the form-encoded POST body as field "pass", not
                        // in the URL. A null value is sent as an empty string.
                        var response = await _client.PostAsync(api_url, new FormUrlEncodedContent(new Dictionary<string, string> { ["pass"] = CurrPass ?? "" }));
                        // EnsureSuccessStatusCode throws for any non-2xx status. That exception
                        // lands in the catch below, so the body is read only for successful
                        // responses.
                        string response_txt = await response.EnsureSuccessStatusCode().Content.ReadAsStringAsync();

                        // The comparison is exact and case-sensitive. Any other successful body,
                        // including an empty one, counts as a passed check.
                        if (response_txt == "Denied")
                        {
                            UserDialogs.Instance.Alert("Access Denied. Check Email and Password.");
                            return;

                        }
                        else
                        {
                            // The "Verifying" overlay is still in scope here, so it stays open
                            // while the second prompt and the nested PasswordChange call run.
                            string result = await DisplayPromptAsync("Password Change", "Enter a new password...");
                            // Both a cancelled prompt (null) and an empty entry end the flow
                            // without contacting the server.
                            if (string.IsNullOrEmpty(result))
                            {
                                return;
                            }
                            await PasswordChange(result);

                        }

                    }
                    catch (Exception ex)
                    {
                        // Network errors, timeouts and non-success statuses all surface here as a
                        // single alert that includes the exception message.
                        UserDialogs.Instance.Alert("Error! " + ex.Message);
                    }


                }
                else
                {
                    UserDialogs.Instance.Alert("Sorry! No Internet Connection");
                }
            }


        }

        /// <summary>
        /// Posts the new password in the same form field and URL shape as PasswordCheck, but with
        /// the PasswordChange selector.
        /// </summary>
        protected async Task PasswordChange(string newPass)
        {
            using (UserDialogs.Instance.Loading("Updating Password..."))
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    try
                    {
                        string api_url = lanvodor.Libraries.MobileConfig.GetWebAddress() + $"mobile_api.aspx?data=PasswordChange&username={Uri.EscapeDataString(Preferences.Get("username", "-") ?? "")}";

                        var response = await _client.PostAsync(api_url, new FormUrlEncodedContent(new Dictionary<string, string> { ["pass"] = newPass ?? "" }));
                        string response_txt = await response.EnsureSuccessStatusCode().Content.ReadAsStringAsync();

                        // Whatever text the server returns is shown verbatim as a toast. Success
                        // and rejection are not told apart here.
                        UserDialogs.Instance.Toast(response_txt);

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


        /// <summary>
        /// Refreshes the locally cached profile JSON. Offline, or when the request fails, the
        /// previously saved value stays in Preferences.
        /// </summary>
        protected async Task GetClientData()
        {
            try
            {
                // The inner try handles request errors with an alert. The outer empty catch
                // swallows anything else, so OnAppearing and the refresh handler always go on to
                // DisplayProfile.
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    try
                    {
                        string api_url = lanvodor.Libraries.MobileConfig.GetWebAddress() + $"mobile_api.aspx?data=ClientProfile&username={Uri.EscapeDataString(Preferences.Get("username", "-") ?? "")}";

                        // The raw response is stored under "clientdata_json" without parsing. A
                        // malformed body is therefore saved as-is.
                        Preferences.Set("clientdata_json", await _client.GetStringAsync(api_url));

                    }
                    catch (Exception ex)
                    {
                        UserDialogs.Instance.Alert("Error! " + ex.Message);
                    }

                }
                else
                {
                    // No request is attempted. The last saved "clientdata_json", if any, is left
                    // in place.
                    UserDialogs.Instance.Alert("Caution! No Internet! Saved Data will be used");
                }

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// The list is rebuilt from scratch on every call. It does not depend on the fetched
        /// profile data.
        /// </summary>
        private void DisplayProfile()
        {

            // The labels here must match the text tests in lv_menuList_FlowItemTapped. Renaming an
            // entry can change which branch handles it.
            lv_menuList.FlowItemsSource = new List<MenuItemModel>() {
                new MenuItemModel("icon_orders.png","My Orders","-"),
                new MenuItemModel("icon_wishlist.png","Wishlist","-"),
                new MenuItemModel("icon_terms.png","Terms & Conditions","-")

            };

            // Flow Properties
            lv_menuList.FlowUseAbsoluteLayoutInternally = true;
            // A column count of 1 lays each menu item out as a full-width row.
            lv_menuList.FlowColumnCount = 1;
            lv_menuList.FlowRowBackgroundColor = Color.Transparent;
            // Proportional expansion lets items in a partially filled row widen to share the
            // remaining space.
            lv_menuList.FlowColumnExpand = DLToolkit.Forms.Controls.FlowColumnExpand.Proportional;
        }

        private void cmdEditProfile_Clicked(object sender, EventArgs e)
        {

        }


        /// <summary>
        /// Builds a fixed title and multi-paragraph text and shows them on an AboutInfo page. The
        /// text uses "\n" for line breaks.
        /// </summary>
        private void cmdAbout_Clicked(object sender, EventArgs e)
        {
            string Title = "About Mobile Obrovel";
            string msg = "Mobile Obrovel is a premium App for ordering from our restaurant at mbale. We offer the following services:" +
            "\n\n" +
            "1. Access to our entire menu\n" +
            "2. Instant ordering and payment via Mobile Money\n" +
            "3. Instant Delivery\n" +
            "4. 24/7 Support\n" +
            "\n" +
            "Feel free to order now and join our family of satisfied clients and customers" +
            "\n\n" +
            "As a restaurant Green Leaf Café is a coffee shop that aims to serve more coffee in the Elgon region, and also doubles as a restaurant. We pleaseure ourselves in delivering a high quality coffee and special cuisine that we prepare with passion. Visit us or order online and experience class.";

            // The push is not awaited, so the handler returns before the navigation completes.
            Navigation.PushAsync(new AboutInfo(Title, msg));
        }

        /// <summary>
        /// Shares ShowTerms with the menu's "Terms" branch, so both routes show the same page.
        /// </summary>
        private void cmdTerms_Clicked(object sender, EventArgs e)
        {
            ShowTerms();
        }

        /// <summary>
        /// Concatenates the policy text into one string and passes it, with its title, to an
        /// AboutInfo page. Paragraphs are separated by "\n\n".
        /// </summary>
        private void ShowTerms()
        {
            string Title = "PRIVACY POLICY";
            string msg = "Mobile Obrovel is a Free app. This SERVICE is provided at no cost and is intended for use as is.\n\n" +
            "This page is used to inform visitors regarding our policies with the collection, use, and disclosure of Personal Information if anyone decided to use our Service.\n\n" +
            "If you choose to use our Service, then you agree to the collection and use of information in relation to this policy.The Personal Information that we collect is used for providing and improving the Service.We will not use or share your information with anyone except as described in this Privacy Policy.\n\n" +
            "\n" +
            "The terms used in this Privacy Policy have the same meanings as in our Terms and Conditions, which is accessible at Mobile Obrovel unless otherwise defined in this Privacy Policy.\n\n" +
            "\n" +
            "Information Collection and Use\n\n" +
            "For a better experience, while using our Service, we may require you to provide us with certain personally identifiable information, including but not limited to Phone Contact, Email, Office Location and address. The information that we request will be retained by us and used as described in this privacy policy.\n\n" +
            "The app does use third party services that may collect information used to identify you.\n\n" +
            "Link to privacy policy of third party service providers used by the app\n\n" +
            "Google Play Services\n\n" +
            "Log Data\n\n" +
            "We want to inform you that whenever you use our Service, in a case of an error in the app we collect data and information(through third party products) on your phone called Log Data. This Log Data may include information such as your device Internet Protocol(“IP”) address, device name, operating system version, the configuration of the app when utilizing our Service, the time and date of your use of the Service, and other statistics.\n\n" +
            "Service Providers\n\n" +
            "We may employ third-party companies and individuals due to the following reasons:\n\n" +
            "To facilitate our Service;\n" +
            "To provide the Service on our behalf;\n" +
            "To perform Service - related services; or\n" +
            "To assist us in analyzing how our Service is used.\n\n" +
            "We want to inform users of this Service that these third parties have access to your Personal Information.The reason is to perform the tasks assigned to them on our behalf. However, they are obligated not to disclose or use the information for any other purpose.\n\n" +
            "Security\n\n" +
            " We value your trust in providing us your Personal Information, thus we are striving to use commercially acceptable means of protecting it.But remember that no method of transmission over the internet, or method of electronic storage is 100 % secure and reliable, and we cannot guarantee its absolute security.\n\n" +
            "Links to Other Sites\n\n" +
            "This Service may contain links to other sites.If you click on a third - party link, you will be directed to that site.Note that these external sites are not operated by us.Therefore, we strongly advise you to review the Privacy Policy of these websites.We have no control over and assume no responsibility for the content, privacy policies, or practices of any third - party sites or services.\n\n" +
            "Children’s Privacy\n\n" +
            "These Services do not address anyone under the age of 13. We do not knowingly collect personally identifiable information from children under 13.In the case we discover that a child under 13 has provided us with personal information, we immediately delete this from our servers.If you are a parent or guardian and you are aware that your child has provided us with personal information, please contact us so that we will be able to do necessary actions.\n\n" +
            "Changes to This Privacy Policy\n\n" +
            "We may update our Privacy Policy from time to time.Thus, you are advised to review this page periodically for any changes. We will notify you of any changes by posting the new Privacy Policy on this page.These changes are effective immediately after they are posted on this page.\n\n" +
            "\n" +
            "Contact Us\n\n" +
            "If you have any questions or suggestions about our Privacy Policy, do not hesitate to contact us. Email: info@greenleafcafe.example | +256";

            Navigation.PushAsync(new AboutInfo(Title, msg));
        }

        /// <summary>
        /// Runs the same fetch-then-rebuild sequence as OnAppearing, triggered by the list's
        /// pull-to-refresh gesture.
        /// </summary>
        private async void lv_menuList_Refreshing(object sender, EventArgs e)
        {
            using (UserDialogs.Instance.Loading("Loading..."))
            {
                await GetClientData();
                DisplayProfile();
                // The list's refresh spinner is cleared only after the fetch and rebuild. Without
                // this line it would keep spinning, because the list does not reset IsRefreshing
                // by itself.
                lv_menuList.IsRefreshing = false;
            }
        }
    }
}
