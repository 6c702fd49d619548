/*
 * A Xamarin.Forms page that collects a job's title, details, dates and location and sends them in
 * one HTTP GET, together with the stored user number and the engineer ID and category given to the
 * constructor. It then shows the server's reply text and opens the client projects list. The
 * engineer ID, the category and one HttpClient are kept per page instance and used by the submit
 * path.
 */
using System;
using System.Net.Http;
using Acr.UserDialogs;
using lanvodor.model;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lanvodor.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewJob : ContentPage
    {
        string EngID;
        string Category;
            readonly HttpClient _client = new HttpClient();
        
        public NewJob(string eng,string cat)
        {
            InitializeComponent();
            
            EngID = eng;
            Category = cat;
            // The category must be non-null here, since ToUpper is called on it; for example,
            // "repair" shows "REPAIR JOB CARD".
            lbl_header.Text = cat.ToUpper() + " JOB CARD";


        }

        async void cmdSubmit_Clicked(object sender, EventArgs e)
        {

            await CreateNewProject();
        }

        protected async System.Threading.Tasks.Task CreateNewProject()
        {

           
            // The loading dialog stays up until the using block ends, so it covers the alerts and
            // the navigation too.
            using (UserDialogs.Instance.Loading("Creating Project..."))
            {
                if (Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
                {
                    string url = "-";

                    try
                    {
                        // Placeholders are bound by index, not by their order in the string, so
                        // {7} takes the category and {5} the location. Free text is escaped, and
                        // dates are sent as month-day-year with two-digit month and day.
                        url = MobileConfig.AppLink + string.Format("DataManager.aspx?" + "data=AddProject&proj_name={0}&proj_details={1}&start_date={2}&end_date={3}&client_id={4}&proj_category={7}&proj_location={5}&eng_ID={6}&Hash={8}",
                            Uri.EscapeDataString(txt_projectTitle.Text ?? ""),
                            Uri.EscapeDataString(txtProjectDetails.Text ?? ""),
                            txtStart.Date.ToString("MM-dd-yyyy"),
                            txtEndDate.Date.ToString("MM-dd-yyyy"),
                            Preferences.Get("user_no",0),
                            Uri.EscapeDataString(txtLocation.Text ?? ""),
                            EngID,
                            Uri.EscapeDataString(Category ?? ""),
                             1000
                           );
                        // A failure status or a network exception goes to the catch below and
                        // shows its message. On success, the reply is shown as-is and navigation
                        // follows whatever it says.
                        string retMSg = await _client.GetStringAsync(url);


                      
                        await DisplayAlert(MobileConfig.AppName, retMSg, "OK");
                        await Navigation.PushAsync(new ClientProjects(Preferences.Get("username", "-")));
                       

                    }
                    catch (Exception err)
                    {
                        await DisplayAlert("General Error!  ", err.Message ?? "", "Ok");
                    }
                }
                else
                {
                    // Any state other than full internet access gives this message and sends no
                    // request.
                    await DisplayAlert("General Error!  ",  "Network Problem Detected", "Ok");

                }
            }
        }

        void cmdAllJobs_Clicked(object sender, EventArgs e)
        {
            // Opens the same list as after a submit, keyed by the stored username, or "-" if none
            // is stored.
            Navigation.PushAsync(new ClientProjects(Preferences.Get("username","-")));
        }
    }
}
