// Stand-in for the Stormlion.PhotoBrowser package (no registry here serves it): Show() opens the photos
// as a modal page, each with its title and image; back closes it.
using System.Collections.Generic;
using Xamarin.Forms;

namespace Stormlion.PhotoBrowser
{
    public class Photo
    {
        public string URL { get; set; }
        public string Title { get; set; }
    }

    public class PhotoBrowser
    {
        public List<Photo> Photos { get; set; } = new List<Photo>();

        public void Show()
        {
            var photos = new StackLayout();
            foreach (var photo in Photos)
            {
                photos.Children.Add(new Label { Text = photo.Title });
                photos.Children.Add(new Image { Source = photo.URL });
            }
            _ = Application.Current.MainPage.Navigation.PushModalAsync(new ContentPage { Title = "Photos", Content = new ScrollView { Content = photos } });
        }
    }
}
