/*
 * Carries only the numeric id of the beneficiary record to delete.
 */
using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Mobile
{
    public class BeneficiaryDeleteRequest : BaseRequest
    {
        [Required]
        public long id { get; set; }
    }
}
