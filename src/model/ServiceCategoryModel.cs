/*
 * Service category with a provider count, an image link and idiom-dependent sizes.
 */
using lanvodor.Libraries;
using Xamarin.Forms;

namespace lanvodor.model
{
    public class ServiceCategoryModel
    {
        public int ID { get; set; }
        public string category_name { get; set; }
        public string img { get; set; }
        public int ProviderCount { get; set; }
        /// <summary>
        /// Uses the MobileConfig in lanvodor.Libraries, not the one in lanvodor.model.
        /// </summary>
        public string photoLink { get { return lanvodor.Libraries.MobileConfig.ServicePhotoLink + this.img; } }
        /// <summary>
        /// Phone gets 80 and every other idiom gets 220. The non-phone card is almost three times
        /// taller, while the image only grows from 50 to 90.
        /// </summary>
        public int cardHeight
        {
            get
            {
                if (Device.Idiom == TargetIdiom.Phone)
                    return 80;
                else
                    return 220;
            }
        }
        /// <summary>
        /// Image height stays smaller than cardHeight on every idiom, leaving 30 on phone and 130
        /// elsewhere.
        /// </summary>
        public int imageHeight
        {
            get
            {
                if (Device.Idiom == TargetIdiom.Phone)
                    return 50;
                else
                    return 90;
            }
        }
    }
}
