/*
 * Shows a dashboard of summary figures for the signed-in user, read from a server endpoint keyed
 * by the stored "user_no". When the page appears, it fetches the figures and caches the raw JSON
 * in Preferences. It then sends the device's last known location to the server, stores that
 * location locally and draws the tiles. RefreshScreen only ever reads the cached JSON, so when
 * there is no internet or the fetch fails, the page shows whatever was cached before. OnAppearing
 * swallows any exception that reaches it.
 */
using Acr.UserDialogs;
using DLToolkit.Forms.Controls;
using lanvodor.model;
using Newtonsoft.Json;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lanvodor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdminDashboard : ContentPage
    {
        /// <summary>
        /// One client is shared by every request this page makes, for the life of the page.
        /// </summary>
        HttpClient _client = new HttpClient();
        public AdminDashboard()
        {
            InitializeComponent();

            // Shows "GUEST" when no name has been stored.
            lbl_header.Text = "WELCOME " + Preferences.Get("full_names", "GUEST").ToUpper();
        }

   


        private void dashBoardList_FlowItemTapped(object sender, ItemTappedEventArgs e)
        {

        }

        protected override async void OnAppearing()
        {
            try
            {
                // The loading dialog closes when the block exits, including when an exception
                // leaves it.
                using (UserDialogs.Instance.Loading("Loading...")){

                    // Runs first so the cache is current before the RefreshScreen call below;
                    // DataLoader also refreshes on success, so the tiles are drawn twice.
                    await DataLoader();

                    // Only the cached last location is used here; it may be stale or null, and
                    // then nothing is sent or stored.
                    var location = await Geolocation.GetLastKnownLocationAsync();

                    if (location != null)
                    {
                        await UpdateMyLocation(location.Latitude, location.Longitude);

                        // UpdateMyLocation catches its own errors, so these values are stored even
                        // if the upload failed.
                        Preferences.Set("mylat", location.Latitude);
                        Preferences.Set("mylong", location.Longitude);

                    }

                    RefreshScreen();
                }
            }
            catch (Exception)
            {

              
            }


            base.OnAppearing();
        }
        protected async Task UpdateMyLocation(double lat, double lon)
        {
            try
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    string _link = "-";
                    try
                    {
                        // InvariantCulture keeps the decimal point as "." (0.3476 rather than
                        // "0,3476") under any device culture; engID is 0 when no user number is
                        // stored.
                        _link = MobileConfig.AppLink + string.Format(CultureInfo.InvariantCulture, "DataManager.aspx?data=UpdateLocation&latitude={0}&longitude={1}&engID={2}", lat, lon, Preferences.Get("user_no", 0));
                        await _client.GetStringAsync(_link);
                    }
                    catch (Exception em)
                    {

                        UserDialogs.Instance.Alert(em.Message);
                    }
                }
            }
            catch (Exception e)
            {

               
            }
         
        }

        public async Task<Position> GetCurrentLocation()
        {
            Position position = null;

            try
            {
                var locator = CrossGeolocator.Current;
                // Requested accuracy, in metres.
                locator.DesiredAccuracy = 100;

                // A cached fix is returned at once; a fresh one is requested only when none is
                // cached and geolocation is both available and enabled.
                position = await locator.GetLastKnownLocationAsync();

                if (position != null)
                {
                    return position;
                }

                if (!locator.IsGeolocationAvailable || !locator.IsGeolocationEnabled)
                {
                    return null;
                }


                // Waits up to 20 seconds, and the final argument asks for heading too.
                position = await locator.GetPositionAsync(TimeSpan.FromSeconds(20), null, true);
            }
            catch (Exception e)
            {

               
            }


            // Any exception above leaves position null, so the caller gets null.
            if (position == null)
            {
                return null;
            }



            return position;
        }

        protected async Task DataLoader()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                string _link = "-";
                try
                {
                    _link = MobileConfig.AppLink + string.Format("DataManager.aspx?Data=EngineerDashBoard&engID={0}", Preferences.Get("user_no", 0));
                    string _resp = await _client.GetStringAsync(_link);
                    // An empty JSON array is treated as a refusal, and the previous cache is kept.
                    if (_resp != "[]")
                    {

                        Preferences.Set("admin_dash_data", _resp);

                        RefreshScreen();

                    }
                    else
                    {
                        await DisplayAlert(MobileConfig.AppName, "Permission Denied. Check and Try Again ", "OK");

                    }
                }
                catch (Exception xe)
                {
                    await DisplayAlert("General Error!  ", xe.Message + "", "Ok");

                }

            }
        }

        private void RefreshScreen()
        {
            try
            {
                // With nothing cached, "[]" yields an empty list and the tiles stay as they were.
                string dashdata = Preferences.Get("admin_dash_data", "[]");
                List<Dashboard_Model> list = new List<Dashboard_Model>(JsonConvert.DeserializeObject<List<Dashboard_Model>>(dashdata));

                // Each record replaces the whole tile list, so only the last record's figures stay
                // on screen.
                foreach (var data in list)
                {
                    dashBoardList.FlowItemsSource = new List<MenuItemModel>()
                       {
                            new MenuItemModel("ic_paid.png","Total Earnings [UGX]" ,data.TotalPaid.ToString("0,0") ),
                            new MenuItemModel("ic_muchuzi.png","Pending Payments" ,data.TotalUnpaid.ToString("0,0") ),
                            new MenuItemModel("ic_jobs.png","Completed Jobs" ,data.TotalJobs.ToString("0,0") ),
                            new MenuItemModel("ic_pending.png","Pending Jobs" ,data.TotalPendingJobs.ToString("0,0") ),
                            new MenuItemModel("ic_clients.png","Clients Served" ,data.TotalClients.ToString("0,0") ),
                            new MenuItemModel("ic_rating.png","Current Rating" ,Preferences.Get("rating", 5).ToString()  ),


                       };
                }
            }
            catch (Exception xe)
            {

                // Not awaited; the message includes the raw cached JSON to show what failed to
                // parse.
                DisplayAlert("Error! ", xe.Message + "Data: [" + Xamarin.Essentials.Preferences.Get("admin_dash_data", "[]") + "]", "Ok");


            }
        }
    }
}
