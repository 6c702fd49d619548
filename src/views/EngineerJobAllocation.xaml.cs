/*
 * Shows one engineer, picked by id from a JSON list cached in Preferences, as a pin on the map,
 * and offers calling, emailing, profile viewing, job card creation and logout. The constructor
 * only stores the ids; OnAppearing runs displayMap under a loading dialog, and displayMap fills
 * the contact fields that the tap handlers later read. The page pops itself if the lookup fails or
 * the user declines to continue with an engineer more than 30 km away.
 */
using Acr.UserDialogs;
using lanvodor.model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace lanvodor.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EngineerJobAllocation : ContentPage
    {
        /// <summary>
        /// Set only by displayMap, so they stay null until the page has appeared once and the
        /// lookup has succeeded.
        /// </summary>
        string phone, email, full_name, photo, _catname;
        int _catID, _engID, rating;
        /// <summary>
        /// Nothing is loaded here; the engineer data is read each time the page appears.
        /// </summary>
        public EngineerJobAllocation(int engID, int catID)
        {
            InitializeComponent();
            _engID = engID;
            _catID = catID;

        }
        private async void profile_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new Login("Client"));
        }
        /// <summary>
        /// displayMap runs on every appearance, including on return from the profile or job pages,
        /// so the confirm dialog can show again; the pin is drawn anew each time.
        /// </summary>
        protected override async void OnAppearing()
        {
            using (UserDialogs.Instance.Loading("Displaying obrovel info..."))
            {                
                await displayMap();                

            }
            base.OnAppearing();
        }
        /// <summary>
        /// Decodes the server reply as UTF-8 and shows it as an alert unless it is exactly "login".
        /// </summary>
        void Client_UploadValuesCompleted(object sender, UploadValuesCompletedEventArgs e)
        {
            string returnedData = System.Text.Encoding.UTF8.GetString(e.Result);

            if (returnedData != "login")
            {
                DisplayAlert("Alert", returnedData, "OK");

            }
        }
        async void CmdJobCard_Clicked(object sender, EventArgs e)
        {

            // A missing role reads as "-", the same value logout writes, so only an exact "Client"
            // may open the job form.
            if (Preferences.Get("role", "-") == "Client")
            {
                await Navigation.PushAsync(new NewJob(_engID.ToString(), _catID.ToString()));

            }
            else
            {
                await DisplayAlert("Error", "Sorry. Only Clients can create Job Cards", "OK");
            }

        }

        async void cmdProfile_Tapped(object sender, EventArgs e)
        {
            // Passes the values cached by displayMap, with the ids and rating converted to
            // strings.
            await Navigation.PushAsync(new DirectoryProfile(phone, email, full_name, _engID.ToString(), photo, rating.ToString()));
        }
        async void Button_Clicked(object sender, EventArgs e)
        {
            var userAction = await this.DisplayAlert("Warning", "You will loose all saved info on the phone. Proceed with Logout?", "Yes", "No");
            if (userAction)
            {
                // Each key is reset to "-", which is also the default used by Preferences.Get, so
                // later checks treat the user as never logged in; the cached engineer list under
                // "fundis_list" is kept.
                Preferences.Set("username", "-");
                Preferences.Set("phone", "-");
                Preferences.Set("full_names", "-");
                Preferences.Set("role", "-");
                await Navigation.PushAsync(new Login("Logout"));
            }
        }
        /// <summary>
        /// Returning true stops the platform's default back handling, so the page is popped only by
        /// this call.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Navigation.PopAsync();

            return true;
        }
        async void Call_Tapped(object sender, EventArgs e)
        {
            // A "+" is prepended, so a stored phone of "123456" dials "tel:+123456".
            await Launcher.OpenAsync(new Uri($"tel:+{phone}"));


        }

        async void Emailer_Tapped(object sender, EventArgs e)
        {
            try
            {
                var toRecipients = new List<string>() { email };
                var message = new EmailMessage
                {
                    Subject = "Inquiry About Services",
                    Body = "Hullo",
                    To = toRecipients
                };
                await Email.ComposeAsync(message);


            }
            catch (FeatureNotSupportedException)
            {
                // Email is not supported on this device
                await DisplayAlert("Error", "Email is not supported on this device", "OK");
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", "General Error! [" + ex.Message + "]", "OK");
            }
        }

        async Task displayMap()
        {
            try
            {
                // When nothing is cached, "[]" gives an empty list, and the first ElementAt(0)
                // below throws; the general catch then shows the "no available fundis" alert and
                // pops the page.
                string obrovel_list = Preferences.Get("fundis_list", "[]");
                List<EngineersModel> obrovel_collection = new List<EngineersModel>(JsonConvert.DeserializeObject<List<EngineersModel>>(obrovel_list));
                // If several entries share the id, only the first is used; if none match,
                // ElementAt(0) throws as for an empty list.
                List<EngineersModel> obrovel_data = obrovel_collection.Where(obrovel => obrovel.ID == _engID).ToList();
                // Clearing first keeps repeated appearances from stacking pins.
                fundimap.Pins.Clear();

                email = obrovel_data.ElementAt(0).user_email;
                phone = obrovel_data.ElementAt(0).user_phone;
                // Writes back the same id that was just matched on.
                _engID = obrovel_data.ElementAt(0).ID;
                photo = obrovel_data.ElementAt(0).photo;
                full_name = obrovel_data.ElementAt(0).full_name;
                rating = obrovel_data.ElementAt(0).eng_rating;
                // The distance is shown to two decimals, so 12.345 is shown as "12.35".
                txt_eng_name.Text = obrovel_data.ElementAt(0).full_name.ToUpper() + "\n" + obrovel_data.ElementAt(0).office_address + "\n Distance:" + obrovel_data.ElementAt(0).dist.ToString("0.00") + " km ";

                Location ObrovelLocation = new Location(obrovel_data.ElementAt(0).curr_lat, obrovel_data.ElementAt(0).curr_long);

                // The || short-circuits: a distance of 30 or less skips the dialog, e.g. 30.0
                // proceeds directly while 30.01 asks; choosing Cancel pops the page.
                var confirmationResult = obrovel_data.ElementAt(0).dist <= 30 || await UserDialogs.Instance.ConfirmAsync( $"{full_name} is more than 30km away. Do you want to proceed", "Confirmation", "Yes", "Cancel");                    
                    
                if (confirmationResult)
                {
                    if (ObrovelLocation != null)
                    {
                        double latitude = ObrovelLocation.Latitude;
                        double longitude = ObrovelLocation.Longitude;

                        //populate obrovel pin on map
                        Pin obrovel_pin = new Pin
                        {
                            Label = obrovel_data.ElementAt(0).full_name,
                            Address = obrovel_data.ElementAt(0).office_address,
                            Type = PinType.SearchResult,
                            Position = new Position(latitude, longitude)

                        };
                        // Zooms to a circle of radius 0.444 km centred on the engineer before the
                        // pin is added.
                        MapSpan obrovel_region = MapSpan.FromCenterAndRadius(new Position(latitude, longitude), Distance.FromKilometers(0.4440));
                        fundimap.MoveToRegion(obrovel_region);
                        fundimap.Pins.Add(obrovel_pin);
                    }
                    else
                    {
                        await DisplayAlert("Error", "Location Not supported", "Ok");
                    }


                }
                else
                {
                    await Navigation.PopAsync();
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

                // ex.Message is appended directly after the sentence with no separator, and the
                // page is then closed so the user returns to the previous screen.
                await DisplayAlert("Error", "Sorry, there are no available fundis. Please try again later" + ex.Message, "Ok");
                await Navigation.PopAsync();
            }
        }
    }
}
