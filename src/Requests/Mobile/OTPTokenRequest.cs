/*
 * Carries a single required payload string for an OTP token call.
 */
using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Mobile
{
    public class OTPTokenRequest : BaseRequest
    {
        [Required]
        public string payload { get; set; }
    }
}
