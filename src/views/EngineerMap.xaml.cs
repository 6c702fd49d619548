/*
 * Shows the nearest service provider for a chosen category on a map and lets the user call, email,
 * view or book them. OnAppearing centres the map on a fixed start position under a loading dialog
 * and awaits RefreshEngineers. RefreshEngineers fetches a JSON list for the category and the
 * stored location, caches the raw text in Preferences under "members_list", then calls displayMap.
 * displayMap reads that cache back, copies the first entry's details into page fields and pins it.
 * The call, email, profile and job card handlers read those fields later, so they hold null or
 * zero until a list has loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using System.Threading.Tasks;
using lanvodor.model;
using System.Net;
using Newtonsoft.Json;
using System.Text;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Maps;
using System.Globalization;

using Acr.UserDialogs;
using Plugin.StoreInfo;
using Xamarin.Essentials;
using System.Net.Http;
using Plugin.Geolocator;

namespace lanvodor.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EngineerMap : ContentPage
    {
        #region Page Globals
        /// <summary>
        /// A single client per page instance, reused by every refresh.
        /// </summary>
        private HttpClient _client = new HttpClient();
        /// <summary>
        /// _catID comes from the constructor and is sent to the server and to NewJob; _engID and
        /// rating are filled from the first list entry in displayMap.
        /// </summary>
        private int _catID = 0, _engID = 0, rating;
        private string phone, email, full_name, photo, _catname;

        #endregion
        /// <summary>
        /// catname is only stored for the MembersList page opened from cmdOtherFundis_Clicked.
        /// </summary>
        public EngineerMap(int catID,string catname)
        {
            InitializeComponent();
            _catID = catID;
            _catname = catname;
        }
        #region page routines

        private async void profile_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new Login("Client"));
        }

        /// <summary>
        /// The loading dialog is disposed only when the using block ends, after the fetch and map
        /// update finish, including any confirmation dialog awaited inside displayMap.
        /// </summary>
        protected async override void OnAppearing()
        {
            using (UserDialogs.Instance.Loading("Finding available obrovel..."))
            {
                var position = new Xamarin.Forms.Maps.Position(0.3476, 32.5825);
                // The 0.444 km radius matches the one used later when zooming to the pinned
                // provider.
                fundimap.MoveToRegion(MapSpan.FromCenterAndRadius(position, Distance.FromKilometers(0.444)));
                await RefreshEngineers();
            }
            base.OnAppearing();

        }
        private async Task displayMap()
        {
            try
            {
                // Reads back the text cached by RefreshEngineers, or "[]" if nothing was cached.
                // An empty list makes ElementAt(0) below throw ArgumentOutOfRangeException, which
                // falls to the last catch, alerts that none are available and pops the page.
                string JSONdata = Preferences.Get("members_list", "[]");
                var members_list = JsonConvert.DeserializeObject<List<EngineersModel>>(JSONdata); //deserialize
                fundimap.Pins.Clear();
                List<EngineersModel> member_data = new List<EngineersModel>(members_list);
                // Only the first entry of the list is read; its values feed the call, email,
                // profile and job card handlers.
                email = member_data.ElementAt(0).user_email;
                phone = member_data.ElementAt(0).user_phone;
                _engID = member_data.ElementAt(0).ID;
                photo = member_data.ElementAt(0).photo;
                full_name = member_data.ElementAt(0).full_name;
                rating = member_data.ElementAt(0).eng_rating;
                // The distance is shown to two decimals, for example 3.456 becomes "3.46 km".
                txt_eng_name.Text = member_data.ElementAt(0).full_name.ToUpper() + "\n" + member_data.ElementAt(0).office_address + "\n Distance:" + member_data.ElementAt(0).dist.ToString("0.00") + " km ";
                var ObrovelLocation = new Location(member_data.ElementAt(0).curr_lat, member_data.ElementAt(0).curr_long);
                double ObrovelLat, ObrovelLong;
                Pin pin;
                MapSpan mapSpan;
                // Above 30 the user must confirm; at exactly 30.0 the provider is pinned without
                // asking.
                if (member_data.ElementAt(0).dist > 30.0)
                {
                    var answer = await UserDialogs.Instance.ConfirmAsync("The nearest Obrovel is more than 30km away. Do you want to proceed", "Confirmation", "Yes", "Cancel");
                    if (answer)
                    {
                        //show options
                        if (ObrovelLocation != null)
                        {

                            ObrovelLat = ObrovelLocation.Latitude;
                            ObrovelLong = ObrovelLocation.Longitude;

                            pin = new Pin()
                            {
                                Label = member_data.ElementAt(0).full_name,
                                Address = member_data.ElementAt(0).office_address,
                                Type = PinType.SearchResult,
                                Position = new Xamarin.Forms.Maps.Position(ObrovelLat, ObrovelLong)
                            };

                            mapSpan = MapSpan.FromCenterAndRadius(new Xamarin.Forms.Maps.Position(ObrovelLat, ObrovelLong), Distance.FromKilometers(0.444));
                            fundimap.MoveToRegion(mapSpan);
                            fundimap.Pins.Add(pin);

                        }
                        else
                        {
                            await DisplayAlert("Error", "Location Not supported", "Ok");
                        }
                    }
                    else
                    {
                        // Cancelling leaves the page without adding any pin.
                        await Navigation.PopAsync();
                    }
                }
                else if (ObrovelLocation != null)
                {

                    ObrovelLat = ObrovelLocation.Latitude;
                    ObrovelLong = ObrovelLocation.Longitude;

                    pin = new Pin()
                    {
                        Label = member_data.ElementAt(0).full_name,
                        Address = member_data.ElementAt(0).office_address,
                        Type = PinType.SearchResult,
                        Position = new Xamarin.Forms.Maps.Position(ObrovelLat, ObrovelLong)
                    };

                    mapSpan = MapSpan.FromCenterAndRadius(new Xamarin.Forms.Maps.Position(ObrovelLat, ObrovelLong), Distance.FromKilometers(0.444));
                    fundimap.MoveToRegion(mapSpan);
                    fundimap.Pins.Add(pin);

                }

            }
            catch (FeatureNotSupportedException fnsEx)
            {
                // Handle not supported on device exception
                await DisplayAlert("Error", "Location Not supported", "Ok");
            }
            catch (FeatureNotEnabledException fneEx)
            {
                // Handle not enabled on device exception
                await DisplayAlert("Alert!", "Please Turn on Location", "Ok");
            }
            catch (PermissionException pEx)
            {
                // Handle permission exception
                await DisplayAlert("Error", "Location permission denied", "Ok");
            }
            catch (Exception ex)
            {
                // Also reached when the cached list is empty, so the page closes after the alert.
                await DisplayAlert("Error", "Sorry, there are no available fundis. Please try again later", "Ok");
                await Navigation.PopAsync();
            }
        }
        private void emergency_Clicked(object sender, EventArgs e)
        {
        }
        private void Client_UploadValuesCompleted(object sender, UploadValuesCompletedEventArgs e)
        {
            // The reply bytes are decoded as UTF-8; any reply other than exactly "login" is shown
            // to the user.
            String response = System.Text.Encoding.UTF8.GetString(e.Result);
            if (response == "login")
            {
                //success
            }
            else
            {
                //error
                DisplayAlert("Alert", response, "OK");
            }
        }

        private async void Call_Tapped(object sender, EventArgs e)
        {
            {
                // The stored number is prefixed with "+", so "123" dials "tel:+123".
                await Launcher.OpenAsync(new Uri("tel:+" + phone));
            }
        }
        private async void Emailer_Tapped(object sender, EventArgs e)
        {
            try
            {
                // email stays null if no list has loaded yet.
                var recipients = new List<string> { email };
                var message = new EmailMessage
                {
                    Subject = "Inquiry About Services",
                    Body = "Hullo",
                    To = recipients
                };
                // The more specific FeatureNotSupportedException is caught before the general
                // handler, so devices without email get their own message.
                await Email.ComposeAsync(message);
            }
            catch (FeatureNotSupportedException fbsEx)
            {
                // Email is not supported on this device
                await DisplayAlert("Error", "Email is not supported on this device", "OK");
            }
            catch (Exception exe)
            {
                await DisplayAlert("Error", "General Error! [" + exe.Message + "]", "OK");
            }
        }
        private async Task RefreshEngineers()
        {
            // Without internet no request is made, the cache is not updated and the map stays at
            // its start position.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    // Both coordinates default to 0 when no location has been saved.
                    double mylat = Preferences.Get("mylat", 0d); double mylong = Preferences.Get("mylong", 0d);
                    // InvariantCulture keeps a '.' decimal separator on every device, so 0.5 is
                    // sent as "0.5" and not "0,5".
                    var url = MobileConfig.AppLink + $"datamanager.aspx?Data=EngineerSearch&service=" + _catID.ToString() + "&lg=" + mylat.ToString(CultureInfo.InvariantCulture) + "&lt=" + mylong.ToString(CultureInfo.InvariantCulture);
                    // A failed request throws before Preferences.Set, so the earlier cache is kept
                    // and displayMap is not called.
                    Preferences.Set("members_list", await _client.GetStringAsync(url));
                    await displayMap();

                }
                catch (Exception ex)
                {
                    await DisplayAlert("Error!", "Error Occured [" + ex.Message + "]", "OK");
                }
            }
            else
            {
                await DisplayAlert("Warning", "No Internet Connection", "OK");
            }
        }


        #endregion

        private async void cmdProfile_Tapped(object sender, EventArgs e)
        {
            // The id and rating are passed as strings, taken from the first list entry shown.
            await Navigation.PushAsync(new DirectoryProfile(phone, email, full_name, _engID.ToString(), photo, rating.ToString()));
        }

        private async void CmdJobCard_Clicked(object sender, EventArgs e)
        {
            // The role defaults to "-" when unset, so a user with no stored role gets the error.
            if (Preferences.Get("role", "-") == "Client")
            {
                await Navigation.PushAsync(new NewJob(_engID.ToString(), _catID.ToString()));
            }
            else
            {
                await DisplayAlert("Error", "Sorry. Only Clients can create Job Cards", "OK");
            }
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            // Only Application.Current.Properties is cleared on "Yes"; Login is then pushed on top
            // of the current navigation stack.
            var answer = await DisplayAlert("Warning", "You will loose all saved info on the phone. Proceed with Logout?", "Yes", "No");
            if (answer)
            {
                //clear all prefs and go to login
                Application.Current.Properties.Clear();

                await Navigation.PushAsync(new Login("Logout"));
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // The back press is handled by popping this page explicitly, and returning true stops
            // the default back handling from also running.
            Navigation.PopAsync();
            return true;
        }

        private async void cmdOtherFundis_Clicked(object sender, EventArgs e)
        {

            // Opens the full list for the same category, using the name and id given to the
            // constructor.
            await Navigation.PushAsync(new MembersList(_catname,_catID));
        }
    }
}
