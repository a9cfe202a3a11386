/*
 * Input for editing a user by id, with the same fields and caps as UserCreateRequest but without a
 * password field.
 */
using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Backend
{
    public class UserEditRequest : BaseRequest
    {
        /// <summary>
        /// Required cannot reject a long, so an id that is left out stays 0.
        /// </summary>
        [Required]
        public long id { get; set; }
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
        [Required]
        [MaxLength(128)]
        public string branch_code { get; set; }
        [Required]
        public int role { get; set; }
        [Required]
        public int disabled { get; set; }
    }
}
