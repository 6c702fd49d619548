/*
 * Lets a user pick a client and view that client's messages. When the page appears, the client
 * list is fetched and bound to a picker. On refresh, the picked user's username goes into a
 * MyMessages request, and the JSON reply is stored in the app property "msg_data". RefreshMessages
 * then reads that stored text back into the flow list. Both requests run only when Connectivity
 * reports internet access, and their errors are shown as alerts.
 */
using System;

using lanvodor.model;

using System.Collections.Generic;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Application = Xamarin.Forms.Application;
using Color = Xamarin.Forms.Color;

namespace lanvodor
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class UserMessages : ContentPage
    {

        /// <summary>
        /// One client instance is shared by the picker load and the message load.
        /// </summary>
        System.Net.Http.HttpClient _client = new System.Net.Http.HttpClient();


        public UserMessages()
		{
			InitializeComponent ();
		}

        /// <summary>
        /// Fills the user picker with the clients, from the same list ClientList shows.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Without internet access the picker stays unfilled and no alert is shown.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    var json = await _client.GetStringAsync(MobileConfig.AppLink + "user_sms_api.aspx?act=ClientList");
                    txtUserName.ItemsSource = JsonConvert.DeserializeObject<List<user_model>>(json);
                }
                catch (Exception ex)
                {
                    await DisplayAlert("General Error!  ", ex.Message ?? "", "Ok");
                }
            }
        }

        protected async System.Threading.Tasks.Task MessagesDataLoader()
        {

            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                var _app_link = "-";
                try
                {
                    ActivityDisplay(true);
                 
                        // With no user picked, reading username below throws, and the catch hides
                        // the indicator and alerts.
                        var _appUser = (user_model)txtUserName.SelectedItem;

                    _app_link = MobileConfig.AppLink +
                               string.Format("user_admin.aspx?act=MyMessages&username={0}", _appUser.username);

                    var json = await _client.GetStringAsync(_app_link);

                    // The indicator is hidden before the property is stored, so a later
                    // deserialization error still leaves it off.
                    ActivityDisplay(false);

                    // Must be stored before RefreshMessages, which reads only this property and
                    // not the local json.
                    Application.Current.Properties["msg_data"] = json;
                    RefreshMessages();

                }
                catch (Exception ex)
                {
                    ActivityDisplay(false);
                    await DisplayAlert("General Error!  ", ex.Message ?? "", "Ok");
                }

            }


        }//end method


        private void  RefreshMessages()
        {
            try
            {
                var msgObjects = new List<MessageModel>(JsonConvert.DeserializeObject<List<MessageModel>>(Application.Current.Properties["msg_data"].ToString()));


                messageList.FlowItemsSource = msgObjects;

            }catch(Exception ex)
            {
                // Catches a missing "msg_data" key or JSON that does not match MessageModel.
                DisplayAlert("General Error!  ", ex.Message ?? "", "Ok");
            }

        }//end method

        private async void cmdRefreshList_Clicked(object sender, EventArgs e)
        {
            await MessagesDataLoader();
        }

        private void txtSearchText_TextChanged(object sender, TextChangedEventArgs e)
        {

        }


        /// <summary>
        /// Visibility and spinning are set together so the indicator never shows while idle.
        /// </summary>
        void ActivityDisplay(bool stat)
        {

            App_activity_indicator.IsVisible = stat;
            App_activity_indicator.IsRunning = stat;

        }//end method
    }
}
