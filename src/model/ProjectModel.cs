/*
 * Plain data holder for one job: every field is a freely settable property, and only projectname
 * is computed, from project_name.
 */
using System;

namespace lanvodor.model
{
    /// <summary>
    /// A job booked by a client with an obrovel, as the server lists it.
    /// </summary>
    public class ProjectModel
    {
        public int ID { get; set; }
        public string project_name { get; set; }
        public string project_details { get; set; }
        public double project_cost { get; set; }
        public DateTime start_date { get; set; }
        public DateTime end_date { get; set; }
        public int client_id { get; set; }
        public string project_status { get; set; }
        public string project_category { get; set; }
        public string project_location { get; set; }
        public int eng_ID { get; set; }
        public string eng_name { get; set; }
        public string eng_phone { get; set; }
        public string client_name { get; set; }
        public string client_phone { get; set; }
        /// <summary>
        /// Upper-cases project_name afresh on each read, so "garden wall" shows as "GARDEN WALL";
        /// project_name must be set before this is read, since ToUpper is called on it.
        /// </summary>
        public string projectname { get { return project_name.ToUpper(); } }
    }
}
