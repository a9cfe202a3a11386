/*
 * Carries an edited beneficiary: the record id plus the same bank, account, nickname and name
 * fields used when creating one. branch_code is again the only optional, nullable property.
 */
using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Mobile
{
    public class BeneficiaryEditRequest : BaseRequest
    {
        [Required]
        public long id { get; set; }

        [Required]
        public string bank_code { get; set; }

        public string? branch_code { get; set; }

        [Required]
        public string account_type { get; set; }

        [Required]
        public string account_number { get; set; }

        [Required]
        public string nickname { get; set; }

        [Required]
        public string beneficiary_name { get; set; }
    }
}
