/*
 * Carries an OTP request type, contact number and _token, all required, with an optional email;
 * unlike MobileOtpRequest2 it names no uid.
 */
using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Mobile
{
    public class MobileOtpRequest1 : BaseRequest
    {
        [Required]
        public string type { get; set; }
        public string email { get; set; }
        [Required]
        public string contact_no { get; set; }
        [Required]
        public string _token { get; set; }
    }
}
