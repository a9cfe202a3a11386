/*
 * Asks for CEFT transactions between the required from and to dates, with optional country_code
 * and user_uid values.
 */
using System;
using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;


namespace WelreRix.Requests.Mobile
{
    public class GetCeftTransactionsRequest : BaseRequest
    {       
        [Required]
        public DateTime from_date { get; set; }
        [Required]
        public DateTime to_date { get; set; }
  
        public string country_code { get; set; }
        public string user_uid { get; set; }

    }
}
