/*
 * Shows the service categories that match a search term. Each time the page appears, it asks the
 * server for matching categories, stores the raw JSON reply in the application properties so it is
 * kept across restarts, and binds the parsed list to the flow list. When there is no internet or
 * the request fails, the last stored JSON is shown instead. Tapping a category opens a new job
 * page for it, or the login page when no role is stored.
 */
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.StoreInfo;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using lanvodor.model;
using Newtonsoft.Json;
using System.Net;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Stormlion.PhotoBrowser;
using Acr.UserDialogs;

namespace lanvodor.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchResults : ContentPage
    {
        HttpClient _client = new HttpClient();
        /// <summary>
        /// Set once by the constructor and sent URL-escaped as the txt query parameter; a null
        /// value is sent as an empty value.
        /// </summary>
        string searchText = "";
        public SearchResults(string txt)
        {
            InitializeComponent();
            searchText = txt;
        }
        private async void membersList_FlowItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                user_model b = (user_model)e.Item;
                // Passes the tapped member's fields to the profile page, with the ID and rating
                // converted to strings.
                await Navigation.PushAsync(new DirectoryProfile(b.user_phone, b.user_email, b.full_name, b.ID.ToString(), b.photo, b.eng_rating.ToString()));
            }
            catch (System.Exception ex)
            {
                await DisplayAlert("SolviLia", "Error! " + ex.Message, "OK");
            }
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Exceptions from the refresh or display are swallowed, so a failed load leaves the
            // list as it was and shows no message.
            try
            {
                await RefreshCategories();
                DisplayData();
            }
            catch (System.Exception)
            {

            }


        }
        private async Task RefreshCategories()
        {
            // Check network connection
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    string _requestUri = MobileConfig.AppLink + string.Format("datamanager.aspx?Data=ServiceCategories&txt=" + Uri.EscapeDataString(searchText ?? "") + "");
                    var result = await _client.GetStringAsync(_requestUri);
                    // The previous cache is replaced only after a successful download, so a failed
                    // request keeps the last good data.
                    Application.Current.Properties["CategoriesData"] = result;
                    await Application.Current.SavePropertiesAsync();
                }
                catch (System.Exception)
                {
                    //check if local data exist and display it
                    DisplayData();
                }
            }
            else
            {
                await DisplayAlert("Warning", "No Internet Connection", "OK");
            }
            // Runs on every path, so the list shows the cached data even after the no-internet
            // warning.
            DisplayData();
        }
        private void DisplayData()
        {
            try
            {
                if (Application.Current.Properties["CategoriesData"] == null)
                {
                    // A null cache entry becomes an empty JSON array, which binds an empty list.
                    Application.Current.Properties["CategoriesData"] = "[]";
                }

                var data = new List<ServiceCategoryModel>(JsonConvert.DeserializeObject<List<ServiceCategoryModel>>(Application.Current.Properties["CategoriesData"].ToString()));

                dashBoardList.FlowItemsSource = data;
            }
            catch (System.Exception)
            {

            }
        }
        private void TxtSearchText_TextChanged(object sender, TextChangedEventArgs e)
        {

        }
        private async void dashBoardList_FlowItemTapped(object sender, ItemTappedEventArgs e)
        {
            //check if signed in else sign in
            if (Preferences.Get("role", "-") == "-")
            {
                //goto login page
                await Navigation.PushAsync(new Login("Login"));
            }
            else
            {
                ServiceCategoryModel b = (ServiceCategoryModel)e.Item;

                await Navigation.PushAsync(new NewJob("675", b.category_name));
            }
        }
    }
}
