/*
 * Carries the account_number and biller_code, both required, for a biller account validation.
 */
using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;


namespace WelreRix.Requests.Mobile
{
    public class MobileBillerAccountValidateRequest : BaseRequest
    {
        [Required]
        public string account_number { get; set; } 

        [Required]
        public string biller_code { get; set; }

    }
}
