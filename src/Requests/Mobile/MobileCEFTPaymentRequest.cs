using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;


namespace WelreRix.Requests.Mobile
{
    /// <summary>
    /// This request has the same card fields as the bill payment request, plus the beneficiary
    /// account, account type and bank codes.
    /// </summary>
    public class MobileCEFTPaymentRequest : BaseRequest
    {
        [Required]
        public string TranType { get; set; }   // BSI Transfer / BSI Credit / BOC Credit 

        [Required]
        public string AccountNumber { get; set; } // Don't apply max length constraint as DB2 length is different

        [Required]
        public string AccountType { get; set; }

        [Required]
        public string BeneficiaryName { get; set; }

        public string Nickname { get; set; }

        [Required]
        public string CurrencyCode { get; set; }

        /// <summary>
        /// An omitted Amount binds as 0 and still passes Required. Negative values are not rejected
        /// here.
        /// </summary>
        [Required]
        public double Amount { get; set; }

        [Required]
        public string CardID { get; set; } // Don't apply max length constraint as encrypted card id length is different

        [Required]
        public string CardBrand { get; set; }

        [Required]
        public string BankCode { get; set; }

        [Required]
        public string ProviderBankCode { get; set; }
        public string Cvv { get; set; }

    }
}
