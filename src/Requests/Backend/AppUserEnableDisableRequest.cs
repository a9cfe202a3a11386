/*
 * Names an app user by Id and says whether that user is to be disabled or enabled.
 */
using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Backend
{
    public class AppUserEnableDisableRequest : BaseRequest
    {
        [Required]
        public long Id { get; set; }
        [Required]
        public bool Disable { get; set; }
    }
}
