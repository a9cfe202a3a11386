/*
 * Carries the old and new password, both required, for changing a known PIN.
 */
using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Mobile
{
    public class MobilePINChangeRequest2 : BaseRequest
    {
        [Required]
        public string old_password { get; set; }
        [Required]
        public string new_password { get; set; }
    }
}
