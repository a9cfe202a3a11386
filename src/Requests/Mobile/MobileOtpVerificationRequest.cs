/*
 * Carries the entered otp and its timestamp, both as required strings.
 */
using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Mobile
{
    public class MobileOtpVerificationRequest : BaseRequest
    {
        [Required]
        public string otp { get; set; }
        [Required]
        public string timestamp { get; set; }
    }
}
