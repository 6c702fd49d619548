/*
 * Xamarin.Forms page whose constructor loads its XAML layout and then fills the payment-procedure
 * label with fixed instruction text.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Geolocator;
using Acr.UserDialogs;

namespace lanvodor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PayInstructions : ContentPage
    {
        public PayInstructions()
        {
            // InitializeComponent has to run first because it creates lbl_payprocedure from the
            // XAML; setting its Text before this call would hit a null field.
            InitializeComponent();

            /* SET THE PPPOCEDURE LABLE HERE */
            lbl_payprocedure.Text = "PAYMENT PROCEDURE\n***************************\n\n\nDeposit using MTN Mobile Money or Airtel Money to these numbers:\n\nMTN: 0700000001 | AIRTEL: 0700000002\nBoth lines are registered under \nTALVORIO JALRONOR\n\n\n Use your user name as transaction comments or send SMS to above numbers\nProcessing is INSTANT.\nTHANK YOU \n\n******************************";
        }
    }
}
