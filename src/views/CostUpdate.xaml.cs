/*
 * Sends a project's edited dates, a user-entered cost and stored client and project values to the
 * server as a GET query string. It then shows the server's reply and returns to the previous page.
 * The constructor seeds the date pickers and keeps the IDs and project name, and the submit button
 * starts the update.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using lanvodor.model;
using Acr.UserDialogs;
using Xamarin.Essentials;
using System.Net.Http;

namespace lanvodor.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CostUpdate : ContentPage
    {
        private int _ID;
        private int clientID_;
        string ProjectName = "-";
        HttpClient _client = new HttpClient();
        /// <summary>
        /// The ID, client ID and project name are kept only to build the request URL later.
        /// </summary>
        public CostUpdate(int ID, DateTime sDate, DateTime eDate,int ClientID, string project_name)
        {
            InitializeComponent();
            _ID = ID;
            txtStart.Date = sDate;
            txtEndDate.Date = eDate;
            clientID_ = ClientID;
            ProjectName = project_name;
        }

        private async void CmdSubmit_Clicked(object sender, EventArgs e)
        {
             await  UpdateProject();
        }

        protected async Task UpdateProject()
        {
            // The loading indicator stays up until the using block ends, so it also covers the
            // alerts.
            using (UserDialogs.Instance.Loading("Updating Costing Info...", null, null, true))
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    string _uri_api = "-";
                    try
                    {
                        // Dates go out as two-digit month-day-year; a null cost or project name is
                        // sent as an empty value after escaping.
                        _uri_api = MobileConfig.AppLink + String.Format("DataManager.aspx?data=EditProject&start_date={0}&end_date={1}&ID={2}&proj_cost={3}&client_ID={4}&project_name={5}"
                                   , txtStart.Date.ToString("MM-dd-yyyy"), txtEndDate.Date.ToString("MM-dd-yyyy"), _ID, Uri.EscapeDataString(txt_cost.Text ?? ""), clientID_, Uri.EscapeDataString(ProjectName ?? ""));
                        // The page is popped only after the reply arrives and its alert is
                        // dismissed.
                        string output = await _client.GetStringAsync(_uri_api);
                        await DisplayAlert(MobileConfig.AppName, output, "OK");
                        await Navigation.PopAsync();

                    }
                    catch (Exception ex)
                    {
                        // Any failure, including a non-success HTTP status from GetStringAsync,
                        // shows the exception message and leaves the page open.
                        await DisplayAlert("General Error!  ", ex.Message ?? "", "Ok");
                        return;
                    }
                }
                else
                {
                    await DisplayAlert("General Error!  ", "Network Problem Detected", "Ok");
                }
            }
        }
    }
}
