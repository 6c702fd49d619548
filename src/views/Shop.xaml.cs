/**************************************/
#region Dependencies 
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Xml.Serialization;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using DLToolkit.Forms.Controls;

using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using lanvodor.model;
using MobileConfig = lanvodor.Libraries.MobileConfig;
#endregion
/**************************************/
namespace lanvodor.views
{
    /**************************************/
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Shop : ContentPage
    {
        /**************************************/
        #region Var Param
        HttpClient _client = new HttpClient();

        #endregion
        /**************************************/
        #region Constructors
        public Shop()
        {
            // The constructor stores "UGX" as the currency before the page first appears.
            // OnAppearing later checks this key to choose which code to fetch.
            InitializeComponent();
            Preferences.Set("Currency", "UGX");
        }
        #endregion
        /**************************************/
        #region operations
        protected override void OnDisappearing()
        {
            // Every time the page leaves view, the stored search text is reset to "-".
            Xamarin.Essentials.Preferences.Set("SearchText", "-");
            base.OnDisappearing();
        }

        /*********************/
        protected override async void OnAppearing()
        {
            // The loading dialog is disposed at the end of this block, so it covers all four
            // awaited steps. The steps run strictly in order: featured list, latest list, cart,
            // then exchange rate.
            using (UserDialogs.Instance.Loading("Loading..."))
            {
                await RefreshFeatured();
                await RefreshLatest();
                await CartInitialiser();
                // The currency code is only fetched as "USD" when no Currency preference has been
                // stored. Otherwise "-" is passed, and CurrencyInitialiser looks that code up in
                // the rates table.
                if (Preferences.Get("Currency", "-") == "-")
                {
                    await CurrencyInitialiser("USD");
                }
                else
                {
                    await CurrencyInitialiser("-");
                }
               
            }
            base.OnAppearing();
        }

        void menuList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
        }

        protected async Task RefreshFeatured()
        {
            var myDataList = new List<ProductModel>();
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    string url = MobileConfig.GetWebAddress() + string.Format("mobile_api.aspx?data=Featured");
                    // The raw JSON is cached in preferences rather than parsed here. When the
                    // download fails or the device is offline, the deserialisation below still
                    // runs on the last cached JSON, or on "[]" if nothing was ever stored.
                    Preferences.Set("featured_json", await _client.GetStringAsync(url));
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

            /**********/
            myDataList = new List<ProductModel>(JsonConvert.DeserializeObject<List<ProductModel>>(Preferences.Get("featured_json", "[]")));
            lv_featuredList.FlowItemsSource = myDataList; lv_featuredList.FlowUseAbsoluteLayoutInternally = true;
            // The featured grid is laid out as two columns with a transparent row background.
            lv_featuredList.FlowColumnCount = 2; lv_featuredList.FlowRowBackgroundColor = Color.Transparent;
            lv_featuredList.FlowColumnExpand = FlowColumnExpand.Both;
        }

        /*********************/
        protected async Task CartInitialiser()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    // "0" is the default for a missing key, so a new cart is created only when no
                    // cart number has been saved on this device.
                    if (Preferences.Get("cartno", "0") == "0")
                    {
                        var cartNo = NextCartNumber().ToString();
                        // The username falls back to the generated cart number when no user is
                        // stored. The server's reply, not the generated number, becomes the saved
                        // cart number.
                        string url = MobileConfig.GetWebAddress() + string.Format("mobile_api.aspx?data=CreateCart&cartNo={0}&username={1}", cartNo, Preferences.Get("username", cartNo));
                        var results = await _client.GetStringAsync(url);
                        Preferences.Set("cartno", results);
                        UserDialogs.Instance.Toast("New Cart Created. No: " + results);
                    }
                    else
                    {
                        // The item count comes from the "cartItems" preference, which AddCartItem
                        // overwrites with each server reply. With no stored value it reads "0".
                        UserDialogs.Instance.Toast("Your Cart has " + Preferences.Get("cartItems", "0") + " Items");
                    }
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

