/*
 * Shows the signed-in user's order history as a one-column flow list, newest first. Each time the
 * page appears, RefreshCart downloads the history as JSON under a loading dialog and caches it in
 * Preferences under "orders_json". The list is always built from that cache, so an offline or
 * failed fetch falls back to the last saved copy, or to an empty list. Tapping an order asks for
 * confirmation, stores its ID under "orderNo" and pushes OrderDetails.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Net.Http;
using System.Threading.Tasks;
using Acr.UserDialogs;

using lanvodor.model;
using MobileConfig = lanvodor.Libraries.MobileConfig;

using Newtonsoft.Json;

using Plugin.StoreInfo;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lanvodor.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyOrders : ContentPage
    {
        /// <summary>
        /// One client is reused for every refresh made by this page instance.
        /// </summary>
        HttpClient _client = new HttpClient();
        public MyOrders()
        {
            InitializeComponent();
        }

        protected async override void OnAppearing()
        {
            // The loading dialog closes when the using block ends, after RefreshCart has
            // completed.
            using (UserDialogs.Instance.Loading("Loading Orders..."))
            {
                await RefreshCart();
            }
            base.OnAppearing();
        }

        protected async Task RefreshCart()
        {
            var access = Connectivity.NetworkAccess;

            if (access == NetworkAccess.Internet)
            {
                try
                {
                    // The username defaults to "0" when none has been stored.
                    String fullUrl = MobileConfig.GetWebAddress() + String.Format("mobile_api.aspx?data=OrderHistory&username={0}", Preferences.Get("username", "0"));
                    // The cache is replaced only after a successful download; on an exception the
                    // previous JSON is kept.
                    Preferences.Set("orders_json", await _client.GetStringAsync(fullUrl));
                }catch(Exception e)
                {
                    UserDialogs.Instance.Alert("Error! " + e.Message);
                }
            }
            else
            {
                UserDialogs.Instance.Alert("Sorry! No Internet Connection");
            }
            try
            {
                // The "[]" default gives an empty list when nothing has been cached yet.
                var allModels = new List<OrderModel>(JsonConvert.DeserializeObject<List<OrderModel>>(Preferences.Get("orders_json", "[]")));
                // Sorting by descending ID shows IDs 3, 7, 5 as 7, 5, 3.
                lv_menuList.FlowItemsSource = allModels.OrderByDescending(x => x.ID).ToList();
                lv_menuList.FlowColumnCount = 1;
                lv_menuList.FlowRowBackgroundColor = Color.Transparent;
                lv_menuList.FlowUseAbsoluteLayoutInternally = true;
                lv_menuList.FlowColumnExpand = DLToolkit.Forms.Controls.FlowColumnExpand.Proportional;
            }catch(Exception e)
            {
                UserDialogs.Instance.Alert("Error! " + e.Message);
            }
        }

        private void lv_featuredList_FlowItemTapped(object sender, ItemTappedEventArgs e)
        {

        }

        async void lv_menuList_FlowItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The cast relies on the list items being the OrderModel objects set in RefreshCart.
            var order = (OrderModel)e.Item;
            if(await UserDialogs.Instance.ConfirmAsync("View Details?", "Order No: " + order.ID.ToString(), "Yes", "Cancel"))
            {
                // The ID is stored before the push, so it is already set when OrderDetails is
                // created.
                Preferences.Set("orderNo", order.ID.ToString());
                await Navigation.PushAsync(new OrderDetails());
            }
        }
    }
}
