/*
 * Shows a product rating page where the user picks a star count by tapping an image and may type a
 * comment, then sends both to a web endpoint. Typing switches the submit button's text, and the
 * click handler reads that text to decide whether to post the review or just close the modal. The
 * star count is held only in the rating image's file name, which both the tap handler and the
 * submit code read back. Product ID and user name come from stored preferences.
 */
using System;
using System.Net;
using Xamarin.Forms;
using Acr.UserDialogs;
using System.Net.Http;
using Newtonsoft.Json;
using Xamarin.Essentials;
using System.Threading.Tasks;
using lanvodor.Libraries;

namespace lanvodor.views
{
    public partial class NewRating : ContentPage
    {
        HttpClient _client = new HttpClient();
        public NewRating()
        {
            InitializeComponent();
            lbl_prod_name.Text = "OBROVEL :: " + Preferences.Get("eng_name", "NONE").ToUpper();
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
        }

        async void cmdSubmit_Clicked(object sender, EventArgs e)
        {
            // The button text, set in txtComments_TextChanged, is the only signal for whether
            // there is a comment to send.
            if (cmdSubmit.Text == "SUBMIT COMMENT")
            {
                using (UserDialogs.Instance.Loading("Submitting Review...")) { await SubmitComment(); }
            }
            else
            {
                await Navigation.PopModalAsync();
            }
        }

        private void txtRating_Tapped(object sender, EventArgs e)
        {
            // Index 10 of the image source's string form is read as the current star digit, e.g.
            // star3.png gives 3.
            int myPos = int.Parse(img_rating.Source.ToString().Substring(10, 1));
            myPos = myPos - 1;
            // Each tap lowers the count by one: star3 becomes star2, and star1 (0 after the
            // decrement) wraps round to star5.
            if (myPos == 0)
            {
                img_rating.Source = "star5.png";
            }
            if (myPos == 4)
            {
                img_rating.Source = "star4.png";
            }
            if (myPos == 3)
            {
                img_rating.Source = "star3.png";
            }
            if (myPos == 2)
            {
                img_rating.Source = "star2.png";
            }
            if (myPos == 1)
            {
                img_rating.Source = "star1.png";
            }
        }

        protected async Task SubmitComment()
        {
            try
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    try
                    {
                        // Comment and user name are URL-escaped; the rating is the same digit the
                        // tap handler reads from the image.
                        string webURL = MobileConfig.GetWebAddress() + string.Format("mobile_api.aspx?data=AddComment" +
                           "&prodID={0}&comments={1}&username={2}&rating={3}", Preferences.Get("curProdID", "0"),
                           Uri.EscapeDataString(txtComments.Text ?? ""), Uri.EscapeDataString(Preferences.Get("full_names", "-") ?? ""),
                           img_rating.Source.ToString().Substring(10, 1));
                        var content = await _client.GetStringAsync(webURL);

                        UserDialogs.Instance.Toast(content);
                        // The raw reply is toasted first; any reply without "Error" counts as
                        // success and closes the modal, while an error reply is shown as a
                        // duplicate-comment message.
                        if (!content.Contains("Error"))
                            await Navigation.PopModalAsync();
                        else
                            UserDialogs.Instance.Toast("Sorry! You have already posted a comment on this product");
                    }
                    catch (Exception ex)
                    {
                        UserDialogs.Instance.Alert("Error! " + ex.Message);
                    }
                }
                else
                {
                    UserDialogs.Instance.Alert("Sorry! No Internet Connection");
                }
            }
            catch (Exception) { }
        }

        void cmdClose_Tapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        void txtComments_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Empty text sets CLOSE so a click dismisses instead of posting; null text still gives
            // SUBMIT COMMENT, since null differs from "".
            if (txtComments.Text != "")
                cmdSubmit.Text = "SUBMIT COMMENT";
            else
                cmdSubmit.Text = "CLOSE";
        }
    }
}
