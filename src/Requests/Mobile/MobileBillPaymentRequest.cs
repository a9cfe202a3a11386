using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Mobile
{
    /// <summary>
    /// Nickname and Cvv are the only optional fields in this request.
    /// </summary>
    public class MobileBillPaymentRequest : BaseRequest
    {
        [Required]
        public string BillerCode { get; set; }

        [Required]
        public string BillerName { get; set; }

        [Required]
        public string AccountNumber { get; set; } // Don't apply max length constraint as DB2 length is different

        public string Nickname { get; set; }

        [Required]
        public string CurrencyCode { get; set; }

        /// <summary>
        /// Amount is a double, so a missing or zero value passes Required. No range is checked
        /// here.
        /// </summary>
        [Required]
        public double Amount { get; set; }
        [Required]
        public string CardID { get; set; } // Don't apply max length constraint as encrypted card id length is different

        [Required]
        public string CardBrand { get; set; }

        [Required]
        public string ProviderBankCode { get; set; }
        public string Cvv { get; set; }
    }
}
