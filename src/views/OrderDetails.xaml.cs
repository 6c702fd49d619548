/*
 * Shows the line items and totals of the order whose number is stored in preferences under
 * "orderNo". Each time the page appears, a loading dialog wraps RefreshCart. When online,
 * RefreshCart fetches the cart JSON from the mobile API and caches it per order number. It then
 * rebuilds the list and totals from that cache.
 */
using System;
using System.Collections.Generic;
using Acr.UserDialogs;
using lanvodor.model;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace lanvodor.views
{
    public partial class OrderDetails : ContentPage
    {
        /// <summary>
        /// One client per page instance, reused by every refresh.
        /// </summary>
        System.Net.Http.HttpClient _client = new System.Net.Http.HttpClient();
        public OrderDetails()
        {
            InitializeComponent();
            // The header reads the order number once, at construction, showing "0" if none is
            // stored.
            lbl_header.Text = "ORDER NO :: " + Preferences.Get("orderNo", "0");
        }

        protected override async void OnAppearing()
        {


            // The using block closes the loading dialog once RefreshCart finishes, and
            // base.OnAppearing runs only after that.
            using (UserDialogs.Instance.Loading("Loading..."))
            {

                await RefreshCart();

            }

            base.OnAppearing();


        }
        protected async System.Threading.Tasks.Task RefreshCart()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {

                try
                {

                    // The URL is the configured web address plus the GetCart query for the stored
                    // order number.
                    string url = Libraries.MobileConfig.GetWebAddress() + string.Format("mobile_api.aspx?data=GetCart&cartNo={0}",Preferences.Get("orderNo","0"));
                    var json = await _client.GetStringAsync(url);
                    // Caches the raw response under "orderitems_json" and the order number for the
                    // parse below.
                    Preferences.Set("orderitems_json" + Preferences.Get("orderNo", "0"), json);

                }
                catch (Exception ex)
                {


                    // Fetch errors only raise an alert; the cache-based rebuild below still runs.
                    UserDialogs.Instance.Alert("Error! " + ex.Message);

                }

            }
            else
            {

                UserDialogs.Instance.Alert("Sorry! No Internet Connection");
            }


            try
            {
                // Always reads the cached JSON rather than the response, so after a failed or
                // offline fetch this order's last cached lines are still shown. An empty cache
                // parses to "[]" and gives an empty list with totals of 00.
                List<CartModel> mlist = new List<CartModel>(JsonConvert.DeserializeObject<List<CartModel>>(Preferences.Get("orderitems_json" + Preferences.Get("orderNo", "0"), "[]")));

                lv_menuList.FlowItemsSource = mlist;



                // These layout settings are reapplied on every refresh and give a single column.
                lv_menuList.FlowUseAbsoluteLayoutInternally = true;
                lv_menuList.FlowColumnCount = 1;
                lv_menuList.FlowRowBackgroundColor = Color.Transparent;




                lv_menuList.FlowColumnExpand = DLToolkit.Forms.Controls.FlowColumnExpand.Proportional;

                double TotalAccrued = 0;
                foreach (var item in mlist)
                {

                    TotalAccrued = TotalAccrued + item.total_amount;

                }

                // For example, items of 2500 and 1500 show a subtotal of "4,000" and a final total
                // of "5,000", because a flat 1000 is added.
                lbl_subtotal.Text = TotalAccrued.ToString("0,0");
                lbl_finaltotal.Text = (TotalAccrued+1000).ToString("0,0");
            }
            catch (Exception)
            {

                // This is reached when the cache holds invalid JSON or the literal null, since
                // passing null to the List constructor throws.
                lbl_subtotal.Text = "0";
                lbl_finaltotal.Text = "0";
                lbl_service.Text = "0";

                UserDialogs.Instance.Toast("Order has no Items");
            }
        }
        private void lv_featuredList_FlowItemTapped(object sender, ItemTappedEventArgs e)
        {

        }

        private async void lv_menuList_FlowItemTapped(object sender, ItemTappedEventArgs e)
        {
            var item = (CartModel)e.Item;
            // Offers change-quantity and delete actions, titled with the tapped product's name.
            await UserDialogs.Instance.ActionSheetAsync(item.product_name, "Cancel", null, null, "Change Quantity", "Delete Item");


        }
    }
}
