/*
 * Carries the details for a new beneficiary bank account. The bank code, account number and type,
 * nickname and beneficiary name are marked required, while branch_code is nullable and may be left
 * out.
 */
using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Mobile
{
    public class BeneficiaryCreateRequest : BaseRequest
    {

        [Required]
        public string bank_code { get; set; }

        public string? branch_code { get; set; }

        [Required]
        public string account_number { get; set; }

        [Required]
        public string account_type { get; set; }

        [Required]
        public string nickname { get; set; }

        [Required]
        public string beneficiary_name { get; set; }
    }
}
