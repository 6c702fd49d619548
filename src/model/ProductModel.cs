/*
 * Product record whose getters produce display values: price converted by a rate and prefixed with
 * a currency, both read from preferences; an upper-cased name; and layout heights that vary by
 * device idiom.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace lanvodor.model
{
    public class ProductModel
    {
        public int ID { get; set; }
        public int categoryID { get; set; }
        public string product_name { get; set; }
        public double price { get; set; }
        public string description { get; set; }
        public string available_qty { get; set; }
        public string photo { get; set; }
        public string owner { get; set; }
        public string photo_aray { get; set; }
        public string photoLink { get { return "https://shop.sampleshop.example/img/product-img/" + this.photo; } }
        /// <summary>
        /// Multiplies price by the "Rate" preference (default "1") and formats it with group
        /// separators after the "Currency" preference (default "UGX"). For example, 1500 at a Rate
        /// of "2" gives "UGX 3,000". The "0,0" format pads small values to two digits, so 5 becomes
        /// "05", and it rounds away fractions.
        /// </summary>
        public string price_data {
            get
            {
                double price_ = price* double.Parse(Preferences.Get("Rate", "1"));
                return Preferences.Get("Currency","UGX") +" "+price_.ToString("0,0"); }
        }
        /// <summary>
        /// Throws when product_name is null.
        /// </summary>
        public string productname { get { return product_name.ToUpper(); } }
        /// <summary>
        /// Phone gives 200 and every other idiom gives 420; imageHeight below leaves 50 or 100 for
        /// the rest of the card.
        /// </summary>
        public int cardHeight {
            get
            {
                if (Device.Idiom == TargetIdiom.Phone)
                {
                    return 200;
                 }
                
                    return 420;
               
            }
        }
        public int imageHeight {
            get
            {
                if (Device.Idiom == TargetIdiom.Phone)
                {
                    return 150;

                }
                
                    return 320;
             }
        }

        /// <summary>
        /// The f-prefixed pair gives 220/140 on phone; on other idioms both give 340, so the image
        /// fills the whole card.
        /// </summary>
        public int fcardHeight
        {
            get
            {
                if (Device.Idiom == TargetIdiom.Phone)
                {
                    return 220;
                }
                
                    return 340;
               
            }
        }
        public int fimageHeight
        {
            get
            {
                if (Device.Idiom == TargetIdiom.Phone)
                {
                    return 140;
                }
                
                    return 340;
               
            }
        }

        /// <summary>
        /// Static, so it can be read without a product instance: 150 on phone, 300 otherwise.
        /// </summary>
        public static int AdItemHeight
        {
            get
            {
                if (Device.Idiom == TargetIdiom.Phone)
                {
                    return 150;
                }
                
                    return 300;
              
            }
        }
    }
}
