/*
 * Builds an admin screen with three tabs (dashboard, jobs for the stored user number, and all
 * payments), with the tab bar at the bottom on Android. Each time the page appears, it sends the
 * stored Firebase ID and user number to the server. Click handlers open account, message and
 * client pages, or clear stored user details and end the process.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using lanvodor.model;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace lanvodor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdminMain : Xamarin.Forms.TabbedPage
    {
        /// <summary>
        /// One client per page instance, reused for every UpdateFirebaseID call.
        /// </summary>
        HttpClient _client = new HttpClient();


        public AdminMain()
        {
            InitializeComponent();
            On<Xamarin.Forms.PlatformConfiguration.Android>().SetToolbarPlacement(ToolbarPlacement.Bottom);

            var dashboard = new AdminDashboard { Icon = "home_icon_1.png", Title = "DASHBOARD" };
            Children.Add(dashboard);

            // Preferences returns 0 when no user_no is stored, so the jobs page then receives "0".
            var jobs = new ClientProjects(Preferences.Get("user_no", 0).ToString()) { Icon = "jobs_icon_1.png", Title = "JOBS" };
            Children.Add(jobs);

            var payments = new PaymentsList("All") { Icon = "payments_icon_1.png", Title = "PAYMENTS" };
            Children.Add(payments);
        }

        /// <summary>
        /// Sends a GET whose query carries FirebaseID (default "000") and user_no (default 0); the
        /// response body is ignored, and errors surface only as an alert.
        /// </summary>
        async Task UpdateFirebaseID()
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                await DisplayAlert("Warning", "No Internet Connection", "OK");
            }
            else
            {
                try
                {
                    var myUrl = MobileConfig.AppLink + String.Format("datamanager.aspx?Data=UpdateFirebaseID&FirebaseID=" + Preferences.Get("FirebaseID", "000") + "&EngID=" + Preferences.Get("user_no", 0));

                    await _client.GetStringAsync(myUrl);
                }
                catch (Exception e)
                {
                    await DisplayAlert("Error!", "Error Occured [" + e.Message + "]", "OK");
                }
            }

        }

        protected override async void OnAppearing()
        {
            // The request, or any alert, is awaited before base.OnAppearing runs, and it repeats
            // on every appearance.
            await UpdateFirebaseID();

            base.OnAppearing();
        }

        async void cmdSMSCentre_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ClientMain());
        }

        protected override bool OnBackButtonPressed()
        {
            // Exit ends the process, so the return below is never reached.
            System.Environment.Exit(0);

            return base.OnBackButtonPressed();
        }
        async void cmdLogout_Clicked(object sender, EventArgs e)
        {
            // Overwrites these four keys with "-"; user_no and FirebaseID stay stored.
            Preferences.Set("username", "-");
            Preferences.Set("phone", "-");
            Preferences.Set("full_names", "-");
            Preferences.Set("role", "-");

            System.Environment.Exit(0);
        }

        async void cmdMyAccount_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new MyAccount());
        }       

        async void cmdUserMsg_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new UserMessages());
        }       
    }
}
