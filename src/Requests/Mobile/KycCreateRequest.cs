/*
 * Carries a user id and the KycData to submit for that user, with an optional kyc_type string.
 */
using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;


using WelreRix.Data;

namespace WelreRix.Requests.Mobile
{
    public class KycCreateRequest : BaseRequest
    {
        [Required]
        public long UserId { get; set; }
        [Required]
        public KycData KycData { get; set; }

        public string kyc_type { get; set; }
    }
}
