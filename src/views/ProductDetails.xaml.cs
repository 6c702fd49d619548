/*
 * Shows one product's details page. The name, price and description are read from stored
 * preferences. Photos and comments are fetched from the mobile API each time the page appears.
 * Fetched JSON is saved into preferences under a key ending in the product ID, and the page always
 * displays from that saved copy, so a failed or offline fetch falls back to the last stored result
 * or to an empty list. The tap handlers ask the user to confirm before adding to the cart or
 * wishlist, open the cart or rating screens, or open a zoomable photo browser built from the same
 * cached photo list.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using MobileConfig = lanvodor.Libraries.MobileConfig;
using lanvodor.model;
using System.Timers;
using Acr.UserDialogs;
using Xamarin.Essentials;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lanvodor.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductDetails : ContentPage
    {
        /// <summary>
        /// Every request this page makes shares this one client.
        /// </summary>
        HttpClient _client = new HttpClient();
        /// <summary>
        /// Disposed in OnDisappearing; its Elapsed handler is Timer_Elapsed, which advances the
        /// banner carousel.
        /// </summary>
        public Timer timer;

        public ProductDetails()
        {
            InitializeComponent();

            // When nothing is stored, the name shows "-", the price "0.00" and the description
            // "0".
            lbl_itemname.Text = Preferences.Get("curProdName", "-");
            lbl_price.Text = Preferences.Get("curProdPrice", "0.00");
            lbl_description.Text = Preferences.Get("curProdDesc", "0");

            UserDialogs.Instance.Toast("Tap Photo to zoom");

            // Phones get a banner height of 350 units and every other idiom gets 700.
            if(Device.Idiom == TargetIdiom.Phone)
            {
                cvBanners.HeightRequest = 350;
            } else
            {
                cvBanners.HeightRequest = 700;
            }
            
        }

        /// <summary>
        /// Sends the stored cart number ("0" when none) and the item ID as query parameters. The
        /// response body is saved under "cartItems" and shown in the toast as the cart's item
        /// count.
        /// </summary>
        protected async Task AddCartItem(int ItemID)
        {
            // The using block disposes the loading overlay when the block is left, including on
            // every early return and error path.
            using (UserDialogs.Instance.Loading("Adding Item...", null, null, true))
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    try
                    {
                        string addr = MobileConfig.GetWebAddress() + string.Format("mobile_api.aspx?data=AddItem&cartNo={0}&itemID={1}", Preferences.Get("cartno", "0"), ItemID);
                        var content = await _client.GetStringAsync(addr);
                        Preferences.Set("cartItems", content);
                        UserDialogs.Instance.Toast("Item Added. Cart has " + content + " Items");
                        return;
                    }
                    catch (Exception e)
                    {
                        UserDialogs.Instance.Alert("Error! " + e.Message, null, null);
                        return;
                    }
                }
                else
                {
                    UserDialogs.Instance.Alert("Sorry! No Internet Connection", null, null);
                    return;
                }
            }
        }

        /// <summary>
        /// Works like AddCartItem but keys the request by the stored username ("-" when none). It
        /// shows the raw server reply as a toast and stores nothing.
        /// </summary>
        protected async Task AddWishlist(int ItemID)
        {
            using (UserDialogs.Instance.Loading("Adding Item...", null, null, true))
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    try
                    {
                        string addr = MobileConfig.GetWebAddress() + string.Format("mobile_api.aspx?data=AddWishlist&username={0}&itemID={1}", Preferences.Get("username", "-"), ItemID);
                        var content = await _client.GetStringAsync(addr);
                        UserDialogs.Instance.Toast(content);
                        return;
                    }
                    catch (Exception e)
                    {
                        UserDialogs.Instance.Alert("Error! " + e.Message, null, null);
                        return;
                    }
                }
                else
                {
                    UserDialogs.Instance.Alert("Sorry! No Internet Connection", null, null);
                    return;
                }
            }
        }

        async void cmdCart_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new Cart());
        }

        /// <summary>
        /// Disposing the timer here stops Elapsed callbacks from moving the carousel after the page
        /// has gone.
        /// </summary>
        protected override void OnDisappearing()
        {
            timer?.Dispose();
            base.OnDisappearing();
        }

        /// <summary>
        /// Elapsed fires on a timer thread, so the position change is posted to the main thread.
        /// Position 1 wraps back to 0, so the carousel cycles 0, 1, 0, 1. Exceptions raised while
        /// scheduling are swallowed.
        /// </summary>
        void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                Device.BeginInvokeOnMainThread(() => {
                    if (cvBanners.Position == 1)
                    {
                        cvBanners.Position = 0;
                    }
                    else
                    {
                        cvBanners.Position = cvBanners.Position + 1;
                    }
                });
            }
            catch (Exception)
            {

            }

        }

        async void  cmdWishList_Clicked(object sender, EventArgs e)
        {
            bool answer = await DisplayAlert("Add to Wishlist", "Add to wishlist?", "Yes", "No");
            // Acts only on Yes. The product ID is parsed from "curProdID", giving 0 when none is
            // stored.
            if (answer)
            {
                //save to wishlist
                await AddWishlist(int.Parse(Preferences.Get("curProdID", "0"))); 
            }
        }

        protected async override void OnAppearing()
        {
            using (UserDialogs.Instance.Loading("Loading...", null, null, true))
            {
                // The two loads are awaited in order, photos first and then comments, under one
                // overlay. base.OnAppearing runs only after both finish.
                await DisplayPhotoSlider();
                await DisplayComments();
            }
            
            base.OnAppearing();
        }

        async protected Task DisplayPhotoSlider()
        {
            
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    // The query string is built by concatenation, so Format receives no
                    // placeholders.
                    string addr = MobileConfig.GetWebAddress() + string.Format("mobile_api.aspx?data=ProductImages&prodImg="+Preferences.Get("curProdID","0"));
                    var content = await _client.GetStringAsync(addr);
                    // For product 42 the key is "prodimg_json42", so each product keeps its own
                    // cached copy.
                    Preferences.Set("prodimg_json" + Preferences.Get("curProdID", "0"), content);
                    

                }
                catch (Exception e)
                {
                    UserDialogs.Instance.Alert("Error! " + e.Message, null, null);
                }
            }
            else
            {
                UserDialogs.Instance.Alert("Sorry! No Internet Connection", null, null);
            }

            // Runs whether or not the fetch succeeded. Because it reads the cache, an offline
            // visit shows the last saved photos, or none through the "[]" default.
            try {
                var json_ = JsonConvert.DeserializeObject<List<ProductPhotoModel>>(Preferences.Get("prodimg_json" + Preferences.Get("curProdID", "0"), "[]"));
                var photos = new List<ProductPhotoModel>(json_);

               
                List<string> list_ = new List<string>();

                foreach (var i in photos)
                {
                    //getting photo

                    list_.Add(i.photoLink);
                }



                // The carousel is bound to plain photo-link strings rather than the models.
                cvBanners.ItemsSource = list_;
            }
            catch(Exception)
            {
                
            }

        }

        async protected Task DisplayComments()
        {
            try
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    try
                    {
                        string addr = MobileConfig.GetWebAddress() + string.Format("mobile_api.aspx?data=ProductComments&prodID="+Preferences.Get("curProdID", "0"));
                        var content = await _client.GetStringAsync(addr);
                        // Stores "[]" instead of a null response.
                        if (content == null) content = "[]";

                        Preferences.Set("prodcomments_json" + Preferences.Get("curProdID", "0"), content);

                    }
                    catch (Exception e)
                    {
                        UserDialogs.Instance.Alert("Error! " + e.Message, null, null);
                    }
                }
                else
                {
                    UserDialogs.Instance.Alert("Sorry! No Internet Connection", null, null);
                }


                // As with photos, this reads back the cache, so a failed fetch still shows the
                // previously saved comments.
                var json_ = JsonConvert.DeserializeObject<List<ProductCommentModel>>(Preferences.Get("prodcomments_json" + Preferences.Get("curProdID", "0"), "[]"));
                var comments = new List<ProductCommentModel>(json_);

                int comment_count = comments.Count;

                // Allows a fixed 100 units per comment, so 3 comments give 300 and zero comments
                // give 0.
                lv_comments.HeightRequest = (comment_count * 100);

                lv_comments.FlowItemsSource = comments;



            } catch(Exception)
            {
                // Any failure while parsing or binding shrinks the list to 10 units.
                lv_comments.HeightRequest = 10;
            }
        }

        async void cmdAddCart_Clicked(object sender, EventArgs e)
        {
            bool answer = await DisplayAlert("Add to Cart", "Add to cart?", "Yes", "No");
            if (answer)
            {
                //save to cart
                await AddCartItem(int.Parse(Preferences.Get("curProdID", "0")));
            }
        }

        async void cmdComment_Tapped(object sender, EventArgs e)
        {
            // The rating page is pushed modally rather than onto the navigation stack.
            await Navigation.PushModalAsync(new NewRating());
        }

        /// <summary>
        /// Makes no network request and uses the photo JSON cached by DisplayPhotoSlider. If
        /// nothing is cached, the browser opens with an empty list.
        /// </summary>
        void item_photo_Tapped(object sender, EventArgs e)
        {

            var photoBrowser = new Stormlion.PhotoBrowser.PhotoBrowser();
            var photos = new List<Stormlion.PhotoBrowser.Photo>();

            
            var json_ = JsonConvert.DeserializeObject<List<ProductPhotoModel>>(Preferences.Get("prodimg_json" + Preferences.Get("curProdID", "0"), "[]"));
            // Titles are numbered from 1, so three photos become "Photo 1", "Photo 2" and "Photo
            // 3".
            int count_photos = 1;

            foreach (var i in json_)
            {
                var p = new Stormlion.PhotoBrowser.Photo();
                p.URL = i.photoLink;
                p.Title = "Photo " + count_photos.ToString();
                photos.Add(p);

                count_photos++;
            }

            photoBrowser.Photos = photos;
            photoBrowser.Show();

            // The hint is shown right after Show returns, while the browser is open.
            UserDialogs.Instance.Toast("Swipe Up to Close");
        }
    }
}
