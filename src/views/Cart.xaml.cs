/*
 * Shopping-cart page that loads the current cart from the mobile API, lists its lines and works
 * out subtotal, shipping and the amount to pay in the chosen currency. State is shared through
 * Preferences rather than fields: cart_json, carttotal and cartItems are written by RefreshCart;
 * ship_json is written by ShippingComboLoader; Currency and Rate are written by
 * CurrencyInitialiser; and ShipDataUpdate reads carttotal and ship_json to write paytotal. Order
 * matters, because ShipDataUpdate uses whatever carttotal and ship_json were stored last.
 * OnAppearing and the currency prompt both run the currency step before the cart refresh, and
 * tapping a cart line edits or deletes it on the server and then reloads the cart.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using DLToolkit.Forms.Controls;
using Newtonsoft.Json;
using System.Net;
using System.Net.Http;
using System.Linq;
using MobileConfig = lanvodor.Libraries.MobileConfig;
using lanvodor.model;
using Acr.UserDialogs;
using Xamarin.Essentials;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace lanvodor.views
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class Cart : ContentPage
    {
        /// <summary>
        /// One client instance serves every API request this page makes.
        /// </summary>
        HttpClient _client = new HttpClient();

        public Cart()
        {
            InitializeComponent();

            // Values are read from stored preferences only, before any network call, so the header
            // can show defaults ("0", "UGX") until OnAppearing rebuilds it.
            lbl_header.Text = "ORDER NO :: " + Preferences.Get("cartno", "0") + " | CURR :: " + Preferences.Get("Currency", "UGX");
            lbl_shipping.Text = "0";
            
        }

        protected async override void OnAppearing()
        {

            using (UserDialogs.Instance.Loading("Loading...")) // dispose() to make it hide
            {
                // The stored code defaults to "-"; a code the rate service does not list makes the
                // parse throw inside CurrencyInitialiser's try, so Currency and Rate keep their
                // earlier values.
                await CurrencyInitialiser(Preferences.Get("Currency", "-"));
                await RefreshCart();
                await ShippingRateInitialiser();
                await ShippingComboLoader();

                // Rebuilt here because the currency step above may have stored a new Currency.
                lbl_header.Text = "ORDER NO :: " + Preferences.Get("cartno", "0") + " | CURR :: " + Preferences.Get("Currency", "UGX");
            }


            base.OnAppearing();

        }

        /// <summary>
        /// The cart list is always rebuilt from the cached cart_json. When offline, this means the
        /// cart from the last successful fetch is shown.
        /// </summary>
        protected async Task RefreshCart()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    string sURL = MobileConfig.GetWebAddress() + "mobile_api.aspx?data=GetCart&cartNo=" + Preferences.Get("cartno", "0");
                    var content = await _client.GetStringAsync(sURL);

                    Preferences.Set("cart_json", content);
                
                }
                catch (Exception qEx)
                {
                    // Resetting the cache to an empty array makes the list below show no items
                    // instead of a stale cart.
                    Preferences.Set("cart_json", "[]");
                    UserDialogs.Instance.Alert("Error! " + qEx.Message);
                }
            }
            else
            {
                UserDialogs.Instance.Alert("Sorry! No Internet Connection");
            }
                        
            ////LOAD ALL ITEMS TO LIST VIEW////
            try
            {
                // If the server returns "null", the deserializer gives null and the List
                // constructor throws; a non-array response also throws. Both cases land in the
                // empty-cart branch below.
                List<CartModel> CartList = new List<CartModel>(JsonConvert.DeserializeObject<List<CartModel>>(Preferences.Get("cart_json", "[]")));

                lv_menuList.FlowItemsSource = CartList;
                lv_menuList.FlowUseAbsoluteLayoutInternally = true;
                lv_menuList.FlowColumnCount = 1;
                lv_menuList.FlowRowBackgroundColor = Color.Transparent;
                lv_menuList.FlowColumnExpand = FlowColumnExpand.Proportional;

                // Totals come from real_total_amount, and itemCount counts cart lines, not
                // quantities. Example: lines of 5000 and 2500 give a subtotal of "7,500" and a
                // final total of "8,500" (en-US group separator).
                double tAmount = 0;
                double itemCount = 0;
                foreach (CartModel CartItem in CartList)
                {
                    tAmount += CartItem.real_total_amount;
                    ++itemCount;
                }

                lbl_subtotal.Text = tAmount.ToString("0,0");
                // A fixed 1000 is added here. ShipDataUpdate then overwrites this label with
                // shipping included.
                lbl_finaltotal.Text = (tAmount + 1000d).ToString("0,0");

                // Stored as strings; ShipDataUpdate parses carttotal back with double.Parse, and
                // CartInitialiser shows cartItems in its toast.
                Preferences.Set("cartItems", itemCount.ToString());
                Preferences.Set("carttotal", tAmount.ToString());
                cmdCheckOut.IsEnabled = true;

                ShipDataUpdate();
            }
            catch (Exception qEx)
            {
                // Any failure while loading or summing is treated as an empty cart, and checkout
                // is disabled until a later refresh succeeds.
                lv_menuList.FlowItemsSource = null;

                Preferences.Set("cartItems", "0");
                lbl_subtotal.Text = "0";
                lbl_finaltotal.Text = "0";
                lbl_shipping.Text = "0";

                UserDialogs.Instance.Toast("Cart is Empty");
                cmdCheckOut.IsEnabled = false;
            }

        }

        /// <summary>
        /// Creates a server-side cart only when none is stored ("0"). The number actually kept is
        /// the server's reply, not the random value sent with the request. Random.Next excludes the
        /// upper bound, so the value sent is 10000 to 99998. That random value is also the username
        /// fallback.
        /// </summary>
        protected async Task CartInitialiser()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    if (Preferences.Get("cartno", "0") == "0")
                    {
                        string iCartNo = new Random().Next(10000, 99999).ToString();
                        string sURL = MobileConfig.GetWebAddress() + "mobile_api.aspx?data=CreateCart&cartNo=" + iCartNo + "&username=" + Preferences.Get("username", iCartNo);
                        var content = await _client.GetStringAsync(sURL);
                        Preferences.Set("cartno", content);
                        UserDialogs.Instance.Toast("New Cart Created. No: " + content);
                        
                    }
                    else 
                    {
                        UserDialogs.Instance.Toast("Your Cart has " + Preferences.Get("cartItems","0") + " Items");                        
                    }

                }
                catch (Exception qEx)
                {
                    UserDialogs.Instance.Alert("Error! " + qEx.Message);
                }
            }
            else
            {
                UserDialogs.Instance.Alert("Sorry! No Internet Connection");
            }
        }
     

        /// <summary>
        /// Downloads every shipping row, caches it as ship_json for ShipDataUpdate, and fills both
        /// pickers with ShippingModel objects.
        /// </summary>
        protected async Task ShippingComboLoader()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                        string sURL = MobileConfig.GetWebAddress() + "mobile_api.aspx?data=ShippingInfo";
                        var content = await _client.GetStringAsync(sURL);

                    //SAVE DATA AS SHIP_JSON//
                        Preferences.Set("ship_json", content);

                    //DESERIALISE RECIEVED DATA//
                    List<ShippingModel> ShipList = new List<ShippingModel>(JsonConvert.DeserializeObject<List<ShippingModel>>(Preferences.Get("ship_json", "[]")));

                    //BIND DESTINATION//
                    txtDestination.ItemsSource = ShipList.GroupBy(dest => dest.destination).Select(grp => grp.First()).ToList();
                    
                    //BIND DELIVERY OPTION//                        
                    txtDeliveryType.ItemsSource = ShipList.GroupBy(dest => dest.delivery_type).Select(grp => grp.First()).ToList();

                    //INIT DEFAULT SELECTION//
                    txtDeliveryType.SelectedIndex = 0;
                    
                }
                catch (Exception qEx)
                {
                    UserDialogs.Instance.Alert("Error! " + qEx.Message);
                }
            }
            else
            {
                UserDialogs.Instance.Alert("Sorry! No Internet Connection");
            }
        }

        /// <summary>
        /// WebClient.DownloadString blocks, so it runs on a worker thread. The rate of the current
        /// currency against a ZAR base is stored as ship_rate, and any failure leaves the earlier
        /// value in place.
        /// </summary>
        protected async Task ShippingRateInitialiser()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    await Task.Run(() =>
                    {
                        using (WebClient ExchangeClient = new WebClient())
                        {
                            String rates = ExchangeClient.DownloadString("https://api.exchangeratesapi.io/latest?base=ZAR");
                            JObject objRates = JObject.Parse(rates);
                            String ZarCurrent = System.Convert.ToString(objRates["rates"][Preferences.Get("Currency", "-")]);
                            Preferences.Set("ship_rate", double.Parse(ZarCurrent));
                        }

                    });
                }
                catch (Exception Qex)
                {
             
                }

            }
            else
            {
                UserDialogs.Instance.Alert("Sorry! No Internet Connection");
            }
        }

        private void lv_featuredList_FlowItemTapped(object sender, ItemTappedEventArgs e)
        {
            
        }

        /// <summary>
        /// ActionSheetAsync returns the label of the chosen button, which is compared as text
        /// below.
        /// </summary>
        private async void lv_menuList_FlowItemTapped(object sender, ItemTappedEventArgs e)
        {
            CartModel CartItem = (CartModel)e.Item;

            string action = await UserDialogs.Instance.ActionSheetAsync(CartItem.product_name, "Cancel", null, null, "Change Quantity", "Delete Item");
           
            if (action == "Delete Item")
            {
               if (await UserDialogs.Instance.ConfirmAsync("Do you want to delete this item ?", "Cart Item Deletion", "YES", "NO"))
                {
                    await DeleteItem(CartItem.ID);
                }
                // Runs even when deletion is declined, so the list is reloaded either way.
                await RefreshCart();
            }else if (action == "Change Quantity") 
            {
                try
                {
                    // Cancelling the prompt returns null, and non-numeric input makes Double.Parse
                    // throw. Both end in the silent return below with nothing sent.
                    string sqty = await DisplayPromptAsync("Quantity Update", "Enter Quantity");
                    double qty = Double.Parse(sqty);
                    // The new line total is unit price times quantity. Example: price 2500 and
                    // quantity 3 send qty "3" and total "7500".
                    double sTotal = CartItem.price * qty;
                    await AdjustQuantity(CartItem.ID,qty.ToString(),sTotal.ToString());
                    await RefreshCart();
                }
                catch(Exception qEx)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// A username of "-" (the default) is treated as not logged in, and the login page receives
        /// "Checkout" as its argument. A logged-in user must have both pickers set before the
        /// checkout page opens.
        /// </summary>
        private void cmdCheckOut_Clicked(object sender, EventArgs e)
        {
            if (Preferences.Get("username","-") == "-")
            {
                Navigation.PushAsync(new views.Login("Checkout"));
            }
            else
            {
                if (txtDeliveryType.SelectedItem == null || txtDestination.SelectedItem == null)
                {
                    UserDialogs.Instance.Alert("You MUST select a shipping option first");
                }
                else
                {
                   Navigation.PushAsync(new CheckOut());
                    return;
                }
               
            }
        }

        /// <summary>
        /// The loading dialog wraps the whole request, and the server's reply text is shown as-is
        /// in a toast.
        /// </summary>
        protected async Task DeleteItem(string ItemID)
        {
            using (UserDialogs.Instance.Loading("Deleting Item...")) // dispose() to make it hide
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    try
                    {
                        string sURL = MobileConfig.GetWebAddress() + "mobile_api.aspx?data=DeleteItem&cid=" + ItemID;
                        var content = await _client.GetStringAsync(sURL);
                        UserDialogs.Instance.Toast(content);
                    }
                    catch (Exception qEx)
                    {
                        UserDialogs.Instance.Alert("Error! " + qEx.Message);
                    }
                }
                else
                {
                    UserDialogs.Instance.Alert("Sorry! No Internet Connection");
                }
            }
        }

        /// <summary>
        /// Quantity and total arrive already formatted as strings and are appended to the query
        /// unchanged. A failed request reports the values that were sent rather than the exception.
        /// </summary>
        protected async Task AdjustQuantity(string ItemID, string qty, string total)
        {
            using (UserDialogs.Instance.Loading("Updating Quantity...")) // dispose() to make it hide
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    try
                    {
                        string sURL = MobileConfig.GetWebAddress() + "mobile_api.aspx?data=ChangeQty&cid=" + ItemID + "&qty=" + qty + "&total=" + total;
                        var content = await _client.GetStringAsync(sURL);
                        UserDialogs.Instance.Toast(content);
                        return;
                    }
                    catch (Exception qEx)
                    {
                        UserDialogs.Instance.Toast("Error! " + " | Qty:" + qty + " | Total:" + total + "CID:" + ItemID);
                        return;
                    }
                }
                else
                {
                    UserDialogs.Instance.Alert("Sorry! No Internet Connection");
                }
            }
        }

        /// <summary>
        /// The prompt returns null when Close is pressed, so only a non-null entry triggers the
        /// currency update and cart reload.
        /// </summary>
        private async void cmdCurrencyIcon_Tapped(object sender, EventArgs e)
        {
            string SelectedCurrency = await DisplayPromptAsync("Currency Setting", "Enter Currency [ USD | ZAR ]", "OK", "Close");

            if (SelectedCurrency != null)
            {
                using (UserDialogs.Instance.Loading("Updating Currency...")) // dispose() to make it hide
                {
                    await CurrencyInitialiser(SelectedCurrency);
                    await RefreshCart();
                    lbl_header.Text = "ORDER NO :: " + Preferences.Get("cartno", "0") + " | CUR :: " + Preferences.Get("Currency", "UGX");      
                }
            }
            else 
            {
                UserDialogs.Instance.Toast("Currency Change Cancelled");
            }

        }

        /// <summary>
        /// Uppercasing lets "usd" match rate keys. Rates use a UGX base, so Rate is the amount of
        /// the chosen currency per 1 UGX, and UGX itself gets 1 without a network call. curr must
        /// not be null.
        /// </summary>
        protected async Task CurrencyInitialiser(string curr)
        {
            curr = curr.ToUpper();

            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    if (curr != "UGX")
                    {
                        await Task.Run(() =>
                        {
                            using (WebClient ExchangeClient = new WebClient())
                            {
                                String rates = ExchangeClient.DownloadString("https://api.exchangeratesapi.io/latest?base=UGX");
                                JObject objRates = JObject.Parse(rates);
                                String rate = System.Convert.ToString(objRates["rates"][curr]);

                                Preferences.Set("Currency", curr);
                                Preferences.Set("Rate", double.Parse(rate));
                            }

                        });
                    }
                    else
                    {
                        Preferences.Set("Currency", "UGX");
                        Preferences.Set("Rate", 1d);
                    }
                   
                }
                catch (Exception Qex)
                {
                }

                // Runs whether or not the rate lookup succeeded, so shipping figures are
                // recalculated after every currency attempt.
                await ShippingRateInitialiser();
                ShipDataUpdate();                
            }
            else
            {
                UserDialogs.Instance.Alert("Sorry! No Internet Connection");
            }
        }

        private void txtDeliveryType_SelectedIndexChanged(object sender, EventArgs e)
        {
            ShipDataUpdate();
        }

        /// <summary>
        /// Recalculates shipping and the payable total from cached ship_json, carttotal and the two
        /// picker selections.
        /// </summary>
        private void ShipDataUpdate()
        {
            try
            {
                List<ShippingModel> ShipList = new List<ShippingModel>(JsonConvert.DeserializeObject<List<ShippingModel>>(Preferences.Get("ship_json", "[]")));

                ShippingModel curr_dest = (ShippingModel)txtDestination.SelectedItem;
                ShippingModel curr_type = (ShippingModel)txtDeliveryType.SelectedItem;

                //LOCATE PRICE FROM DATABASE//
                double ship_cost = ShipList.FindLast(delegate (ShippingModel s) { return s.destination == curr_dest?.destination && s.delivery_type == curr_type?.delivery_type; })?.amount ?? 0;

                lbl_shipping.Text = ship_cost.ToString("0,0");

                // Example: shipping 3000 and carttotal 7500 show "3,000", a final total of
                // "11,500", and store 11500 as paytotal.
                double final = ship_cost + double.Parse(Preferences.Get("carttotal", "0"));

                lbl_finaltotal.Text = (final + 1000d).ToString("0,0");

                Preferences.Set("paytotal", Math.Round(final + 1000d, 0));
               
            }
            catch (Exception qEx)
            {
                // If ship_json or carttotal cannot be parsed, only the shipping label is reset,
                // and the final total keeps its previous text.
                lbl_shipping.Text = "0";
            }
        }

        private void cmdShopping_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new views.Shop());
        }
    }
}
