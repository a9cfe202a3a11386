/*
 * Names a user by username and carries the password to set, which is capped at 32 characters.
 */
using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Backend
{
    public class UserChangePasswordRequest : BaseRequest
    {
        [Required]
        [MaxLength(128)]
        public string username { get; set; }
        [Required]
        [MaxLength(32)]
        public string password { get; set; }

    }
}
