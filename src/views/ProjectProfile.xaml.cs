/*
 * Shows one project's details and lets the current user act on it according to the "role" stored
 * in Preferences and the project's status. The constructor fills the labels, keeps the IDs, dates,
 * cost, contacts and status in fields, and sets the process button's label. The tap handlers read
 * those fields to offer calls, status changes, payments, rating or cost edits. Status changes go
 * through UpdateProjectStatus, which sends a GET request built from the same fields and, on
 * success, leaves the page unless the new status is Completed, so the caller can open the rating
 * screen over it.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Acr.UserDialogs;
using lanvodor.model;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lanvodor.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProjectProfile : ContentPage
    {
        private int _ID;
        /// <summary>
        /// Start and end dates are kept unformatted so CmdCost_Tapped can pass them on to
        /// CostUpdate.
        /// </summary>
        private DateTime sDate;
        private DateTime eDate;
        /// <summary>
        /// A cost of exactly zero stops a client from approving the project in CmdApprove_Tapped.
        /// </summary>
        private double cost;
        private string project_names;
        private int engID_;
        private int clientID_;
        /// <summary>
        /// One client instance for the page, reused by every status update.
        /// </summary>
        private HttpClient _client = new HttpClient();
        /// <summary>
        /// The "-" defaults are replaced by the constructor before any handler can run.
        /// </summary>
        private string engPhone = "-";
        private string clientPhone = "-";
        private string client_Name = "-";
        /// <summary>
        /// Holds the status as passed in. Handlers compare it with "Completed", "Accepted" and
        /// "Pending", and nothing here changes it after a status update.
        /// </summary>
        private string curStat = "-";

        public ProjectProfile(int ID, string project_name, string project_details, double project_cost, DateTime start_date, DateTime end_date, int client_id, string project_status, string project_category, string project_location, string eng_name, string engContact, string ClientName, string clientContact, int engID)
        {
            InitializeComponent();
            txtProjName.Text = project_name.ToUpper();
            txtProjDetails.Text = project_details;
            // The "dd MMMM, yyyy" pattern writes a two-digit day, the full month name, a comma and
            // the year.
            txtStartDate.Text = start_date.ToString("dd MMMM, yyyy");
            txtEndDate.Text = end_date.ToString("dd MMMM, yyyy");
            // "0,0" groups thousands and drops fractions by rounding, so 1500000 shows as
            // "1,500,000" with the culture's separator, and 0 shows as "00".
            txtProjCost.Text = project_cost.ToString("0,0");
            txtProjStatus.Text = project_status;
            // Stored in Preferences rather than a field, so the value outlives this page.
            Preferences.Set("eng_name", eng_name);
            project_names = project_name;
            engID_ = engID;
            _ID = ID;
            clientID_ = client_id;
            sDate = start_date;
            eDate = end_date;
            cost = project_cost;
            engPhone = engContact;
            clientPhone = clientContact;
            client_Name = ClientName;
            curStat = project_status;

            // A client sees "Rate Obrovel" with the rating icon once the project is Completed,
            // otherwise "Update Status". Any other role sees "Close Profile" once Completed,
            // otherwise "Add Payments". The early returns keep later assignments from overwriting
            // the chosen text.
            if (Preferences.Get("role", "-") == "Client")
            {
                if (project_status == "Completed")
                {
                    cmdProcess.Text = "Rate Obrovel";
                    img_process.Source = "ic_rating.png";
                    return;
                }
                cmdProcess.Text = "Update Status";
                return;
            }

            if (project_status == "Completed")
            {
                cmdProcess.Text = "Close Profile";
                return;
            }
            cmdProcess.Text = "Add Payments";
        }

        private async void CmdCall_Tapped(object sender, EventArgs e)
        {
            // Clients may dial the number passed as engContact, any other role the clientContact
            // number, and both may dial the fixed service-centre number. Dismissing the sheet
            // matches no branch, so nothing is dialled.
            if (Preferences.Get("role", "-") == "Client")
            {
                string c = await DisplayActionSheet("Call Centre", "Cancel", null, "Call Obrovel", "Call Service Centre");
                if (c == "Call Obrovel")
                {
                    await Launcher.OpenAsync(new Uri("tel:" + engPhone));
                }
                else if (c == "Call Service Centre")
                {
                    await Launcher.OpenAsync(new Uri("tel:+256700000000"));
                }
            }
            else
            {
                string x = await DisplayActionSheet("Call Centre", "Cancel", null, "Call Client", "Call Service Centre");
                if (x == "Call Client")
                {
                    await Launcher.OpenAsync(new Uri("tel:" + clientPhone));
                }
                else if (x == "Call Service Centre")
                {
                    await Launcher.OpenAsync(new Uri("tel:+256700000000"));
                }
            }
        }

        private async void CmdApprove_Tapped(object sender, EventArgs e)
        {
            // Before completion, a client can approve, revert to Pending or mark the project
            // completed, while the Obrovel role can open NewPayment for this client. After
            // completion, non-Obrovel users are sent to rating and the Obrovel role simply leaves
            // the page.
            if (curStat != "Completed")
            {
                if (Preferences.Get("role", "-") == "Client")
                {
                    string c = await DisplayActionSheet("Job Processing", "Cancel", null, "Approve Project", "Cancel Approval", "Indicate Completed");
                    if (c == "Approve Project")
                    {
                        if (cost == 0d)
                        {
                            await DisplayAlert("Cost Error!", "You can only approve projects after costing by Obrovel", "OK");
                        }
                        else
                        {
                            await UpdateProjectStatus("Accepted");
                        }
                    }
                    else if (c == "Cancel Approval")
                    {
                        await UpdateProjectStatus("Pending");
                    }
                    else if (c == "Indicate Completed")
                    {
                        // Any status other than Pending, such as Accepted, may be marked
                        // Completed.
                        if (curStat == "Pending")
                        {
                            await DisplayAlert("Completion Error!", "You can only indicate Accepted Project as Completed", "OK");
                        }
                        else
                        {
                            // The rating modal opens only if the server call succeeded. For
                            // Completed, UpdateProjectStatus does not pop this page, so the modal
                            // stacks over it.
                            if (await UpdateProjectStatus("Completed"))
                            {
                                await Navigation.PushModalAsync(new NewRating());
                            }
                        }
                    }
                }
                else if (Preferences.Get("role", "-") == "Obrovel")
                {
                    string x = await DisplayActionSheet("Job Processing", "Cancel", null, "Add Payment", "View Payments");
                    if (x == "Add Payment")
                    {
                        await Navigation.PushAsync(new NewPayment(clientID_, client_Name));
                    }
                }
            }
            else if (Preferences.Get("role", "-") != "Obrovel")
            {
                await DisplayAlert("Mobile Obrovel", "Rate your obrovel", "OK");
                await Navigation.PushModalAsync(new NewRating());
            }
            else
            {
                await Navigation.PopAsync();
            }
        }

        private async void CmdCost_Tapped(object sender, EventArgs e)
        {
            // Cost and timeline stay editable only while the status is neither Completed nor
            // Accepted, and only for the Obrovel role.
            if (curStat != "Completed" && curStat != "Accepted")
            {
                if (Preferences.Get("role", "-") == "Obrovel")
                {
                    await Navigation.PushAsync(new CostUpdate(_ID, sDate, eDate, clientID_, project_names));
                }
                else
                {
                    await DisplayAlert("Authorisation Error!  ", "Denied. Only Obrovel Update Costs & Timeline", "OK");
                }
            }
            else
            {
                await DisplayAlert("Modification Error", "Modification Denied. Only Pending Projects can be modified", "OK");
            }
        }

        protected async Task<bool> UpdateProjectStatus(string Status)
        {
            // Disposing the handle at the end of the using block hides the loading indicator on
            // every path, errors included.
            using (UserDialogs.Instance.Loading("Updating Status to " + Status + "..."))
            {
                // Only full internet access counts. Local-only or constrained access is reported
                // as a network problem and the method returns false.
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    try
                    {
                        // The project name goes through Uri.EscapeDataString, while the status and
                        // IDs are inserted as they are. For example, status Accepted, ID 12, engID
                        // 3, name "Main Road" and client 7 give a query that ends
                        // "project_status=Accepted&projID=12&engID=3&project_name=Main%20Road&client_ID=7".
                        string s = MobileConfig.AppLink + string.Format("DataManager.aspx?data=ProjectStatus&project_status={0}&projID={1}&engID={2}&project_name={3}&client_ID={4}", Status, _ID, engID_, Uri.EscapeDataString(project_names), clientID_);
                        string x = await _client.GetStringAsync(s);
                        // The server's reply is shown verbatim, and any reply that arrives without
                        // throwing counts as success, whatever it says.
                        await DisplayAlert(MobileConfig.AppName, x, "OK");
                        if (Status != "Completed")
                        {
                            await Navigation.PopAsync();
                        }
                        return true;
                    }
                    catch (Exception ex)
                    {
                        await DisplayAlert("General Error!  ", ex.Message ?? "", "Ok");
                    }
                }
                else
                {
                    await DisplayAlert("General Error!  ", "Network Problem Detected", "Ok");
                }
            }
            // Reached after an exception or without internet, so callers skip their follow-up
            // steps.
            return false;
        }
    }
}
