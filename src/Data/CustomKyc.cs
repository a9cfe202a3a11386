/*
 * Combines a user's id, KYC id and contact details with two KycData snapshots, currentData and
 * submittedData, and a status string. It holds data only and has no behavior.
 */
using System;
namespace WelreRix.Data{
    class CustomKyc {
        public long userId { get; set; }
        public long kycId { get; set; }
        public string first_name { get; set; }
        public string last_name { get; set; }
        public string dial_code { get; set; }
        public string phone_no { get; set; }
        public string uid_type { get; set; }
        public string uid { get; set; }
        public string nic { get; set; }
        public string email { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public KycData currentData { get; set; }
        public KycData submittedData { get; set; }
        public string status { get; set; }
    }
}
