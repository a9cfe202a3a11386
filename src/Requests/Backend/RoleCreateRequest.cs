/*
 * Input for creating a role with a user type, a numeric level, a name, permission names and a
 * disabled value.
 */
using ApplicationCore.Common;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Backend
{
    public class RoleCreateRequest : BaseRequest
    {
        [Required]
        [MaxLength(128)]
        public string user_type { get; set; }
        [Required]
        public int user_level { get; set; }
        [Required]
        [MaxLength(128)]
        public string role_name { get; set; }
        /// <summary>
        /// Required rejects only a null list, so an empty permissions list passes.
        /// </summary>
        [Required]
        public List<string> permissions { get; set; }
        [Required]
        public int disabled { get; set; }
    }
}
