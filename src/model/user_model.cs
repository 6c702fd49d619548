/*
 * User account record with the same fields as EngineersModel minus dist, covering contact details,
 * status, rating, location and login.
 */
using System;

namespace lanvodor.model
{
    public class user_model
    {
        public int ID { get; set; }
        public string full_name { get; set; }
        public string user_phone { get; set; }
        public string user_email { get; set; }
        public string user_speciality { get; set; }
        public string office_address { get; set; }
        public string user_status { get; set; }
        public DateTime account_validity { get; set; }
        public int eng_rating { get; set; }
        public double curr_lat { get; set; }
        public double curr_long { get; set; }
        public string username { get; set; }
        public string photo { get; set; }
        public string profile { get; set; }
        public DateTime last_update { get; set; }
        public string user_password { get; set; }
        public string user_role { get; set; }
        public string eng_qualification { get; set; }
    }
}
