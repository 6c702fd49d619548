/*
 * Shows a list of projects for either the signed-in client or an engineer, fetched from a web
 * endpoint and cached as JSON in Preferences. When the page appears, a loading dialog stays up
 * while the list is refreshed from the server (if there is internet) and the cached JSON is
 * rendered. The last saved list therefore still shows when offline. Tapping an item opens a
 * profile page built from that project's fields.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Acr.UserDialogs;
using lanvodor.model;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lanvodor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class ClientProjects : ContentPage
    {
        HttpClient _client = new HttpClient();
        /// <summary>
        /// Set from the constructor; used only as the engineer ID in the request, since the client
        /// branch reads "user_no" from Preferences instead.
        /// </summary>
        string ClientNo = "0";
        public ClientProjects(string client_No)
        {
            InitializeComponent();
            ClientNo = client_No;
        }

        async void ProjectsList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ProjectModel rp = (ProjectModel)e.Item;

            // Arguments are passed by position, so their order must match the ProjectProfile
            // constructor's parameters.
            await Navigation.PushAsync(new views.ProjectProfile(rp.ID, rp.project_name,rp.project_details,rp.project_cost,rp.start_date,rp.end_date,rp.client_id,rp.project_status,rp.project_category,rp.project_location,rp.eng_name,rp.eng_phone,rp.client_name,rp.client_phone, rp.eng_ID));
        }

        void TxtSearchText_TextChanged(object sender, TextChangedEventArgs e)
        {
            
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                using (UserDialogs.Instance.Loading("Loading Projects...")) {
                    await RefreshProjects();
                    // Runs even after a failed or skipped refresh, showing whatever list was
                    // cached earlier.
                    DisplayData();
                }
            }
            catch (Exception)
            {
               
            }
        }
        async System.Threading.Tasks.Task RefreshProjects()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    string uri = "-";
                    // Any role other than "Client", including the "-" default when no role is
                    // saved, takes the engineer branch.
                    if (Preferences.Get("role", "-") == "Client")
                    {
                         uri = MobileConfig.AppLink + String.Format("datamanager.aspx?Data=MyProjects&client_id=" + Preferences.Get("user_no", 0).ToString());

                    }
                    else
                    {
                        uri = MobileConfig.AppLink + String.Format("datamanager.aspx?Data=EngineerProjects&engineerID=" + ClientNo);

                    }


                    var response = await _client.GetStringAsync(uri);

                    //save the projects
                    Preferences.Set("projects_list", response);


                    DisplayData();

                }
                catch (Exception)
                {
                  
                }
            }
            else
            {
                await DisplayAlert("Warning", "No Internet Connection", "OK");
            }
        }

        void DisplayData()
        {
            // With nothing cached, the "[]" default yields an empty list, so the view shows no
            // items.
            var projectlist = JsonConvert.DeserializeObject<List<ProjectModel>>(Preferences.Get("projects_list", "[]"));

            projectsList.ItemsSource = new List<ProjectModel>(projectlist);
        }

        void cmdNewProject_Tapped(object sender, EventArgs e)
        {
          


        }
    }
}
