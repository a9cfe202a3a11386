/*
 * Carries a new bank's code, name, logo and disabled value, all required; code and name are capped
 * at 128 and 256 characters.
 */
using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;


namespace WelreRix.Requests.Backend
{
    public class BankCreateRequest : BaseRequest
    {
        [Required]
        [MaxLength(128)]
        public string bank_code { get; set; }

        [Required]
        [MaxLength(256)]
        public string bank_name { get; set; }
        [Required]
        public string logo { get; set; }

        [Required]
        public int disabled { get; set; }
    }
}
