/*
 * Carries the inputs for an approximate-amount query: card id and brand, a double amount, the
 * currency, the account type, the transaction type and the provider bank code, all seven marked
 * required.
 */
using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Mobile
{
    public class CeftGetApproximatesRequest : BaseRequest
    {
        [Required]
        public string cardID { get; set; }

        [Required]
        public double amount { get; set; }

        [Required]
        public string currencyCode { get; set; }

        [Required]
        public string accountType { get; set; }

        [Required]
        public string tranType { get; set; }

        [Required]
        public string cardBrand { get; set; }

        [Required]
        public string providerBankCode { get; set; }
    }
}
