/*
 * Query input for eChannelling transactions: a required date window, with country code and user
 * uid allowed to be null.
 */
using ApplicationCore.Common;
using System;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Backend
{
    public class EchannellingTransactionsRequest : BaseRequest
    {
        [Required]
        public DateTime from_date { get; set; }
        [Required]
        public DateTime to_date { get; set; }
        public string country_code { get; set; }
        public string user_uid { get; set; }
    }
}
