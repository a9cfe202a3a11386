/*
 * Pairs the KYC id with the KycData to apply; Required rejects a null KycData but not a zero id.
 */
using ApplicationCore.Common;
using WelreRix.Data;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Backend
{
    public class UpdateKycStatusRequest : BaseRequest
    {
        [Required] public long KycId { get; set; }
        [Required] public KycData KycData { get; set; }

    }
}
