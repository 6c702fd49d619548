/*
 * Page that shows a caller-given title both as its title and as an upper-cased header, with the
 * given text as its body.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lanvodor.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutInfo : ContentPage
    {
        public AboutInfo(string title, string text)
        {
            InitializeComponent();
            Title = title;
            lbl_header.Text = title.ToUpper();
            lbl_text.Text = text;
        }
    }
}
