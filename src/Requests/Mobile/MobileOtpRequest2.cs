/*
 * Carries an OTP request type, uid and _token, all required; the user is named by uid rather than
 * by contact number.
 */
using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Mobile
{
    public class MobileOtpRequest2 : BaseRequest
    {
        [Required]
        public string type { get; set; }
        [Required]
        public string uid { get; set; }
        [Required]
        public string _token { get; set; }
    }
}
