/*
 * Carries an app version string, the list of platforms it applies to, and an integer ForceUpdate
 * value, each marked required.
 */
using ApplicationCore.Common;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;


namespace WelreRix.Requests.Backend
{
    public class AppVersionCreateRequest : BaseRequest
    {
        [Required]
        public string AppVersion { get; set; }
        [Required]
        public List<string> Platforms { get; set; }
        [Required]
        public int ForceUpdate { get; set; }
    }
}
