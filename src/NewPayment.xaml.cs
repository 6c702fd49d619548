/*
 * Collects a payment amount and comments for one client and sends them as query parameters in a
 * GET request to the configured server. It shows the server's reply and closes the page unless the
 * reply contains "Error". The tap handler shows a loading dialog while the request runs, and
 * nothing is sent without internet access.
 */
using System;
using System.Net.Http;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using System.Threading.Tasks;

namespace lanvodor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewPayment : ContentPage
    {
        int client_id;
        /// <summary>
        /// One HttpClient instance is reused for every submission from this page.
        /// </summary>
        private HttpClient _client = new HttpClient();
        public NewPayment(int clid,string Client_name)
        {
            InitializeComponent ();
            client_id = clid;
            lbl_client_name.Text = "CLIENT: "+ Client_name.ToUpper();
        }
        async void cmdCreatePayment_Tapped(object sender, EventArgs e)
        {
            // Disposing the loading handle hides the dialog once the awaited submission completes.
            using (UserDialogs.Instance.Loading("Submitting Payment...")) {

                await CreateNewPayment();

            }        
        }

        protected async Task CreateNewPayment()
        {

            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                string uri = "-";

                try
                {
                   if (txtAmount.Text != null)
                    {
                        // Escaping keeps characters like & or spaces in the user's text from
                        // splitting the query; null comments become empty and a missing user_no
                        // becomes 0.
                        uri = lanvodor.model.MobileConfig.AppLink + string.Format("DataManager.aspx?data=NewPayment&client_id={0}&amount={1}&comments={2}&eng_id={3}", client_id, Uri.EscapeDataString(txtAmount.Text), Uri.EscapeDataString(txtComments.Text ?? ""), Preferences.Get("user_no", 0));
                        var content = await _client.GetStringAsync(uri);

                        await DisplayAlert("Mobile Obrovel", content, "Ok");

                        // Success is judged only by the absence of "Error" in the reply text.
                        if (!content.Contains("Error"))
                        {
                            await Navigation.PopAsync();

                        }

                       

                    }
                    else
                    {
                         await DisplayAlert("Data Error!  ","Please enter valid client, amount and date", "Ok");
                    }
                }
                catch (Exception ex)
                {
                    // Request or server failures are shown here instead of escaping to the tap
                    // handler.
                    await DisplayAlert("General Error!  ", ex.Message ?? "", "Ok");
                }

            }//No internet connection

        }
    }
}
