/*
 * Sent message record with its recipients, their count, its cost, its status and the sender's user
 * name.
 */
using System;

namespace lanvodor.model
{
    class MessageModel
    {
        public int ID { get; set; }
        public string messageText { get; set; }
        public string receipients { get; set; }
        public int no_receipients { get; set; }
        public DateTime date_sent { get; set; }
        public double total_cost { get; set; }
        public string sent_status { get; set; }
        public string user_name { get; set; }
    }
}
