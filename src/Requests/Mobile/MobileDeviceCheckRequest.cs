/*
 * Carries a uid and device_uuid for a device check; unlike the status check, device_uuid is
 * mandatory here.
 */
using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Mobile
{
    public class MobileDeviceCheckRequest : BaseRequest
    {
        [Required]
        public string uid { get; set; }

        [Required]
        public string device_uuid { get; set; }
    }
}
