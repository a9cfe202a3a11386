/*
 * Mirrors the bank create fields and adds the id of the bank being edited, but logo is optional
 * here, so an edit may omit it.
 */
using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;


namespace WelreRix.Requests.Backend
{
    public class BankEditRequest : BaseRequest
    {
        [Required]
        public long id { get; set; }

        [Required]
        [MaxLength(128)]
        public string bank_code { get; set; }

        [Required]
        [MaxLength(256)]
        public string bank_name { get; set; }
        public string logo { get; set; }

        [Required]
        public int disabled { get; set; }
    }
}
