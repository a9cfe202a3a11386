/*
 * Carries a biller to save: account number, biller code and name, nickname, and a BillerValidation
 * object from WelreRix.Data, with every property marked required.
 */
using WelreRix.Data;
using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Mobile
{
    public class BillerSaveRequest : BaseRequest
    {
        [Required]
        public string account_number { get; set; }

        [Required]
        public string biller_code { get; set; }

        [Required]
        public string biller_name { get; set; }

        [Required]
        public string nickname { get; set; }

        [Required]
        public BillerValidation validations { get; set; }
    }
}
