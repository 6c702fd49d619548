/*
 * Cart line item whose real_ amounts convert stored prices by a rate that is saved in preferences.
 */
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace lanvodor.model
{
    public class CartModel
    {
        public string ID { get; set; }
        public string cartID { get; set; }
        public string item_id { get; set; }
        public int itemID { get; set; }
        public string product_name { get; set; }
        public double price { get; set; }
        public string photo { get; set; }
        public double total { get; set; }
        public string item_size { get; set; }
        public string item_comments { get; set; }
        public string description { get; set; }
        public int qty { get; set; }
        public double total_amount { get; set; }
        public string photoLink { get { return "https://shop.sampleshop.example/img/product-img/" + this.photo; } }
        /// <summary>
        /// Reads and parses the "Rate" preference on every access, falling back to "1"; for
        /// example, a price of 2000 with a Rate of "0.5" gives 1000. A Rate that is not numeric in
        /// the current culture makes double.Parse throw.
        /// </summary>
        public double real_price { get { return price * double.Parse(Preferences.Get("Rate", "1")); } }
        /// <summary>
        /// Uses the same rate as real_price, so all three real_ values change together when Rate
        /// changes.
        /// </summary>
        public double real_total { get { return total* double.Parse(Preferences.Get("Rate", "1")); } }
        public double real_total_amount { get { return total_amount * double.Parse(Preferences.Get("Rate", "1")); } }
    }
}
