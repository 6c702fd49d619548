/*
 * Payment record linking an engineer and a client, with the amount as a whole number.
 */
using System;

namespace lanvodor.model
{
    class PaymentModel
    {
        public int ID { get; set; }
        public DateTime paydate { get; set; }
        public int amount { get; set; }
        public string eng_id { get; set; }
        public string pay_comments { get; set; }
        public int client_id { get; set; }
        public string EngineerName { get; set; }
        public string clientName { get; set; }
    }
}
