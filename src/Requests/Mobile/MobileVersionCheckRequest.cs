/*
 * Carries the platform name and version string, both required, for an app version check.
 */
using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Mobile
{
    public class MobileVersionCheckRequest : BaseRequest
    {
        [Required]
        public string platform { get; set; } // android / ios

        [Required]
        public string version { get; set; }
    }
}
