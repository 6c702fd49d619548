/*
 * Drives a dashboard page that, each time it appears, starts a five-second timer rotating a
 * three-banner carousel and fetches service categories and a product menu from the server. The
 * fetched JSON is cached, in application properties and preferences, before any list is drawn, so
 * offline or failed requests fall back to the last stored data. The page then reports the device's
 * last known location to the server and compares the installed version with the store version.
 * Taps hand data to other pages through preference keys or constructor arguments, and a stored
 * role decides whether a service tap opens a login or a new job.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Timers;
using Acr.UserDialogs;
using lanvodor.model;
using lanvodor.views;
using Newtonsoft.Json;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.StoreInfo;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace lanvodor
{
    public partial class ClientDashBoard : ContentPage
    {
        /// <summary>
        /// One client is shared by the category, menu and location requests for the page's
        /// lifetime.
        /// </summary>
        private readonly HttpClient _client = new HttpClient();

        /// <summary>
        /// Created in OnAppearing and disposed in OnDisappearing, so each appearance gets a new
        /// timer.
        /// </summary>
        public Timer timer;

        public ClientDashBoard()
        {
            // Must run first, because the named controls used below are created by it.
            InitializeComponent();

            // Phones get shorter lists; tablets and other idioms get roughly double the height.
            if (Device.Idiom == TargetIdiom.Phone)
            {
                cvBanners.HeightRequest = 170;
                lv_services.HeightRequest = 170;
            }
            else
            {
                cvBanners.HeightRequest = 340;
                lv_services.HeightRequest = 270;
            }

            var list = new List<string>
            {
                "https://www.servicehub.example/img/adverts/banner-1.jpg",
                "https://www.servicehub.example/img/adverts/banner-2.jpg",
                "https://www.servicehub.example/img/adverts/banner-3.jpg"
            };
            cvBanners.ItemsSource = list;

            // Replaces the idiom-based banner height set above, so the carousel always ends up at
            // ProductModel.AdItemHeight.
            cvBanners.HeightRequest = ProductModel.AdItemHeight;
        }

        protected override void OnDisappearing()
        {
            timer?.Dispose();
            base.OnDisappearing();
        }

        /// <summary>
        /// Fires on a timer thread, so the position change is sent to the main thread; after
        /// position 2 it wraps to 0, giving 0,1,2,0 over the three banners.
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            //Update UI Control
            Device.BeginInvokeOnMainThread(() =>
            {
                if (cvBanners.Position == 2)
                    cvBanners.Position = 0;
                else
                    cvBanners.Position += 1;
            });
        }

        private async void dashBoardList_FlowItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The tapped item is cast without a check, so the list must hold ProductModel items.
            var product = (ProductModel) e.Item;

            // ProductDetails takes no arguments, so these keys must be written before the push for
            // it to see the selected product.
            Preferences.Set("curProdID", product.ID.ToString());
            Preferences.Set("curProdName", product.productname);
            Preferences.Set("curProdPrice", product.price_data);
            Preferences.Set("curProdDesc", product.description);

            await Navigation.PushAsync(new ProductDetails());
        }


        protected override async void OnAppearing()
        {
            try
            {
                // 5000 ms with AutoReset repeats every five seconds, and Enabled starts it at
                // once; the handler is attached on the next line, before the first tick.
                timer = new Timer(TimeSpan.FromSeconds(5).TotalMilliseconds)
                {
                    AutoReset = true,
                    Enabled = true
                };
                timer.Elapsed += Timer_Elapsed;

                // The loading dialog is disposed when the block exits, also when an exception
                // jumps to the catch below.
                using (UserDialogs.Instance.Loading("Loading..."))
                {
                    // Both loads are awaited, so the category and menu requests run one after the
                    // other.
                    await RefreshCategories();
                    await RefreshLatest();
                    DisplayData();


                    // Only the cached fix is used; when it is null, the server update is skipped
                    // and the stored mylat and mylong keep their earlier values.
                    var location = await Geolocation.GetLastKnownLocationAsync();
                    if (location != null)
                    {
                        await UpdateMyLocation(location.Latitude, location.Longitude);
                        Preferences.Set("mylat", location.Latitude);
                        Preferences.Set("mylong", location.Longitude);
                    }
                }
            }
            catch (Exception ex)
            {
            }

            // Kept in a separate try so a failed data load still lets the version check run.
            try
            {
                var result = await CrossStoreInfo.Current.GetAppInfo();

                // The version numbers are compared part by part, so "1.10" is newer than "1.9". A
                // null or malformed store version throws, and the empty catch then skips the prompt.
                var builtversion = new Version(CrossStoreInfo.Current.InstalledVersionNumber);
                var curversion = new Version(result?.StoreVersion);

                // Example: installed 1.2 and store 1.3 show the alert and then open the platform
                // store page; an equal or newer installed version shows nothing.
                if (builtversion < curversion)
                {
                    await UserDialogs.Instance.AlertAsync("You are using an old version. Please update");
                    if (Device.RuntimePlatform == Device.Android)
                        await Browser.OpenAsync("https://play.google.com/store/apps/details?id=com.example.servicehub",
                            BrowserLaunchMode.External);
                    else
                        await Browser.OpenAsync(
                            "https://apps.apple.com/ug/app/service-hub/id0000000000", BrowserLaunchMode.External);
                }
            }
            catch (Exception ex)
            {
            }

            base.OnAppearing();
        }

        #region Load Data

        /// <summary>
        /// Without internet or on a failed request, the cache is left untouched and the previous
        /// categories are drawn again.
        /// </summary>
        private async Task RefreshCategories()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                try
                {
                    var uri = MobileConfig.AppLink + string.Format("datamanager.aspx?Data=ServiceCategories");
                    var json = await _client.GetStringAsync(uri);
                    // Persisted so the categories survive an app restart and can be shown offline.
                    Xamarin.Forms.Application.Current.Properties["CategoriesData"] = json;
                    await Xamarin.Forms.Application.Current.SavePropertiesAsync();
                }
                catch (Exception ex)
                {
                    DisplayData();
                }
            else
                await DisplayAlert("Warning", "No Internet Connection", "OK");

            // Runs on every path, so the list always reflects whatever is cached.
            DisplayData();
        }

        /// <summary>
        /// Without internet or on error, the last stored menu, or "[]" if none, is still shown.
        /// </summary>
        protected async Task RefreshLatest()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                try
                {
                    var uri = Libraries.MobileConfig.GetWebAddress() + string.Format("mobile_api.aspx?data=FullMenu");
                    var json = await _client.GetStringAsync(uri);
                    Preferences.Set("fullmenu_json", json);
                }
                catch (Exception ex)
                {
                    UserDialogs.Instance.Alert("Error! " + ex.Message);
                }
            else
                UserDialogs.Instance.Alert("Sorry! No Internet Connection");

            // A parse error here is not caught in this method and goes up to the catch in
            // OnAppearing. Only the first ten products are shown, in two columns.
            var products =
                new List<ProductModel>(
                    JsonConvert.DeserializeObject<List<ProductModel>>(Preferences.Get("fullmenu_json", "[]")));
            lv_fundishop.FlowItemsSource = products.Take(10).ToList();
            lv_fundishop.FlowUseAbsoluteLayoutInternally = true;
            lv_fundishop.FlowColumnCount = 2;
            lv_fundishop.FlowRowBackgroundColor = Color.Transparent;
            lv_fundishop.FlowColumnExpand = DLToolkit.Forms.Controls.FlowColumnExpand.None;
        }

        /// <summary>
        /// Draws the first three cached categories in three columns; any exception, including a
        /// parse error, is swallowed and leaves the list unchanged.
        /// </summary>
        private void DisplayData()
        {
            try
            {
                // A null entry becomes an empty JSON array, so deserialization yields an empty
                // list.
                if (Xamarin.Forms.Application.Current.Properties["CategoriesData"] == null)
                    Xamarin.Forms.Application.Current.Properties["CategoriesData"] = "[]";

                var services =
                    new List<ServiceCategoryModel>(
                        JsonConvert.DeserializeObject<List<ServiceCategoryModel>>(Xamarin.Forms.Application.Current
                            .Properties["CategoriesData"].ToString()));
                lv_services.FlowItemsSource = services.Take(3).ToList();
                lv_services.FlowUseAbsoluteLayoutInternally = true;
                lv_services.FlowColumnCount = 3;
                lv_services.FlowRowBackgroundColor = Color.Transparent;
                lv_services.FlowColumnExpand = DLToolkit.Forms.Controls.FlowColumnExpand.None;
            }
            catch (Exception ex)
            {
            }
        }

        #endregion

        #region Button Handlers

        /// <summary>
        /// A null Text throws on Length and lands in the catch, which shows a similar alert.
        /// </summary>
        private async void txtSearch_SearchButtonPressed(object sender, EventArgs e)
        {
            try
            {
                if (txtSearch.Text.Length < 1)
                {
                    await DisplayAlert("Search Error!", "Please enter product name eg Switch and try again", "OK");
                }
                else
                {
                    // FullMenu reads the term from this preference key, so it is set before
                    // navigating.
                    Preferences.Set("SearchText", txtSearch.Text);
                    await Navigation.PushAsync(new FullMenu());
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Search Error!", "Please enter Search Term eg cement and try again", "OK");
            }
        }

        private void cmdSearch_Tapped(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Does nothing when offline; the response body is ignored and errors are shown as alerts.
        /// </summary>
        protected async Task UpdateMyLocation(double lat, double lon)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                var uri = "-";
                try
                {
                    // InvariantCulture keeps a decimal point in the coordinates, for example
                    // 0.3476 rather than 0,3476, and user_no falls back to 0 when not stored.
                    uri = MobileConfig.AppLink + string.Format(CultureInfo.InvariantCulture,
                              "DataManager.aspx?data=UpdateLocation&latitude={0}&longitude={1}&engID={2}",
                              lat, lon, Preferences.Get("user_no", 0));

                    await _client.GetStringAsync(uri);
                }
                catch (Exception ex)
                {
                    UserDialogs.Instance.Alert(ex.Message);
                }
            }
        }

        /// <summary>
        /// Returns the cached position if there is one. If there is none and geolocation is
        /// unavailable or disabled, it returns null without asking for a new fix.
        /// </summary>
        public async Task<Position> GetCurrentLocation()
        {
            Position position = null;

            try
            {
                var locator = CrossGeolocator.Current;
                locator.DesiredAccuracy = 100;

                position = await locator.GetLastKnownLocationAsync();

                if (position != null)
                    return position;

                if (!locator.IsGeolocationAvailable || !locator.IsGeolocationEnabled)
                    //not available or enabled
                    return null;


                // Waits up to 20 seconds for a new fix; the last argument asks the plugin to
                // include heading, and any exception leaves the result null.
                position = await locator.GetPositionAsync(TimeSpan.FromSeconds(20), null, true);
            }
            catch (Exception ex)
            {
            }

            if (position == null)
                return null;

            return position;
        }

        #endregion

        private void cv_ads_Tapped(object sender, EventArgs e)
        {
        }

        private async void cmd_allproducts_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new Shop());
        }

        private async void cmd_services_Tapped(object sender, EventArgs e)
        {
            // Passes the current search box text as is, even when it is empty.
            await Navigation.PushAsync(new SearchResults(txtSearch.Text));
        }

        private async void lv_fundishop_FlowItemTapped(object sender, ItemTappedEventArgs e)
        {
        }

        private async void lv_services_FlowItemTapped(object sender, ItemTappedEventArgs e)
        {
            // A "-" role, the default when nothing is stored, sends the user to log in first.
            if (Preferences.Get("role", "-") == "-")
            {
                await Navigation.PushAsync(new Login("Login"));
            }
            else
            {
                var selService = (ServiceCategoryModel) e.Item;
                // Opens a new job with the fixed value "675" and the tapped category's name.
                await Navigation.PushAsync(new NewJob("675", selService.category_name));
            }
        }
    }
}
