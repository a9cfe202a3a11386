/*
 * Input for editing a role by id; the other fields mirror RoleCreateRequest, with the same
 * 128-character caps on user_type and role_name.
 */
using ApplicationCore.Common;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Backend
{
    public class RoleEditRequest : BaseRequest
    {
        [Required]
        public long id { get; set; }
        [Required]
        [MaxLength(128)]
        public string user_type { get; set; }
        [Required]
        public int user_level { get; set; }
        [Required]
        [MaxLength(128)]
        public string role_name { get; set; }
        /// <summary>
        /// An empty permissions list passes, since Required fails only on null.
        /// </summary>
        [Required]
        public List<string> permissions { get; set; }
        [Required]
        public int disabled { get; set; }
    }
}
