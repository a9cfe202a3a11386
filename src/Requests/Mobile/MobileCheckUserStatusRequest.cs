/*
 * Carries a required uid and an optional device_uuid for a user status check.
 */
using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Mobile
{
    public class MobileCheckUserStatusRequest : BaseRequest
    {
        [Required]
        public string uid { get; set; }
        public string device_uuid { get; set; }
    }
}
