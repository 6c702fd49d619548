/*
 * Shipping option with destination, amount, extra charge and a display name.
 */
namespace lanvodor.model
{
    public class ShippingModel
    {
        public int ID { get; set; }
        public string destination { get; set; }
        public string delivery_type { get; set; }
        public string notes { get; set; }
        public double amount { get; set; }
        public double extra_charge { get; set; }
        /// <summary>
        /// Read-only alias that returns delivery_type unchanged, including null.
        /// </summary>
        public string delivery_name { get { return this.delivery_type; } }

    }
}
