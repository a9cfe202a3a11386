/*
 * Carries a username with old and new passwords, each capped at 32 characters; nothing here checks
 * that the two passwords differ.
 */
using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Backend
{
    public class UserResetPasswordRequest : BaseRequest
    {
        [Required]
        [MaxLength(128)]
        public string username { get; set; }
        [Required]
        [MaxLength(32)]
        public string old_password { get; set; }
        [Required]
        [MaxLength(32)]
        public string new_password { get; set; }

    }
}
