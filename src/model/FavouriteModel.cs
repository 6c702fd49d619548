/*
 * Saved contact group whose phone numbers are stored comma-separated.
 */
using System;

namespace lanvodor.model
{
    public class FavouriteModel
    {
        public string ID { get; set; }
        public string contact_name { get; set; }
        public string contact_phone { get; set; }
        public string user_name { get; set; }
        /// <summary>
        /// Counts the parts of a comma split, so "" gives 1 and a null phone throws. Values
        /// assigned to it are discarded.
        /// </summary>
        public int no_contacts { get { return contact_phone.Split(',').Length; } set {; } }

    }
}
