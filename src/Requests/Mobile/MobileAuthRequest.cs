/*
 * Carries mobile sign-in credentials, both required, with an optional biometric flag, device uuid,
 * signature and iOS flag.
 */
using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Mobile
{
    public class MobileAuthRequest : BaseRequest
    {
        [Required]
        public string Username { get; set; }
        [Required]
        public string Password { get; set; }
        /// <summary>
        /// Both bools are false when omitted.
        /// </summary>
        public bool IsBiometric { get; set; }
        public string DeviceUuid { get; set; }
        public string Signature { get; set; }
        public bool IsIOS { get; set; }

    }
}
