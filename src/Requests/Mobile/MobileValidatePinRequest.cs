/*
 * Carries only the required password that is to be validated.
 */
using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Mobile
{
    public class MobileValidatePinRequest : BaseRequest
    {
        [Required]
        public string password { get; set; }
    }
}