        /*********************/
        private static int NextCartNumber()
        {
            var bytes = new byte[4];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }
            // The random 32-bit value is reduced modulo 89999 and offset by 10000, giving a number
            // from 10000 to 99998. For example, a raw value of 90000 leaves remainder 1 and yields
            // 10001.
            return 10000 + (int)(BitConverter.ToUInt32(bytes, 0) % 89999u);
        }

        /*********************/
        protected async Task AddCartItem(int ItemID)
        {
            using (UserDialogs.Instance.Loading("Adding Item..."))
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    try
                    {
                        // The stored cart number is sent, or "0" if CartInitialiser never saved
                        // one.
                        string url = MobileConfig.GetWebAddress() + string.Format("mobile_api.aspx?data=AddItem&cartNo={0}&itemID={1}", Preferences.Get("cartno", "0"), ItemID);
                        var results = await _client.GetStringAsync(url);
                        // The server's reply is treated as the cart's new item count. It is saved
                        // for the toast in CartInitialiser and shown in the toast below.
                        Preferences.Set("cartItems", results);
                        UserDialogs.Instance.Toast("Item Added. Cart has " + results + " Items");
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

        /*********************/
        protected async Task AddWishlist(int ItemID)
        {
            using (UserDialogs.Instance.Loading("Adding Item..."))
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    try
                    {
                        string uname = Preferences.Get("username", "-");
                        string url = MobileConfig.GetWebAddress() + string.Format("mobile_api.aspx?data=AddWishlist&username={0}&itemID={1}", uname, ItemID);
                        var results = await _client.GetStringAsync(url);
                        // The server's text reply is shown directly as the toast, whether it
                        // reports success or not.
                        UserDialogs.Instance.Toast(results);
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

        /*********************/
        protected async Task RefreshLatest()
        {
            /**********/
            var myDataList = new List<ProductModel>();
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    string url = MobileConfig.GetWebAddress() + string.Format("mobile_api.aspx?data=Latest");
                    // As with the featured list, the JSON is cached under "latest_json", and a
                    // failed or skipped download leaves the older cache in use.
                    Preferences.Set("latest_json", await _client.GetStringAsync(url));
                    // This dismisses the loading dialog that OnAppearing opened. It therefore
                    // disappears after the latest list downloads, while the cart and currency
                    // steps are still running.
                    UserDialogs.Instance.HideLoading();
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

            /**********/
            myDataList = new List<ProductModel>(JsonConvert.DeserializeObject<List<ProductModel>>(Preferences.Get("latest_json", "[]")));
            int nodes = myDataList.Count;
            var ppmodel = new ProductModel();
            // The list height scales with the item count so it can sit inside the page without its
            // own scrolling. For example, 10 items give 10 card heights divided by 1.7, about 5.9
            // card heights.
            lv_menuList.HeightRequest = (ppmodel.fcardHeight * nodes) / 1.7;
            lv_menuList.FlowItemsSource = myDataList; lv_menuList.FlowUseAbsoluteLayoutInternally = true;
            lv_menuList.FlowColumnCount = 2; lv_menuList.FlowRowBackgroundColor = Color.Transparent;
            lv_menuList.FlowColumnExpand = FlowColumnExpand.Both;
        }
        #endregion
        /**************************************/
        #region Actions
        async void lv_featuredList_FlowItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The item is cast to ProductModel, which the list's source always holds because it is
            // built from deserialised ProductModel lists.
            var product = (ProductModel)e.Item;
            // ProductDetails is constructed without arguments, so these four preference keys are
            // the only hand-off of the chosen product shown here.
            Preferences.Set("curProdID", product.ID.ToString());
            Preferences.Set("curProdName", product.productname);
            Preferences.Set("curProdPrice", product.price_data);
            Preferences.Set("curProdDesc", product.description);
            await Navigation.PushAsync(new ProductDetails());
        }

        async void lv_menuList_FlowItemTapped(object sender, ItemTappedEventArgs e)
        {
            // This handler does the same hand-off as the featured-list handler, writing the same
            // keys, so both lists open ProductDetails the same way.
            var product = (ProductModel)e.Item;
            Preferences.Set("curProdID", product.ID.ToString());
            Preferences.Set("curProdName", product.productname);
            Preferences.Set("curProdPrice", product.price_data);
            Preferences.Set("curProdDesc", product.description);
            await Navigation.PushAsync(new ProductDetails());
        }

        async void cmdFullMenu_Clicked(object sender, EventArgs e)
        {
            // Category ID "0" together with the "ALL ITEMS" name is what this page stores before
            // opening the full menu.
            Preferences.Set("CatName", "ALL ITEMS");
            Preferences.Set("CatID", "0");
            await Navigation.PushAsync(new FullMenu());
        }

        void cmdLogin_Clicked(object sender, EventArgs e)
        {
            // A username of "-" is the logged-out marker. In that case the login page opens with
            // "Profile" as its argument; otherwise the account page opens.
            if (Preferences.Get("username", "-") == "-")
            {
                Navigation.PushAsync(new Login("Profile"));
            }
            else
            {
                Navigation.PushAsync(new MyAccount());
            }

        }

        async void cmdCategoryIcon_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new CategoryList());
        }

        async void cmdCart_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new Cart());
        }

        async void cmdShare_Clicked(object sender, EventArgs e)
        {
            var url = "";
            // The platform name is compared as a string. Any platform other than Android gets the
            // second store link.
            if (DeviceInfo.Platform.ToString() == "Android")
            {
                url = "https://play.google.com/store/apps/details?id=ixvilix.android";
            }
            else
            {
                url = "https://play.apple.com/store/apps/details?id=com.ecomm.ecommerceapp";
            }
            await Share.RequestAsync(new ShareTextRequest
            {
                Uri = url,
                Title = "Share Mobile Obrovel App",
                Text = "Download the latest Mobile Obrovel Mobile App and experience quality shopping at its best in African innovative products. Order and pay on Mobile.",
            });
        }

        async void cmdWishList_Clicked(object sender, EventArgs e)
        {
        }

        async void cmdCurrencyIcon_Tapped(object sender, EventArgs e)
        {
        }

        /*********************/
        protected async Task CurrencyInitialiser(string curr)
        {
            // The code is uppercased so that it matches the keys of the rates table.
            curr = curr.ToUpper();
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    // The download runs on a thread-pool thread because WebClient.DownloadString
                    // blocks. Any exception inside it surfaces at this await and is caught below.
                    await Task.Run(() =>
                    {
                        using (WebClient wc = new WebClient())
                        {
                            // The rates are always requested with USD as the base currency. The
                            // requested code is then looked up under the "rates" object of the
                            // reply.
                            var json = wc.DownloadString("https://api.exchangeratesapi.io/latest?base=" + "USD");
                            var data = JObject.Parse(json);
                            string rate = Convert.ToString(data["rates"][curr]);
                            // "UGX" is written as the currency whatever code was looked up. Only
                            // Rate depends on the response.
                            Preferences.Set("Currency", "UGX");
                            // Rate is stored as the parsed double. A missing code or an unparsable
                            // value throws here and falls into the catch block.
                            Preferences.Set("Rate", double.Parse(rate));
                        }
                    });
                }
                catch (Exception)
                {
                    // On any failure, the rate is reset to 1.0 with the same "UGX" currency, so
                    // later reads of Rate still get a number.
                    Preferences.Set("Currency", "UGX");
                    Preferences.Set("Rate", 1.0);
                }
            }
            else
            {
                // When offline, only the alert is shown, and the previously stored Currency and
                // Rate are left as they were.
                UserDialogs.Instance.Alert("Sorry! No Internet Connection");
            }
        }

        #endregion
        /**************************************/
    }
    /**************************************/
}
/**************************************/
