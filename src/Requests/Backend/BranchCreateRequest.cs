/*
 * Validated input for creating a branch, with code and name capped at 128 characters and address
 * at 256.
 */
using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Backend
{
    public class BranchCreateRequest : BaseRequest
    {
        [Required]
        [MaxLength(128)]
        public string branch_code { get; set; }

        [Required]
        [MaxLength(128)]
        public string branch_name { get; set; }

        [Required]
        [MaxLength(256)]
        public string address { get; set; }

        /// <summary>
        /// Required passes for any int, 0 included, because an int is never null.
        /// </summary>
        [Required]
        public int disabled { get; set; }
    }
}
