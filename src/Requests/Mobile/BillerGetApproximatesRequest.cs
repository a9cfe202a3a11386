/*
 * Carries the inputs for an approximate-amount query on a biller payment: card id and brand, a
 * double amount, the currency, the biller code and the provider bank code, all marked required.
 */
using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Mobile
{
    public class BillerGetApproximatesRequest : BaseRequest
    {
        [Required]
        public string cardID { get; set; }

        [Required]
        public double amount { get; set; }

        [Required]
        public string currencyCode { get; set; }

        [Required]
        public string billerCode { get; set; }

        [Required]
        public string cardBrand { get; set; }

        [Required]
        public string providerBankCode { get; set; }
    }
}
