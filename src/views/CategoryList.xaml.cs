/*
 * Shows categories from a web endpoint as a two-column grid whenever the page appears, and opens
 * FullMenu for a tapped category. OnAppearing wraps RefreshLatest in a loading dialog. When
 * online, RefreshLatest saves the downloaded JSON under "category_json", then binds whatever that
 * preference holds, so the last good download still shows offline or after an error. Tapping saves
 * the category's name and ID as preferences.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;

using Acr.UserDialogs;
using MobileConfig = lanvodor.Libraries.MobileConfig;
using Newtonsoft.Json;

using Xamarin.Forms;
using Xamarin.Essentials;
using lanvodor.model;

namespace lanvodor.views
{
    public partial class CategoryList : ContentPage
    {
        /// <summary>
        /// One client per page instance, reused on every refresh.
        /// </summary>
        HttpClient _client = new HttpClient();
        public CategoryList()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            using (UserDialogs.Instance.Loading("Loading..."))
            {
                await RefreshLatest();
            }
            base.OnAppearing();
        }
        protected async System.Threading.Tasks.Task RefreshLatest()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    string sUrl;
                    sUrl = MobileConfig.GetWebAddress() + String.Format("mobile_api.aspx?data=Categories");
                    Preferences.Set("category_json", await _client.GetStringAsync(sUrl));
                }
                catch (Exception e)
                {
                    UserDialogs.Instance.Alert("Error! " + e.Message);
                }
            }
            else
            {
                UserDialogs.Instance.Alert("Sorry! No Internet Connection");
            }
            // With nothing stored yet, the "[]" default gives an empty list, so the grid is empty
            // rather than failing.
            List<CategoryModel> category_list = new List<CategoryModel>(JsonConvert.DeserializeObject < List<CategoryModel>>(Preferences.Get("category_json", "[]")));
            lv_menuList.FlowItemsSource = category_list;
            lv_menuList.FlowUseAbsoluteLayoutInternally = true;
            lv_menuList.FlowColumnCount = 2;
            lv_menuList.FlowRowBackgroundColor = Color.Transparent;
            lv_menuList.FlowColumnExpand =  DLToolkit.Forms.Controls.FlowColumnExpand.None;
            
        }

        void lv_featuredList_FlowItemTapped(object sender, ItemTappedEventArgs e)
        {
            
        }

        void lv_menuList_FlowItemTapped(object sender, ItemTappedEventArgs e)
        {
            CategoryModel item = e.Item as CategoryModel;

            // The name is saved upper-cased and the ID as text, because preferences hold strings
            // here.
            Preferences.Set("CatName", item.category_name.ToUpper());
            Preferences.Set("CatID", item.ID.ToString());
            


            // Both preferences are written before FullMenu is constructed, so they are set when it
            // starts.
            Navigation.PushAsync(new FullMenu());
        }
    }
}
