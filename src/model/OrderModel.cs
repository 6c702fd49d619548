/*
 * Order record with its total price, shipping details, client, checkout data, tracking details and
 * notes.
 */
using System;

namespace lanvodor.model
{
    public class OrderModel
    {
        public int ID { get; set; }
        public DateTime date_added { get; set; }
        public string added_by { get; set; }
        public double total_price { get; set; }
        public string shipping { get; set; }
        public string client_id { get; set; }
        public string cart_checkout { get; set; }
        public string shippingMethod { get; set; }
        public string trackingInfo { get; set; }
        public string order_notes { get; set; }
    }
}
