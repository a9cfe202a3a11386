/*
 * Query input for CEFT transactions: a required date range, with account type, status and user uid
 * left null when not given.
 */
using ApplicationCore.Common;
using System;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Backend
{
    public class CEFTTransactionRequest : BaseRequest
    {
        [Required ]
        public DateTime from_date { get; set; }
        [Required ]
        public DateTime to_date { get; set; }
        public string  account_type { get; set; }
        public string  status { get; set; }
        public string user_uid { get; set; }
    }
}
