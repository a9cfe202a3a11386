/*
 * Names an app user by Id, whether to place or release a hold, and a required description.
 */
using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Backend
{
    public class AppUserHoldRequest : BaseRequest
    {
        [Required]
        public long Id { get; set; }
        [Required]
        public bool Hold { get; set; }

        [Required]
        public string description { get; set; }
    }
}
