/*
 * Carries a required from/to date range plus optional country_code and user_uid filters, which
 * stay null when they are not sent.
 */
using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Mobile
{
    public class BillerGetTransactionsRequest : BaseRequest
    {
        [Required]
        public DateTime from_date { get; set; }
        [Required]
        public DateTime to_date { get; set; }
        public string? country_code { get; set; } = null;
        public string? user_uid { get; set; } = null;
    }
}
