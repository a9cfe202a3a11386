/*
 * Carries a transaction id and replacement beneficiary account details. Nickname is the only
 * property without the Required attribute; the other five are marked required.
 */
using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Mobile
{
    public class CeftChangeBeneficiaryRequest : BaseRequest
    {

        [Required]
        public long TransactionID { get; set; }

        [Required]
        public string AccountNumber { get; set; }

        [Required]
        public string AccountType { get; set; }

        [Required]
        public string BeneficiaryName { get; set; }

        public string Nickname { get; set; }
        [Required]
        public string BankCode { get; set; }
    }
}
