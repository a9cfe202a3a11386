/*
 * Carries the Id of an existing biller record with its new account number and nickname, all marked
 * required.
 */
using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Mobile
{
    public class BillerUpdateRequest : BaseRequest
    {
        [Required]
        public long Id { get; set; }

        [Required]
        public string account_number { get; set; }

        [Required]
        public string nickname { get; set; }
    }
}
