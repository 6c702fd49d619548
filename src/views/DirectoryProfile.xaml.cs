/*
 * Shows a directory profile page filled from constructor arguments, with the phone number
 * rewritten into a 256-prefixed form and a display number offset by 1000. The stored raw number
 * and category go to the job page when a Client taps the job card. Other handlers open the saved
 * coordinates in the map app or log the user out.
 */
using lanvodor.model;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace lanvodor.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DirectoryProfile : ContentPage
    {
        private string phone, email, p_names, p_number, img, rate, Category;
        private double longitude, latitude;

        private async void CmdJobCard_Clicked(object sender, EventArgs e)
        {
            // With no stored role the default "-" fails the check, so only a saved "Client" role
            // reaches the job page.
            var role = Preferences.Get("role", "-");
            if (role == "Client")
                await Navigation.PushAsync(new NewJob(p_number, Category));
            else
                await DisplayAlert("Error", "Sorry. Only Clients can create Job Cards", "OK");
        }

        [Obsolete]
        private async void CmdNewJob_Tapped(object sender, EventArgs e)
        {
            // Location takes latitude first.
            await Map.OpenAsync(new Location(latitude, longitude));
        }

        public DirectoryProfile(string phoneNumber, string emailAddress, string names, string number, string photo, string rating)
        {
            InitializeComponent();
            phone = phoneNumber;
            email = emailAddress;
            p_names = names;
            p_number = number;
            // Only the parameter is changed: "42" is shown as "1042", while p_number keeps "42".
            // Non-numeric input makes Int32.Parse throw.
            number = (Int32.Parse(number) + 1000).ToString();
            img = photo;
            rate = rating;

            if (phone.StartsWith("0"))
            {
                // For a local number with a leading zero, "0712345678" becomes "256712345678".
                // Fewer than ten characters makes Substring throw.
                phone = "256" + phone.Substring(1, 9);
            }
            else if (phone.StartsWith("256"))
            {
                // Keeps the first 12 characters and throws if there are fewer. Numbers with any
                // other prefix are left unchanged.
                phone = phone.Substring(0, 12);
            }
            else if (phone.StartsWith("+256"))
            {
                // "+256712345678" becomes "256712345678".
                phone = phone.Substring(1, 12);
            }

            txt_profile_username.Text = names;
            txt_profile_userno.Text = number;
            txt_profile_phone.Text = phone;
            txt_profile_email.Text = emailAddress;
            img_profilepic.Source = ImageSource.FromUri(new Uri(MobileConfig.EngineerPhotoLink + img));
            img_rating.Source = ImageSource.FromUri(new Uri(MobileConfig.PhotoLink + rate + ".png"));
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            if (await DisplayAlert("Warning", "You will loose all saved info on the phone. Proceed with Logout?", "Yes", "No"))
            {
                // Properties are cleared before the "Guest" username is set, and the save
                // afterwards writes the emptied state.
                Application.Current.Properties.Clear();
                Preferences.Set("username", "Guest");
                await Application.Current.SavePropertiesAsync();
                await Navigation.PushAsync(new Login("Logout"));
            }
        }
    }
}
