/*
 * Shows the product catalogue as a two-column grid, filtered by the category and search text kept
 * in Xamarin.Essentials preferences. RefreshLatest fetches the full menu from the web API, caches
 * the JSON under "fullmenu_json" and rebinds the grid from that cache. Every search path re-reads
 * the same cache instead of calling the server. CartInitialiser runs after each refresh: it
 * creates a server cart the first time and otherwise reports the cached item count. Preferences
 * hold the state shared across these handlers and handed to pages pushed from here, under keys
 * such as "CatID", "SearchText", "cartno", "cartItems" and the "curProd" keys.
 */
using lanvodor.model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lanvodor.views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FullMenu : ContentPage
	{
		/// <summary>
		/// One client is reused for every request the page makes: the menu fetch, cart creation and
		/// item adds.
		/// </summary>
		private HttpClient _client = new HttpClient();

		public FullMenu()
		{
			InitializeComponent();
			// The header shows the stored category name, falling back to "ALL ITEMS" when none has
			// been chosen.
			lbl_header.Text = "SHOPPING CENTRE :: " + Xamarin.Essentials.Preferences.Get("CatName", "ALL ITEMS");
		}

		async void cmdFullMenu_Clicked(System.Object sender, System.EventArgs e)
		{
			// Resetting CatName and CatID to the all-items values before refreshing makes
			// RefreshLatest skip its category filter, since "0" means no category.
			Xamarin.Essentials.Preferences.Set("CatName", "ALL ITEMS");
			Xamarin.Essentials.Preferences.Set("CatID", "0");
			// The loading dialog stays up until both awaits finish, because disposing it at the
			// end of the using block hides it. The refresh runs first, so the grid is rebound
			// before the cart toast shows.
			using (Acr.UserDialogs.UserDialogs.Instance.Loading("Loading...", null, null, true))
			{
				await RefreshLatest();
				await CartInitialiser();
			}
		}

		async void cmdCategoryIcon_Tapped(object sender, System.EventArgs e)
		{
			await Navigation.PushAsync(new CategoryList());
		}

		async void cmdCart_Clicked(System.Object sender, System.EventArgs e)
		{
			await Navigation.PushAsync(new Cart());
		}

		protected async override void OnAppearing()
		{
			using (Acr.UserDialogs.UserDialogs.Instance.Loading("Loading...", null, null, true))
			{
				await RefreshLatest();
				await CartInitialiser();

				// This toast runs even when there is no search, and then prints "-", the
				// placeholder that means no search text is set.
				Acr.UserDialogs.UserDialogs.Instance.Toast("Displaying Items for search: " + Xamarin.Essentials.Preferences.Get("SearchText", "-"));
				if (Xamarin.Essentials.Preferences.Get("SearchText", "-") != "-")
				{
					string search = Xamarin.Essentials.Preferences.Get("SearchText", "-").ToLower();
					// The search works only on the cached menu that RefreshLatest just rebound, so
					// filtering costs no request; with nothing cached, the "[]" default yields an
					// empty list.
					List<ProductModel> ls_data = new List<ProductModel>(JsonConvert.DeserializeObject<List<ProductModel>>(Xamarin.Essentials.Preferences.Get("fullmenu_json", "[]")));
					if (Xamarin.Essentials.Preferences.Get("CatID", "0") != "0") { ls_data = ls_data.Where(c => c.categoryID == int.Parse(Xamarin.Essentials.Preferences.Get("CatID", "0"))).ToList(); }
					// Both sides are lowered, so matching is a case-insensitive substring test:
					// searching "tea" keeps "Green Tea" and drops "Coffee".
					ls_data = ls_data.Where(c => c.product_name.ToLower().Contains(search.ToLower())).ToList();
					lv_menuList.FlowItemsSource = ls_data;
					lv_menuList.FlowUseAbsoluteLayoutInternally = true;
					lv_menuList.FlowColumnCount = 2;
					lv_menuList.FlowRowBackgroundColor = Color.Transparent;
					lv_menuList.FlowColumnExpand = DLToolkit.Forms.Controls.FlowColumnExpand.None;
					Acr.UserDialogs.UserDialogs.Instance.Toast("Displaying Items for search: " + search);
				}
			}
			base.OnAppearing();
		}

		protected async System.Threading.Tasks.Task RefreshLatest()
		{
			// With no connection, or when the request fails, the method still falls through to
			// rebind from whatever menu is already cached, so the grid shows the last fetched
			// data.
			if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
			{
				try
				{
					var RestUrl = Libraries.MobileConfig.GetWebAddress() + string.Format("mobile_api.aspx?data=FullMenu");
					var json = await _client.GetStringAsync(RestUrl);
					// The raw response is cached in preferences so that the search handlers can
					// filter it later without another request, but only when it parses as a product
					// list: a body that is not JSON throws here, and "null" is skipped.
					if (JsonConvert.DeserializeObject<List<ProductModel>>(json) != null)
					{
						Xamarin.Essentials.Preferences.Set("fullmenu_json", json);
					}
				}
				catch (Exception ex)
				{
					Acr.UserDialogs.UserDialogs.Instance.Alert("Error! " + ex.Message);
				}
			}
			else
			{
				Acr.UserDialogs.UserDialogs.Instance.Alert("Sorry! No Internet Connection");
			}

			List<ProductModel> ls_data = new List<ProductModel>(JsonConvert.DeserializeObject<List<ProductModel>>(Xamarin.Essentials.Preferences.Get("fullmenu_json", "[]")));
			// A CatID other than "0" keeps only products in that category; for example, CatID "3"
			// parses to 3 and keeps items whose categoryID is 3.
			if (Xamarin.Essentials.Preferences.Get("CatID", "0") != "0") { ls_data = ls_data.Where(c => c.categoryID == int.Parse(Xamarin.Essentials.Preferences.Get("CatID", "0"))).ToList(); }
			lv_menuList.FlowItemsSource = ls_data;
			lv_menuList.FlowUseAbsoluteLayoutInternally = true;
			lv_menuList.FlowColumnCount = 2;
			lv_menuList.FlowRowBackgroundColor = Color.Transparent;
			lv_menuList.FlowColumnExpand = DLToolkit.Forms.Controls.FlowColumnExpand.None;
		}

		void lv_featuredList_FlowItemTapped(object sender, ItemTappedEventArgs e)
		{

		}

		async void cmdShare_Clicked(System.Object sender, System.EventArgs e)
		{
			string var_share = "";
			// The platform name picks which store link is shared; every platform other than
			// Android gets the second link.
			if (Xamarin.Essentials.DeviceInfo.Platform.ToString() == "Android") { var_share = "https://play.google.com/store/apps/details?id=shopwise.example"; }
			else
			{
				var_share = "https://play.apple.com/store/apps/details?id=com.ecomm.ecommerceapp";
			}

			await Xamarin.Essentials.Share.RequestAsync(new Xamarin.Essentials.ShareTextRequest
			{
				Uri = var_share,
				Title = "Share Shopwise App",
				Text = "Download the latest Shopwise App and experience quality shopping at its best in African innovative products. Order and pay on Mobile."
			});
		}

		protected override void OnDisappearing()
		{
			// Resetting SearchText to "-" means the next OnAppearing skips its search filter and
			// shows the category-filtered menu, unless the value is set again before then.
			Xamarin.Essentials.Preferences.Set("SearchText", "-");
			base.OnDisappearing();
		}

		async void lv_menuList_FlowItemTapped(object sender, ItemTappedEventArgs e)
		{
			// The tapped item is the bound ProductModel. Its ID, name, price and description are
			// stored under the curProd keys because ProductDetails is constructed without
			// arguments.
			ProductModel prod = (ProductModel)e.Item;
			Xamarin.Essentials.Preferences.Set("curProdID", prod.ID.ToString());
			Xamarin.Essentials.Preferences.Set("curProdName", prod.productname);
			Xamarin.Essentials.Preferences.Set("curProdPrice", prod.price_data);
			Xamarin.Essentials.Preferences.Set("curProdDesc", prod.description);
			await Navigation.PushAsync(new ProductDetails());
		}

		protected async System.Threading.Tasks.Task AddCartItem(int ItemID)
		{
			using (Acr.UserDialogs.UserDialogs.Instance.Loading("Adding Item...", null, null, true))
			{
				if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
				{
					try
					{
						// The stored cart number, or "0" if none exists yet, is sent with the item
						// ID, and the response body is taken as the cart's new item count.
						var RestUrl = Libraries.MobileConfig.GetWebAddress() + string.Format("mobile_api.aspx?data=AddItem&cartNo={0}&itemID={1}", Xamarin.Essentials.Preferences.Get("cartno", "0"), ItemID);
						string results = await _client.GetStringAsync(RestUrl);
						// Saving the count lets CartInitialiser report it later without asking the
						// server.
						Xamarin.Essentials.Preferences.Set("cartItems", results);
						Acr.UserDialogs.UserDialogs.Instance.Toast("Item Added. Cart has " + results + " Items");
					}
					catch (Exception ex)
					{
						Acr.UserDialogs.UserDialogs.Instance.Alert("Error! " + ex.Message);
					}
				}
				else
				{
					Acr.UserDialogs.UserDialogs.Instance.Alert("Sorry! No Internet Connection");
				}
			}
		}

		protected async System.Threading.Tasks.Task CartInitialiser()
		{
			if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
			{
				try
				{
					// A cartno of "0" marks that no cart exists yet, so a new one is requested
					// only once. After that, the stored number is kept and only the cached item
					// count is toasted.
					if (Xamarin.Essentials.Preferences.Get("cartno", "0") == "0")
					{
						string cartNo = NextCartNumber(10000, 99999).ToString();
						// When no username is stored, the generated cart number is sent as the
						// username.
						var RestUrl = Libraries.MobileConfig.GetWebAddress() + string.Format("mobile_api.aspx?data=CreateCart&cartNo={0}&username={1}", cartNo, Xamarin.Essentials.Preferences.Get("username", cartNo));
						string results = await _client.GetStringAsync(RestUrl);
						// The server's reply, not the locally generated number, becomes the stored
						// cart number that AddCartItem sends.
						Xamarin.Essentials.Preferences.Set("cartno", results);
						Acr.UserDialogs.UserDialogs.Instance.Toast("New Cart Created. No: " + results);
					}
					else
					{
						Acr.UserDialogs.UserDialogs.Instance.Toast("Your Cart has " + Xamarin.Essentials.Preferences.Get("cartItems", "0") + " Items");
					}
				}
				catch (Exception ex)
				{
					Acr.UserDialogs.UserDialogs.Instance.Alert("Error! " + ex.Message);
				}
			}
			else
			{
				Acr.UserDialogs.UserDialogs.Instance.Alert("Sorry! No Internet Connection");
			}
		}

		/// <summary>
		/// Returns a uniformly random integer from minValue up to, but not including, maxValue,
		/// drawn from a cryptographic generator. maxValue must exceed minValue: an equal pair makes
		/// range zero, and the modulo then throws DivideByZeroException.
		/// </summary>
		private static int NextCartNumber(int minValue, int maxValue)
		{
			uint range = (uint)(maxValue - minValue);
			// Limit is the largest multiple of range that fits in a uint, and draws at or above it
			// are rejected so that every remainder is equally likely. For 10000 and 99999, range
			// is 89999 and uint.MaxValue % 89999 is 35017, so limit is 4294932278 and fewer than
			// one draw in 100000 is repeated.
			uint limit = uint.MaxValue - (uint.MaxValue % range);
			byte[] bytes = new byte[4];
			using (var rng = RandomNumberGenerator.Create())
			{
				uint value;
				do
				{
					rng.GetBytes(bytes);
					value = BitConverter.ToUInt32(bytes, 0);
				} while (value >= limit);
				// Here value % range lies in 0..89998, so the result spans 10000..99998.
				return minValue + (int)(value % range);
			}
		}

		async void cmdSearch_Clicked(System.Object sender, System.EventArgs e)
		{
			var search = await DisplayPromptAsync("Menu Search", "Enter Item Name", "OK", "Cancel");
			// A null result means Cancel was pressed, which leaves the grid unchanged; an empty
			// entry matches every product.
			if (search != null)
			{
				List<ProductModel> ls_data = new List<ProductModel>(JsonConvert.DeserializeObject<List<ProductModel>>(Xamarin.Essentials.Preferences.Get("fullmenu_json", "[]")));
				if (Xamarin.Essentials.Preferences.Get("CatID", "0") != "0") { ls_data = ls_data.Where(c => c.categoryID == int.Parse(Xamarin.Essentials.Preferences.Get("CatID", "0"))).ToList(); }
				ls_data = ls_data.Where(c => c.product_name.ToLower().Contains(search.ToLower())).ToList();
				lv_menuList.FlowItemsSource = ls_data;
				lv_menuList.FlowUseAbsoluteLayoutInternally = true;
				lv_menuList.FlowColumnCount = 2;
				lv_menuList.FlowRowBackgroundColor = Color.Transparent;
				lv_menuList.FlowColumnExpand = DLToolkit.Forms.Controls.FlowColumnExpand.None;
				Acr.UserDialogs.UserDialogs.Instance.Toast("Displaying Items for search: " + search);
			}
		}

		void cmdCategories_Clicked(System.Object sender, System.EventArgs e)
		{
		}

		async void cmdWishList_Clicked(System.Object sender, System.EventArgs e)
		{
		}

		async void cmdCurrencyIcon_Tapped(System.Object sender, System.EventArgs e)
		{
		}

		void txtSearch_SearchButtonPressed(System.Object sender, System.EventArgs e)
		{
			// A null Text becomes an empty string, so pressing search on an empty box lists every
			// product in the current category.
			string search = txtSearch.Text ?? "";
			List<ProductModel> ls_data = new List<ProductModel>(JsonConvert.DeserializeObject<List<ProductModel>>(Xamarin.Essentials.Preferences.Get("fullmenu_json", "[]")));
			if (Xamarin.Essentials.Preferences.Get("CatID", "0") != "0") { ls_data = ls_data.Where(c => c.categoryID == int.Parse(Xamarin.Essentials.Preferences.Get("CatID", "0"))).ToList(); }
			ls_data = ls_data.Where(c => c.product_name.ToLower().Contains(search.ToLower())).ToList();

			lv_menuList.FlowItemsSource = ls_data;
			lv_menuList.FlowUseAbsoluteLayoutInternally = true;
			lv_menuList.FlowColumnCount = 2;
			lv_menuList.FlowRowBackgroundColor = Color.Transparent;
			lv_menuList.FlowColumnExpand = DLToolkit.Forms.Controls.FlowColumnExpand.None;
			Acr.UserDialogs.UserDialogs.Instance.Toast("Displaying Items for search: " + search);
		}
	}
}
