/*
 * Carries a uid, a device_uuid and a value string, all required, to be stored against that device.
 */
using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Mobile
{
    public class MobileSaveDeviceKeysRequest : BaseRequest
    {
        [Required]
        public string uid { get; set; }
        [Required]
        public string device_uuid { get; set; }

        [Required]
        public string value { get; set; }
    }
}
