/*
 * Input for editing a branch: the same fields and caps as BranchCreateRequest plus the branch's
 * id.
 */
using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Backend
{
    public class BranchEditRequest : BaseRequest
    {
        /// <summary>
        /// Required cannot reject a long, so an id that is left out stays 0.
        /// </summary>
        [Required]
        public long id { get; set; }

        [Required]
        [MaxLength(128)]
        public string branch_code { get; set; }

        [Required]
        [MaxLength(128)]
        public string branch_name { get; set; }

        [Required]
        [MaxLength(256)]
        public string address { get; set; }

        [Required]
        public int disabled { get; set; }
    }
}
