/*
 * Carries a user's device record: uid, device name, device uuid and last login time are required,
 * while the alias, token and last location are optional.
 */
using ApplicationCore.Common;
using System;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Mobile
{
    public class MobileSaveDeviceRequest : BaseRequest
    {
        [Required]
        public string uid { get; set; }
        [Required]
        public string device_name { get; set; }
        public string device_alias { get; set; }
        [Required]
        public string device_uuid { get; set; }
        public string device_token { get; set; }
        public string last_location { get; set; }
        [Required]
        public DateTime last_login_at { get; set; }
    }
}
