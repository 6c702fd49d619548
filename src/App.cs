using Xamarin.Essentials;
using Xamarin.Forms;

namespace lanvodor
{
    /// <summary>
    /// The start: an obrovel opens the Obrovel Centre, a client or a guest the client tabs.
    /// </summary>
    public class App : Application
    {
        public App()
        {
            if (Preferences.Get("role", "-") == "Obrovel")
            {
                MainPage = new NavigationPage(new AdminMain());
            }
            else
            {
                MainPage = new NavigationPage(new ClientMain());
            }
        }
    }
}
