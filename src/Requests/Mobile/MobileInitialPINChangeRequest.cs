/*
 * Carries only the required email for the initial PIN change step.
 */
using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Mobile
{
    public class MobileInitialPINChangeRequest : BaseRequest
    {
        [Required]
        public string email { get; set; }
    }

}
