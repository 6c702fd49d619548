/*
 * Lists the engineers for one service category. On appearing, the page fetches a JSON list from
 * the server using the device's stored coordinates and caches the raw response in Preferences
 * under "fundis_list". It then deserializes that cache into the list view. Tapping an engineer
 * opens a job-allocation page with that engineer's ID and the same category. DisplayData reads
 * only the cache, so whatever list was cached last is shown when the fetch cannot run.
 */
using System;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using lanvodor.model;
using Xamarin.Essentials;

namespace lanvodor.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MembersList : ContentPage
    {

        private HttpClient _client = new HttpClient();
        private string ListType = "-";
        int cat_ID;

        public MembersList(string Type, int catID)
        {
            InitializeComponent();
            ListType = Type;           
            cat_ID = catID;
            // Type must be non-null, or ToUpper throws before the page is usable.
            lbl_header.Text = Type.ToUpper() + " FUNDIS";
        }

        private async void membersList_FlowItemTapped(object sender, ItemTappedEventArgs e)
        {
            EngineersModel selectedEngineer = (EngineersModel)e.Item;
            await Navigation.PushAsync(new EngineerJobAllocation(selectedEngineer.ID, cat_ID));
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                await RefreshEngineers();
                // Runs even after a failed or skipped refresh, so the cached list still fills the
                // view.
                DisplayData();
            }
            catch (Exception err)
            {
                await DisplayAlert("Error!", "Error Occured [" + err.Message + "]", "OK");
            }
        }

        private async System.Threading.Tasks.Task RefreshEngineers()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    // Coordinates that were never saved default to 0.0.
                    double lat = Preferences.Get("mylat", 0.00);
                    double lon = Preferences.Get("mylong", 0.00);
                    // Invariant culture keeps a dot as the decimal separator on every device
                    // locale, so 1.5 is sent as "1.5" and not "1,5".
                    string url = MobileConfig.AppLink + String.Format("datamanager.aspx?Data=EngineerSearchList&service=" + cat_ID + "&lg="+ lat.ToString(CultureInfo.InvariantCulture) + "&lt=" + lon.ToString(CultureInfo.InvariantCulture) + "");
                    string res = await _client.GetStringAsync(url);
                    Preferences.Set("fundis_list", res);
                    DisplayData();
                }
                catch (Exception err)
                {
                    await DisplayAlert("Error!", "Error Occured [" + err.Message + "]", "OK");
                }
            }
            else
            {
                await DisplayAlert("Warning", "No Internet Connection", "OK");
            }
        }

        private void DisplayData()
        {
            // The "[]" default yields an empty list and the info alert when nothing has been
            // cached yet.
            string jsonResponse = Preferences.Get("fundis_list", "[]");

            List<EngineersModel> newData = new List<EngineersModel>(JsonConvert.DeserializeObject<List<EngineersModel>>(jsonResponse));
            membersList.ItemsSource = newData;

            if (newData.Count == 0)
            {
                // Not awaited, so the alert is shown without blocking.
                DisplayAlert("Info", "No Fundis Available", "OK");
            }
        }

        private void TxtSearchText_TextChanged(object sender, TextChangedEventArgs e)
        {
        }
    }
}
