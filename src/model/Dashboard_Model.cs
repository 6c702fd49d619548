/*
 * Dashboard totals held as doubles, including the counts of jobs and clients.
 */
using System;

namespace lanvodor.model
{
    class Dashboard_Model
    {
        public Double TotalPaid { get; set; }
        public Double TotalUnpaid { get; set; }
        public Double TotalJobs { get; set; }
        public Double TotalPendingJobs { get; set; }
        public Double TotalClients { get; set; }


    }
}
