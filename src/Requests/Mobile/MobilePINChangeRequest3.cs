/*
 * Carries the email, the OTP with its timestamp and the new password, all required, for a PIN
 * change confirmed by OTP.
 */
using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Mobile
{
    public class MobilePINChangeRequest3 : BaseRequest
    {
        [Required]
        public string email { get; set; }
        [Required]
        public string timestamp { get; set; }
        [Required]
        public string otp { get; set; }
        [Required]
        public string new_password { get; set; }
    }
}
