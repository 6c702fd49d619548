/*
 * A registration page where two buttons open a text page with a title and fixed body text, and a
 * third moves focus to the name field. Submitting sends the form fields as a query string to a
 * remote handler, but only once the terms box is ticked. The server's reply is shown to the user,
 * and a reply containing "Created" opens the login page.
 */
using System;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace lanvodor.views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewObrovel: ContentPage {
        /// <summary>
        /// One client is created per page and reused by every submit on it.
        /// </summary>
        HttpClient _client = new HttpClient();
        public NewObrovel() {
            InitializeComponent();
        }
        /// <summary>
        /// Picks the action by the exact label passed from the click handlers; any other string
        /// does nothing.
        /// </summary>
        async void Links(string op) {
            if (op == "Benefits") {
                var x = "The Mobile Obrovel App offers enormous benefits to Fundis including: \r\n\r\n1. Access to free training for fundis\r\n\r\n2. Trade Guarantee: Guarantee on all jobs declared on platform \r\n\r\n3. No need for an office - our approach is freelance. This means you can take on jobs in the freedom of your home for as long as you deliver\r\n\r\n4. Increased Job Chances for Fundis: Access hundreds of clients\r\n\r\n5. Simple commission for Fundis\r\n";
                await Navigation.PushAsync(new AboutInfo("Obrovel Benefits", x));
            } else if (op == "Terms and Conditions") {
                var x = "These are the terms and conditions governing Fundis on the platform: \r\n\r\n1. The platform is STRICTLY for technical jobs\r\n\r\n2. The Fundis are required to conduct jobs taken from clients via the app in accordance with Mobile Obrovel guidelines and not as private work.\r\n\r\n3. Any jobs not declared on the platform shall not be considered valid and shall not be guaranteed.\r\n\r\n4. Fundis shall be required to pay a commission for each job completed.\r\n\r\n5. A Obrovel shall not undertake more than one task at a time\r\n";
                await Navigation.PushAsync(new AboutInfo("Terms and Conditions", x));
            } else if (op == "Register") {
                // Register only puts focus on the first form field so the user can start typing.
                txt_fullnames.Focus();
            }
        }
        void cmdBenefits_Clicked(object sender,  EventArgs e) {
            Links("Benefits");
        }
        void cmdTerms_Clicked(object sender,  EventArgs e) {
            Links("Terms and Conditions");
        }
        void cmdRegister_Click(object sender,  EventArgs e) {
            Links("Register");
        }
        async void CmdSubmit_Clicked(object sender,  EventArgs e) {
            // Registration runs only when the acceptance box is checked; otherwise an alert says
            // why nothing was sent.
            if (txtAccept.IsChecked) {
                await Registration();
            } else {
                await DisplayAlert("Policy Error!", "You must accept Terms and Conditions first", "OK");
            }
        }
        protected async System.Threading.Tasks.Task Registration() {
            // Without internet access, no request is attempted and an alert is shown instead.
            if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet) {
                var uri = "-";
                try {
                    // Each field is escaped and null text is sent as empty, so a name like "A & B"
                    // goes out as "A%20%26%20B" and cannot split the query.
                    uri = model.MobileConfig.AppLink + string.Format("datamanager.aspx?Data=NewObrovel&obrovel_name={0}&phone={1}&email={2}&qualif={3}&services={4}", Uri.EscapeDataString(txt_fullnames.Text ?? ""), Uri.EscapeDataString(txt_phone_contact.Text ?? ""), Uri.EscapeDataString(txt_email.Text ?? ""), Uri.EscapeDataString(txt_qualification.Text ?? ""), Uri.EscapeDataString(txt_jobsDone.Text ?? ""));
                    var data = await _client.GetStringAsync(uri);
                    await DisplayAlert(model.MobileConfig.AppName, data, "Ok");
                    // Success is a substring match on the raw reply, so any reply containing
                    // "Created" moves on to login.
                    if (data.Contains("Created")) {
                        await Navigation.PushAsync(new Login("New"));
                    }
                } catch (Exception ex) {
                    // Any exception, whether from building the address, the request or navigation,
                    // ends here and is shown by its message.
                    await DisplayAlert("General Error!  ", ex.Message ?? "", "Ok");
                }
            } else {
                await DisplayAlert("General Error!  ", "Network Problem Detected", "Ok");
            }
        }
    }
}
