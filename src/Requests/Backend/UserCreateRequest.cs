/*
 * Input for creating a backend user: type, name, email, contact, username, branch code, numeric
 * role, password and disabled value. Every field is marked Required, and each string carries a
 * length cap.
 */
using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Backend
{
    public class UserCreateRequest : BaseRequest
    {
        [Required]
        [MaxLength(64)]
        public string type { get; set; }
        [Required]
        [MaxLength(256)]
        public string name { get; set; }
        [Required]
        [MaxLength(256)]
        public string email { get; set; }
        [Required]
        [MaxLength(32)]
        public string contact { get; set; }
        [Required]
        [MaxLength(128)]
        public string username { get; set; }
        /// <summary>
        /// The branch is referenced by its code, while the role is referenced by a number.
        /// </summary>
        [Required]
        [MaxLength(128)]
        public string branch_code { get; set; }
        /// <summary>
        /// Required passes for any int, 0 included, so a role that is left out is not caught here.
        /// </summary>
        [Required]
        public int role { get; set; }
        /// <summary>
        /// The 32-character cap applies to the password exactly as it is submitted.
        /// </summary>
        [Required]
        [MaxLength(32)]
        public string password { get; set; }
        [Required]
        public int disabled { get; set; }
    }
}
