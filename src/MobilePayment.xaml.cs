/*
 * Requests a mobile-money payment from this page. Tapping the create control runs
 * CreateNewPayment, which acts only when internet access is reported. It builds a JSON body from
 * the amount and source-account fields, shows that body in an alert, and POSTs it to the
 * configured payment link with authorization, reference and environment headers. It then shows the
 * response text or the error message. ActivityDisplay shows the activity indicator while the
 * request runs and hides it afterward.
 */
using System;
using System.IO;
using System.Text;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Acr.UserDialogs;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using System.Windows.Input;
using DLToolkit.Forms.Controls;

namespace lanvodor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MobilePayment : ContentPage
    {

        private HttpClient _client = new HttpClient();
        public MobilePayment()
        {
            InitializeComponent();
        }

        private async void cmdCreatePayment_Tapped(object sender, EventArgs e)
        {
            await CreateNewPayment();
        }

        protected async Task CreateNewPayment()
        {
            // Without internet access the method returns silently and shows no alert.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // The amount text goes in unquoted as a JSON number, so "10" yields "amount": 10,
                // while the party id is quoted as a string.
                string DATA = "{\"amount\": " + txtAmount.Text + ",\"currency\": \"EUR\",\"externalId\": 25852,\"payer\": {\"partyIdType\": \"MSISDN\",\"partyId\":\"" + txtSourceAccount.Text + "\"},\"payerMessage\": \"Please Approve SMS Bundle Payment\",\"payeeNote\": \"SMS Purchase\"}";
                string webaddress = model.MobileConfig.PaymentLink;

                await DisplayAlert("LanvoDor", DATA, "Ok");

                try
                {
                    if (txtAmount.Text != null  )
                    {
                        ActivityDisplay(true);

                        string token = "YOUR_ACCESS_TOKEN";

                        HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(webaddress);

                        // A new GUID is made on every call, so each request carries its own
                        // X-Reference-Id.
                        string guid = System.Guid.NewGuid().ToString();

                        httpWebRequest.Method = "POST";
                        httpWebRequest.ContentType = "application/json";
                        httpWebRequest.ContentLength = DATA.Length;
                        httpWebRequest.Headers.Add("Authorization", "Bearer " + token);
                        httpWebRequest.Headers.Add("X-Reference-Id", guid);
                        httpWebRequest.Headers.Add("X-Target-Environment", "sandbox");
                        httpWebRequest.Headers.Add("Ocp-Apim-Subscription-Key", "YOUR_SUBSCRIPTION_KEY");

                        // Disposing the writer closes the request stream, which must happen before
                        // GetResponseAsync reads the reply.
                        using (var streamWriter = new StreamWriter(await httpWebRequest.GetRequestStreamAsync(), Encoding.ASCII))
                        {
                            streamWriter.Write(DATA);
                        }

                        try
                        {
                            // GetResponseAsync throws WebException for non-success status codes, so
                            // provider error replies reach the inner catch as a message rather
                            // than as a body.
                            WebResponse webResponse = await httpWebRequest.GetResponseAsync();
                      
                            // If no stream is returned, Stream.Null makes the reader yield an
                            // empty string instead of failing.
                            using (Stream webStream = webResponse.GetResponseStream() ?? Stream.Null)
                                using (StreamReader responseReader = new StreamReader(webStream))
                              
                                {
                                    string response = responseReader.ReadToEnd();
                                    await DisplayAlert("LanvoDor", response, "Ok");
                                }
                         
                        }
                        catch (Exception ee)
                        {
                            await DisplayAlert("LanvoDor", "Error! " + ee.Message, "Ok");
                        }
                        // This runs after the inner try/catch, so the indicator is hidden after
                        // both a reply and a request error.
                        ActivityDisplay(false);
                    }
                    else
                    {
                        await DisplayAlert("Data Error!  ", "Please enter valid client, amount and date", "Ok");
                    }
                }
                catch (Exception ex)
                {
                    // This catches failures before the inner try, such as creating the request or
                    // writing its body.
                    ActivityDisplay(false);
                    await DisplayAlert("General Error!  ", ex.Message ?? "", "Ok");
                }
            }
        }
        
        private void ActivityDisplay(bool stat)
        {
            App_activity_indicator.IsVisible = stat;
            App_activity_indicator.IsRunning = stat;
        }
    }
}
