/*
 * Carries the card id, brand, provider bank and currency with an amount_lkr value, all required,
 * for a Thyaga approximate amount lookup.
 */
using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Mobile
{
    public class ThyagaGetApproximatesRequest : BaseRequest
    {
        [Required]
        public string cardID { get; set; } 

        /// <summary>
        /// amount_lkr has no range attribute, so any double passes validation.
        /// </summary>
        [Required]
        public double amount_lkr { get; set; }

        [Required]
        public string currencyCode { get; set; }

        [Required]
        public string cardBrand { get; set; }

        [Required]
        public string providerBankCode { get; set; }
    }
}
