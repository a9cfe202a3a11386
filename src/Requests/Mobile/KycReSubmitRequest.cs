/*
 * Carries only the KycData being resubmitted; unlike the create request, no user id is sent.
 */
using ApplicationCore.Common;
using WelreRix.Data;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Mobile
{
    public class KycReSubmitRequest : BaseRequest
    {
        [Required]
        public KycData KycData { get; set; }
    }
}
