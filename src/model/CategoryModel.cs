/*
 * Product category record with card and image heights that depend on the device idiom.
 */
using lanvodor.Libraries;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace lanvodor.model
{
    public class CategoryModel
    {
        public int ID { get; set; }
        public string product_typ { get; set; }
        public string category_name { get; set; }
        public string description { get; set; }
        public string photo { get; set; }
        public string proce_range { get; set; }
        public string photoLink { get { return "https://shop.sampleshop.example/img/product-img/" + this.photo; } }
        /// <summary>
        /// Phone gets 220; every other idiom, including tablet and desktop, gets 440.
        /// </summary>
        public int fcardHeight { get
            {
                if (Device.Idiom == TargetIdiom.Phone)
                {
                    return 220;
                 }
                
                    return 440;

            } }
        /// <summary>
        /// Sizes the image inside the card: 160 on phone, 320 otherwise, leaving 60 or 120 of card
        /// height around it.
        /// </summary>
        public int fimageHeight { get
            {
                if (Device.Idiom == TargetIdiom.Phone)
                {
                    return 160;
                }
                else
                {
                    return 320;
                }
            } }

    }
}
